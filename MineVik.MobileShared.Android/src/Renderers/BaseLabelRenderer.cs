/*
 * Replaces the renderer for every Label and lifts the native line limit to int.MaxValue, so text
 * wraps onto as many lines as it needs; Control is null-checked before use.
 */
using MineVik.MobileShared.Android.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Label), typeof(MineVik.MobileShared.Android.Renderers.BaseLabelRenderer))]
namespace MineVik.MobileShared.Android.Renderers
{
    public class BaseLabelRenderer : LabelRenderer
    {
        public BaseLabelRenderer() : base() 
        { 
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);

            Control?.SetMaxLines(int.MaxValue);
        }
    }
}
