/*
 * Renders ExtendedSwitch as an AndroidX SwitchCompat and keeps the native Checked state and the
 * element's IsToggled in sync both ways. The native CheckedChange handler writes IsToggled, and
 * the element's Toggled handler writes Checked. The loop stops after one round because each side
 * raises its event only when the value actually changes. The native control is created on the
 * first element change only. The handlers are detached on element swap and in Dispose. Thumb and
 * track are tinted when an element arrives and whenever TintColor changes.
 */
using System;
using System.ComponentModel;
using Android.Widget;
using AndroidX.Core.Graphics.Drawable;
using AndroidX.Core.Content;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AndroidX.AppCompat.Widget;

using MineVik.MobileShared.Views;
using Java.Lang;
using Exception = System.Exception;
using Android.Content.Res;

namespace MineVik.MobileShared.Android.Renderers
{
	public class ExtendedSwitchRenderer : ViewRenderer<ExtendedSwitch,SwitchCompat>
	{   
		private SwitchCompat toggle;
		private ExtendedSwitch view;

		protected override void OnElementChanged(ElementChangedEventArgs<ExtendedSwitch> e)
		{     
			if (Control == null)
			{
				toggle = new SwitchCompat(Context);
				toggle.CheckedChange += ControlValueChanged;
				SetNativeControl(toggle);
				// Captured only when the native control is created; SetTintColor takes the tint
				// from this field, not from its color argument.
				view = Element;
			}
			base.OnElementChanged(e);

			if (e.OldElement != null)
				((Xamarin.Forms.Switch)e.OldElement).Toggled -= ElementToggled;

			if (e.NewElement != null)
			{
				Control.Checked = ((Xamarin.Forms.Switch)e.NewElement).IsToggled;
				SetTintColor(Element.TintColor);
                ((Xamarin.Forms.Switch)Element).Toggled += ElementToggled;
			}
		}

		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);
			// Matched by literal name, so only a property named exactly TintColor triggers a
			// re-tint.
			if (e.PropertyName == "TintColor")
				SetTintColor(Element.TintColor);
		}

		private void SetTintColor(Xamarin.Forms.Color color)
		{
			 // ColorStateList uses the first state set that matches. A negative attribute means
			 // the state is absent, so a disabled switch gets white. Otherwise a checked one gets
			 // the tint, and the empty set matches anything else and gives white.
			 var colorStates = new ColorStateList(
	            new[]{
					new int[]{-global::Android.Resource.Attribute.StateEnabled},
					new int[]{global::Android.Resource.Attribute.StateChecked},
					new int[]{}
                },
	            new int[]
	            {
					Xamarin.Forms.Color.White.ToAndroid(),
					view.TintColor.ToAndroid(),
					Xamarin.Forms.Color.White.ToAndroid()
	            });
            // Wrap lets the tint list take effect on API levels whose drawables lack native tint
            // support.
            DrawableCompat.SetTintList(DrawableCompat.Wrap(toggle.ThumbDrawable), colorStates);

            // Same state order for the track but with translucent colors: gray at 10% alpha when
            // disabled, the tint at 30% when checked, and gray at 30% otherwise.
            var trackColorStates = new ColorStateList(
	            new[]{
					new int[]{-global::Android.Resource.Attribute.StateEnabled},
					new int[]{global::Android.Resource.Attribute.StateChecked},
					new int[]{}
                },
	            new int[]
	            {
					Xamarin.Forms.Color.Gray.MultiplyAlpha(0.1).ToAndroid(),
					view.TintColor.MultiplyAlpha(0.3).ToAndroid(),
					Xamarin.Forms.Color.Gray.MultiplyAlpha(0.3).ToAndroid()
	            });
            DrawableCompat.SetTintList(DrawableCompat.Wrap(toggle.TrackDrawable), trackColorStates);
		}

		void ControlValueChanged(object sender, EventArgs e)
		{
			((Xamarin.Forms.Switch)Element).IsToggled = Control.Checked;
		}
        /// <summary>
        /// Unhooks both sync handlers before the base dispose releases the control and the element.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
			if (disposing)
			{
				Control.CheckedChange -= ControlValueChanged;
				((Xamarin.Forms.Switch)Element).Toggled -= ElementToggled;
			}
			base.Dispose(disposing);
        }

		void ElementToggled(object sender, ToggledEventArgs e)
		{
			Control.Checked = ((Xamarin.Forms.Switch)Element).IsToggled;
		}

	}
}
