/*
 * Replaces a Forms button's native background with a single rounded, stroked shape built from its
 * color, border width, border color and radius. It also applies the text color and clears the
 * padding.
 */
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using MineVik.MobileShared.Droid.Renderers;
using MineVik.MobileShared.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace MineVik.MobileShared.Droid.Renderers
{
    public class ExtendedButtonRenderer : ButtonRenderer
    {
        GradientDrawable _normal;
        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);
            if (Control != null)
            {
                // The cast throws if the element is not an ExtendedButton.
                ExtendedButton extButton = (ExtendedButton)Element;
                Button button = e.NewElement;
                _normal = new GradientDrawable();
                // The default color's components are -1, so a fixed fallback fill is used for it.
                if (button.BackgroundColor.R == -1 && button.BackgroundColor.G == -1 && button.BackgroundColor.B == -1)
                    _normal.SetColor(Android.Graphics.Color.ParseColor("#ff2c2e2f"));
                else
                    _normal.SetColor(button.BackgroundColor.ToAndroid());
                // The border width is truncated to whole pixels, so 1.5 becomes 1.
                _normal.SetStroke((int)button.BorderWidth, button.BorderColor.ToAndroid());
                _normal.SetCornerRadius((float)button.BorderRadius);
                StateListDrawable drawable = new StateListDrawable();
                // The empty state set matches every state, so the button looks the same when
                // pressed.
                drawable.AddState(new int[] { }, _normal);
                Control.SetBackgroundDrawable(drawable);
                Control.SetTextColor(button.TextColor.ToAndroid());
                Control.SetPadding(0, 0, 0, 0);
            }
        }
    }
}
