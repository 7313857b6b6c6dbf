/*
 * Replaces the renderer for every ScrollView and hides the scroll bars of its first native child.
 * It does this each time any property of the element changes, not once at creation; with no
 * children nothing happens.
 */
using Android.Content;
using Android.Widget;
using MineVik.MobileShared.Android.Renderers;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Xamarin.Forms.ScrollView), typeof(MineVik.MobileShared.Android.Renderers.BarlessScrollViewRenderer))]
namespace MineVik.MobileShared.Android.Renderers
{
    public class BarlessScrollViewRenderer : ScrollViewRenderer
    {
        protected override void OnElementChanged(VisualElementChangedEventArgs e)
        {
            base.OnElementChanged(e);

            // Subscribes only when there is no previous element and an element is present; when
            // the renderer moves to a new element, nothing is subscribed.
            if (e.OldElement != null || this.Element == null)
            {
                return;
            }

            e.NewElement.PropertyChanged += OnElementPropertyChanged;
        }

        protected void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (this.Element != null)
            {
                if (this.ChildCount > 0)
                {
                    var scrollbar = this.GetChildAt(0);
                    scrollbar.HorizontalScrollBarEnabled = false;
                    scrollbar.VerticalScrollBarEnabled = false;
                }
            }
        }
    }
}
