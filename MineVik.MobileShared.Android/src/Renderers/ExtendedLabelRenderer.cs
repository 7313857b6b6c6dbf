/*
 * Renders ExtendedLabel with underline and strikethrough paint flags on the native text view,
 * taken from the label's flags when the element is created.
 */
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Text;
using Android.Text.Method;
using Android.Text.Style;
using Android.Widget;
using MineVik.MobileShared.Android.Renderers;
using MineVik.MobileShared.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AFont = Android.Graphics.Typeface;

[assembly: ExportRenderer(typeof(ExtendedLabel), typeof(ExtendedLabelRenderer))]
namespace MineVik.MobileShared.Android.Renderers
{
    public class ExtendedLabelRenderer : LabelRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);
            // A direct cast, so this renderer only handles ExtendedLabel elements.
            var controlLabel = (ExtendedLabel)Element;
            if (Control != null)
            {
                // The flags are combined with OR, so underline and strikethrough can both apply;
                // they are only added here, never cleared.
                if (controlLabel.IsUnderline)
                {                    
                    Control.PaintFlags |= PaintFlags.UnderlineText;
                }
                if (controlLabel.IsStrikeThrough)
                {
                    Control.PaintFlags |= global::Android.Graphics.PaintFlags.StrikeThruText;
                }
            }
        }
    }
}
