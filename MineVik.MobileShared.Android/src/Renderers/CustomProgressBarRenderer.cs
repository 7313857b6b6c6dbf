/*
 * Registers a renderer for CustomProgressBar that keeps the base progress bar drawing and stores a
 * typed reference to the element.
 */
using Android.Content;
using MineVik.MobileShared.Android.Renderers;
using MineVik.MobileShared.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(CustomProgressBar), typeof(CustomProgressBarRenderer))]
namespace MineVik.MobileShared.Android.Renderers
{
    public class CustomProgressBarRenderer : ProgressBarRenderer
    {
        private CustomProgressBar _Element;

        protected override void OnElementChanged(ElementChangedEventArgs<ProgressBar> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null)
            {
                // The as-cast stores null for an element that is not a CustomProgressBar.
                _Element = e.NewElement as CustomProgressBar;
            }
        }
    }
}
