/*
 * Renderer for ExtendedPicker that colors the hint text with PlaceholderTextColor. Once the
 * control exists, it also replaces the native background with the noBorderEditText resource.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.Telephony;
using MineVik.MobileShared.Droid.Renderers;
using MineVik.MobileShared.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(ExtendedPicker), typeof(ExtendedPickerRenderer))]

namespace MineVik.MobileShared.Droid.Renderers
{
    public class ExtendedPickerRenderer : PickerRenderer
    {
        public ExtendedPickerRenderer ()
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
        {
            // Cast expects an ExtendedPicker; the value is only read inside the Control check
            // below.
            ExtendedPicker picker = (ExtendedPicker)Element;
            base.OnElementChanged(e);

            if (Control != null)
            {
                Control.SetHintTextColor(picker.PlaceholderTextColor.ToAndroid());
                Control.Background = Resources.GetDrawable(Resource.Layout.noBorderEditText);
            }
        }
    }
}
