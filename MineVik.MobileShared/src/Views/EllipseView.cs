/*
 * Declares a bare view with one bindable Color, which defaults to the accent color. It has no
 * layout or drawing code of its own.
 */
using Xamarin.Forms;

namespace MineVik.MobileShared.Views
{
    public class EllipseView : View
    {
        public static readonly BindableProperty ColorProperty =
            BindableProperty.Create(propertyName: "Color", returnType: typeof(Color), declaringType: typeof(EllipseView), defaultValue: Color.Accent);

        public Color Color
        {
            get { return (Color)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }
    }
}
