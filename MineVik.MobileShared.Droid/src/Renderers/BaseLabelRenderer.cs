/*
 * Renderer for every Label that raises the native TextView's line limit to int.MaxValue once its
 * control exists, so label text is not cut to a fixed line count.
 */
using MineVik.MobileShared.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Label), typeof(BaseLabelRenderer))]

namespace MineVik.MobileShared.Droid.Renderers
{
    public class BaseLabelRenderer : LabelRenderer
    {
        public BaseLabelRenderer()
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);

            Control?.SetMaxLines(int.MaxValue);
        }
    }
}
