/*
 * Renders ExtendedPicker on Android with the element's PlaceholderTextColor as the hint color and
 * the noBorderEditText resource as background. The element is cast before the base call, so it
 * must already be an ExtendedPicker at that point.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using MineVik.MobileShared.Views;
using Java.Lang;
using Exception = System.Exception;

[assembly: ExportRenderer(typeof(ExtendedPicker), typeof(MineVik.MobileShared.Android.Renderers.ExtendedPickerRenderer))]
namespace MineVik.MobileShared.Android.Renderers
{
	public class ExtendedPickerRenderer : PickerRenderer
	{   

		protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
		{
			var elem = (ExtendedPicker)Element; 
			base.OnElementChanged(e);
			if (Control != null)
			{
				Control.SetHintTextColor(elem.PlaceholderTextColor.ToAndroid());
				Control.Background = Context.GetDrawable(MobileShared.Resource.Layout.noBorderEditText);
			}
		}
	}
}
