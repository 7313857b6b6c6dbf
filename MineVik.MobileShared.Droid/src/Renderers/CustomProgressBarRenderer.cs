/*
 * Renders a CustomProgressBar with the standard progress bar renderer, and only records the
 * element as a CustomProgressBar.
 */
# pragma warning disable 0414, 0108, 0067, 0168
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using MineVik.MobileShared.Views;
using Android.Content;
using MineVik.MobileShared.Droid.Renderers;

namespace MineVik.MobileShared.Droid.Renderers
{
    public class CustomProgressBarRenderer : ProgressBarRenderer
    {
        private CustomProgressBar _Element;

        protected override void OnElementChanged(ElementChangedEventArgs<ProgressBar> e)
        {
			base.OnElementChanged(e);
            if(e.NewElement!=null)
            {
                // With "as", an element of another ProgressBar type is stored as null rather than
                // throwing.
                this._Element = e.NewElement as CustomProgressBar;
            }
            
        }
    }
}
