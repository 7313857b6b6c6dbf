/*
 * Renders a ShapeView through a native Shape view built from the display density, the context and
 * the element. The Shape is created on attach and rebuilt on each element property change.
 */
using System.ComponentModel;
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;
using MineVik.MobileShared.Droid.Renderers;
using MineVik.MobileShared.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(ShapeView), typeof(ShapeRenderer))]

namespace MineVik.MobileShared.Droid.Renderers
{
    public class ShapeRenderer : ViewRenderer<ShapeView, Shape>
    {
        protected override void OnElementChanged(ElementChangedEventArgs<ShapeView> e)
        {
            base.OnElementChanged(e);

            // Only a fresh attach with an element builds a shape; a renderer moving off an old
            // element keeps its current control.
            if (e.OldElement != null || Element == null)
            {
                return;
            }

            // add shape to element
            var shape = new Shape(Resources.DisplayMetrics.Density, Context)
            {
                ShapeView = Element
            };

            // add shape view to native container
            SetNativeControl(shape);
        }

        /// <summary>
        /// Once a control exists, any property change replaces it with a new Shape for the same
        /// element, so the drawing picks up the new values. Exceptions from the rebuild are
        /// swallowed.
        /// </summary>
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (Element == null || Control == null)
            {
                return;
            }
            
            try
            {
                base.SetNativeControl(new Shape(Resources.DisplayMetrics.Density, Context)
                {
                    ShapeView = Element
                });
            }
            catch
            {
            }
        }
    }
}
