/*
 * Behavior that keeps an Entry's text to what Int32.TryParse accepts, rewriting parsed text in
 * canonical form and reverting edits that fail to parse.
 */
using System;
using Xamarin.Forms;

namespace MineVik.MineVik
{
    public class PosNumOnlyValidatorBehavior : Behavior<Entry>
    {
        protected override void OnAttachedTo (Entry bindable)
        {
            bindable.TextChanged += HandleTextChanged;
        }

        void HandleTextChanged (object sender, TextChangedEventArgs e)
        {
            int result;

            // "007" parses and is rewritten as "7". Unparsable text reverts to the old text, or to
            // empty when the field was cleared or had no earlier text.
            if (Int32.TryParse(e.NewTextValue, out result))
            {
                ((Entry)sender).Text = result.ToString();
            }
            else
            {
                ((Entry)sender).Text = (e.NewTextValue == "" || e.OldTextValue == null) ? "" : e.OldTextValue;
            }
        }

        protected override void OnDetachingFrom (Entry bindable)
        {
            bindable.TextChanged -= HandleTextChanged;
        }
    }
}
