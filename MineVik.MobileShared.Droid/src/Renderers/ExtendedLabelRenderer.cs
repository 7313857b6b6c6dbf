/*
 * Adds underline and strike-through to ExtendedLabel text on Android by setting paint flags on the
 * native TextView when the element is attached.
 */
using Android.Content;
using Android.Graphics;
using MineVik.MobileShared.Droid.Renderers;
using MineVik.MobileShared.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(ExtendedLabel), typeof(ExtendedLabelRenderer))]

namespace MineVik.MobileShared.Droid.Renderers
{
    public class ExtendedLabelRenderer : LabelRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);

            // Direct cast: this renderer is registered for ExtendedLabel, so Element is expected
            // to be one.
            var label = (ExtendedLabel)Element;


            if (Control != null)
            {
                if (label.IsUnderline)
                {
                    // OR-ing keeps any flags already set; a label with both properties true ends
                    // with both UnderlineText and StrikeThruText. Flags are only added here, never
                    // cleared, and later property changes are not read.
                    Control.PaintFlags = Control.PaintFlags | PaintFlags.UnderlineText;
                }
                if (label.IsStrikeThrough)
                {
                    Control.PaintFlags = Control.PaintFlags | PaintFlags.StrikeThruText;
                }
            }
        }
    }
}
