/*
 * Defines an Image subclass with one bindable bool, Animate, that defaults to true and binds one
 * way; nothing in this class reads the value itself.
 */
using Xamarin.Forms;
using MineVik.MobileShared;

namespace MineVik.MineVik
{   
    public class FingerprintAnimation : Xamarin.Forms.Image
    {
        #region Bindable Properties

        public static readonly BindableProperty AnimateProperty =
            BindableProperty.Create("Animate", typeof(bool), typeof(FingerprintAnimation), true, BindingMode.OneWay);

        public bool Animate
        {
            get { return (bool)GetValue(AnimateProperty); }
            set { SetValue(AnimateProperty, value); }
        }
    
        #endregion
    }
}
