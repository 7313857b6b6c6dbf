/*
 * Adds a bindable Padding to the stock button. The default is -1 on every side rather than zero.
 * Nothing in the class reads the value.
 */
using Xamarin.Forms;
namespace MineVik.MobileShared.Views
{
    public class ExtendedButton : Xamarin.Forms.Button
    {
        public static readonly BindableProperty PaddingProperty =
            BindableProperty.Create(propertyName: "Padding", returnType: typeof(Thickness), 
                declaringType: typeof(ExtendedButton), defaultValue: new Thickness(-1,-1,-1,-1));


        public Thickness Padding
        {
            get { return (Thickness)GetValue(PaddingProperty); }
            set { SetValue(PaddingProperty, value); }
        }

        public ExtendedButton()
        {
        }
    }
}
