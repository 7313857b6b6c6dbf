/*
 * Registered as the Android renderer for every Xamarin.Forms ScrollView, this code hides the
 * native scroll bars. Each time a property of the bound element changes, it turns off both bars on
 * the renderer's first child view.
 */
using System.ComponentModel;
using Android.Content;
using MineVik.MobileShared.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(ScrollView), typeof(BarlessScrollViewRenderer))]

namespace MineVik.MobileShared.Droid.Renderers
{
    public class BarlessScrollViewRenderer : ScrollViewRenderer
    {
        protected override void OnElementChanged(VisualElementChangedEventArgs e)
        {
            base.OnElementChanged(e);

            // The method returns after the base setup when the renderer is moving off an old
            // element or has no element. Only a fresh attach subscribes to PropertyChanged.
            if (e.OldElement != null || Element == null)
            {
                return;
            }

            if (e.OldElement != null)
                e.OldElement.PropertyChanged -= OnElementPropertyChanged;

            e.NewElement.PropertyChanged += OnElementPropertyChanged;
        }

        /// <summary>
        /// Runs on every element property change, so the bars are switched off again after any
        /// update. With no child yet, it does nothing.
        /// </summary>
        protected void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (Element != null && ChildCount > 0)
            {
                GetChildAt(0).HorizontalScrollBarEnabled = false;
                GetChildAt(0).VerticalScrollBarEnabled = false;
            }
        }
    }
}
