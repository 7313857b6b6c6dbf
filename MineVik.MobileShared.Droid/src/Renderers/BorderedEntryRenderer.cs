/*
 * Renders a bordered entry on top of BaseEntryRenderer, then overrides the height, the padding and
 * the background of the native field.
 */
using Android.Content;
using MineVik.MobileShared.Droid.Renderers;
using MineVik.MobileShared.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace MineVik.MobileShared.Droid.Renderers
{
    public class BorderedEntryRenderer : BaseEntryRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            MineVik.MobileShared.Views.BorderedEntry entry = (BorderedEntry)Element;
            // The base call runs first, so the padding set here replaces any padding that
            // BaseEntry applied.
            base.OnElementChanged(e);
            if (Control != null)
            {
                // Height is given in pixels. The top padding is fixed at 15, and the left becomes
                // the current left padding plus 5.
                Control.SetHeight(95);
                Control.SetPadding(Control.PaddingLeft + 5, 15, Control.PaddingEnd, 0);
                Control.Background = this.Resources.GetDrawable(Resource.Layout.rounded_edit_text);
            }
        }
    }
}
