/*
 * Behavior that stops an Entry's text from growing past a fixed character count by putting back
 * the previous text.
 */
using Xamarin.Forms;

namespace MineVik.MineVik
{
    public class CharLimitValidatorBehavior : Behavior<Entry>
    {
        public CharLimitValidatorBehavior(int limit) {
            this.char_limit = limit;
        }
        private int char_limit;

        protected override void OnAttachedTo (Entry bindable)
        {
            bindable.TextChanged += HandleTextChanged;
        }

        void HandleTextChanged (object sender, TextChangedEventArgs e)
        {           
            // Only lengthening edits beyond the limit are undone. With limit 5, "abcde" to
            // "abcdef" reverts, while an over-limit text that gets shorter, such as 7 to 6
            // characters, is kept.
            if (e.NewTextValue != null && e.NewTextValue.Length > this.char_limit
                && e.NewTextValue.Length > (e.OldTextValue?.Length ?? 0)) {
                ((Entry)sender).Text = e.OldTextValue;
            }
        }

        protected override void OnDetachingFrom (Entry bindable)
        {
            bindable.TextChanged -= HandleTextChanged;
        }
    }
}
