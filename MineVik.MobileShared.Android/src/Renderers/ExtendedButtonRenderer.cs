/*
 * Renders ExtendedButton with a single rounded, stroked background built from the element's
 * background, border and text colors, with its padding removed.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using MineVik.MobileShared.Android.Renderers;
using MineVik.MobileShared.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AView = Android.Views.View;
using Color = Android.Graphics.Color;

[assembly: ExportRenderer(typeof(ExtendedButton), typeof(ExtendedButtonRenderer))]
namespace MineVik.MobileShared.Android.Renderers
{
    public class ExtendedButtonRenderer : ButtonRenderer
    {
        GradientDrawable _normal;

        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);

            if (Control != null)
            {
                // A direct cast, so this renderer only handles ExtendedButton elements.
                var button = (ExtendedButton)Element;
                var controlButton = e.NewElement;
                _normal = new GradientDrawable();
                // All three channels at -1 marks Xamarin.Forms Color.Default, so an unset
                // background falls back to a fixed dark color.
                if (controlButton.BackgroundColor.R == -1 && controlButton.BackgroundColor.G == -1 && controlButton.BackgroundColor.B == -1)
                {
                    this._normal.SetColor(Color.ParseColor("#2c2e2f"));
                }
                else
                    this._normal.SetColor(controlButton.BackgroundColor.ToAndroid());
                // The border width is truncated to whole pixels, e.g. 1.5 becomes 1.
                _normal.SetStroke((int)controlButton.BorderWidth, controlButton.BorderColor.ToAndroid());
                _normal.SetCornerRadius((float)controlButton.BorderRadius);               
                var states = new StateListDrawable();
                // The only entry matches every state, so pressed and normal look the same.
                states.AddState(new int[] { }, _normal);               
                Control.SetBackgroundDrawable(states);
                Control.SetTextColor(controlButton.TextColor.ToAndroid());
                // Zero padding lets the text use the whole rounded area.
                Control.SetPadding(0, 0, 0, 0);
            }
        }
    }
}
