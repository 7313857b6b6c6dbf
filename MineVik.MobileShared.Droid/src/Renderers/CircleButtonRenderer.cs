/*
 * Draws a round button background that changes color on press. The drawables are rebuilt whenever
 * the Forms button's size changes, because the radius depends on its width and height.
 */
using System;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using MineVik.MobileShared.Droid.Renderers;
using MineVik.MobileShared.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace MineVik.MobileShared.Droid.Renderers
{
    public class CircleButtonRenderer : ButtonRenderer
    {
        GradientDrawable _normal;
        GradientDrawable _pressed;
        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);
            if (Control != null)
            {
                CircleButton CustomBtn = (CircleButton)e.NewElement;
                CustomBtn.SizeChanged += (s, args) =>
                {
                    // Uses the smaller side. For a 60×40 button this gives 40.
                    Double radius = Math.Min(CustomBtn.Width, CustomBtn.Height);
                    _normal = new GradientDrawable();
                    // The Forms default color has components of -1, which ToAndroid cannot use, so
                    // a fixed fallback color is used instead.
                    if (CustomBtn.BackgroundColor.R == -1 && CustomBtn.BackgroundColor.G == -1 && CustomBtn.BackgroundColor.B == -1)
                        _normal.SetColor(Android.Graphics.Color.ParseColor("#ff2c2e2f"));
                    else
                        _normal.SetColor(CustomBtn.BackgroundColor.ToAndroid());
                    _normal.SetShape(ShapeType.Oval);
                    _normal.SetCornerRadius((float) radius);
                    _pressed = new GradientDrawable();
                    // The pressed color comes from the theme's ColorControlHighlight attribute. If
                    // the theme does not define it, gray is used.
                    TypedArray array = Context.ObtainStyledAttributes(new int[] {
                            Android.Resource.Attribute.ColorControlHighlight
                });
                    Android.Graphics.Color fallbackColor = Android.Graphics.Color.Gray;
                    Android.Graphics.Color actualColor = array.GetColor(0, (int) fallbackColor);
                    _pressed.SetColor(actualColor);
                    _pressed.SetShape(ShapeType.Oval);
                    _pressed.SetCornerRadius((float) radius);
                    StateListDrawable drawable = new StateListDrawable();
                    // A StateListDrawable uses the first state that matches. The pressed entry
                    // must therefore come before the empty state set, which matches everything.
                    drawable.AddState(new int[] { Android.Resource.Attribute.StatePressed },_pressed);
                    drawable.AddState(new int[] { },_normal);
                    Control.SetBackgroundDrawable(drawable);
                };
            }
        }
    }
}
