/*
 * Adds a bindable placeholder text color to the stock picker, white by default. The class only
 * stores the value. Setting it raises the usual property-changed notification but changes nothing
 * else here.
 */
using Xamarin.Forms;

namespace MineVik.MobileShared.Views
{
    public class ExtendedPicker : Xamarin.Forms.Picker
    {
        public static readonly BindableProperty PlaceholderTextColorProperty =
            BindableProperty.Create(propertyName: "PlaceholderTextColor", returnType: typeof(Color), 
                declaringType: typeof(ExtendedPicker), defaultValue: Color.White);

        public Color PlaceholderTextColor
        {
            get { return (Color)GetValue (PlaceholderTextColorProperty); }
            set { SetValue (PlaceholderTextColorProperty, value); }
        }

        public ExtendedPicker()
        {
        }
    }
}
