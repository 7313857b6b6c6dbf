/*
 * Renders CircleButton with an oval background that turns a theme color while pressed. The
 * drawables are rebuilt on every size change of the Forms button, so the corner radius follows the
 * current size.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using MineVik.MobileShared.Android.Renderers;
using MineVik.MobileShared.Views;
using Java.Interop;
using MineVik.MobileShared.Android.Renderers;
using Xamarin.Forms.Platform.Android;
using Context = Android.Content.Context;
using ShapeType = Android.Graphics.Drawables.ShapeType;
using Color = Android.Graphics.Color;
using Xamarin.Forms;
using Button = Xamarin.Forms.Button;

[assembly: ExportRenderer(typeof(CircleButton), typeof(CircleButtonRenderer))]
namespace MineVik.MobileShared.Android.Renderers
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
                // A direct cast, so this renderer only handles CircleButton elements.
                var button = (CircleButton)e.NewElement;
                button.SizeChanged += (object s, EventArgs args) =>
                {
                    // Uses the smaller side, e.g. 120 by 80 gives a radius of 80.
                    var radius = (float)Math.Min(button.Width, button.Height);
                    this._normal = new GradientDrawable();
                    // All three channels at -1 is how Xamarin.Forms Color.Default looks, so an
                    // unset background falls back to a fixed dark color.
                    if (button.BackgroundColor.R == -1 && button.BackgroundColor.G == -1 && button.BackgroundColor.B == -1)
                    {
                        this._normal.SetColor(Color.ParseColor("#2c2e2f"));
                    }
                    else
                        this._normal.SetColor(button.BackgroundColor.ToAndroid());
                    
                    this._normal.SetShape(ShapeType.Oval);
                    this._normal.SetCornerRadius(radius);
                    this._pressed = new GradientDrawable();
                    // Reads the first color of the theme attribute with the given id and falls
                    // back to gray when the theme has none.
                    Color buttonColor = this.Context.ObtainStyledAttributes(new int[] { 16843664 }).GetColor(0, Color.Gray);
                    this._pressed.SetColor(buttonColor);
                    this._pressed.SetShape(ShapeType.Oval);
                    this._pressed.SetCornerRadius(radius);
                    var states = new StateListDrawable();
                    // A state list uses the first matching entry, so the pressed state goes first;
                    // the empty set that follows matches every state and serves as the default.
                    states.AddState(new[] { global::Android.Resource.Attribute.StatePressed }, _pressed);
                    states.AddState(new int[] { }, _normal);
                    Control.SetBackgroundDrawable(states);
                };
            }
        }
    }    
}
