/*
 * Draws ExtendedSwitch as an AndroidX SwitchCompat and keeps the on state in sync both ways:
 * CheckedChange on the native switch writes IsToggled, and the element's Toggled event writes
 * Checked. The control is created on the first attach, and on each element change the Toggled
 * subscription moves from the old element to the new one. Dispose removes both handlers. Thumb and
 * track colors come from ColorStateLists built from TintColor and are rebuilt when that property
 * changes.
 */
using System;
using System.ComponentModel;
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.Graphics.Drawable;
using MineVik.MobileShared.Droid.Renderers;
using MineVik.MobileShared.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Color = Xamarin.Forms.Color;
using Object = System.Object;

[assembly: ExportRenderer(typeof(ExtendedSwitch), typeof(ExtendedSwitchRenderer))]

namespace MineVik.MobileShared.Droid.Renderers
{
    public class ExtendedSwitchRenderer : ViewRenderer<ExtendedSwitch, SwitchCompat>
    {
        private SwitchCompat toggle;
        private ExtendedSwitch view;
        protected override void OnElementChanged(ElementChangedEventArgs<ExtendedSwitch> e)
        {
            // The native switch is created before the base call and only once; view is captured
            // here from the element present at that time.
            if (Control == null)
            {
                toggle = new SwitchCompat(Context);
                toggle.CheckedChange += ControlValueChanged;
                SetNativeControl(toggle);
                view = Element;
            }

            base.OnElementChanged(e);

            if (e.OldElement != null)
            {
                (e.OldElement).Toggled -= ElementToggled;
            }

            if (e.NewElement != null)
            {
                // Copies the element's state to the native switch before the Toggled handler is
                // attached.
                Control.Checked = (e.NewElement).IsToggled;
                SetTintColor(Element.TintColor);
                (Element).Toggled += ElementToggled;
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Pass the message to the base class
            base.OnElementPropertyChanged(sender, e);

            // Matched by property name string, so only a property named exactly TintColor triggers
            // a recolor.
            if (e.PropertyName == "TintColor")
            {
                SetTintColor(Element.TintColor);
            }
        }

        private void SetTintColor(Color color)
        {
            // Android uses the first state set that matches. A disabled switch gets a white thumb,
            // an enabled checked one gets the tint, and the empty set catches every other case
            // with white. The tint is read from view.TintColor.
            var states = new ColorStateList(
                new int[][] {
                    new int[] {-global::Android.Resource.Attribute.StateEnabled},
                    new int[] {global::Android.Resource.Attribute.StateChecked},
                    new int[] {}
                },
                new int[] {
                    Color.White.ToAndroid(),
                    view.TintColor.ToAndroid(),
                    Color.White.ToAndroid()
                }
            );

            var thumbDrawable = toggle.ThumbDrawable;
            thumbDrawable = DrawableCompat.Wrap(thumbDrawable);
            DrawableCompat.SetTintList(thumbDrawable, states);

            // The track uses the same state order with fainter colors: gray at 0.1 alpha when
            // disabled, the tint at 0.3 when checked, and gray at 0.3 otherwise.
            var trackStates = new ColorStateList (
                new int[][] { 
                    new int[] { -global::Android.Resource.Attribute.StateEnabled }, 
                    new int[] { global::Android.Resource.Attribute.StateChecked },
                    new int[] { }
                },
                new int[] {
                    Color.Gray.MultiplyAlpha(0.1).ToAndroid(),
                    view.TintColor.MultiplyAlpha(0.3).ToAndroid(),
                    Color.Gray.MultiplyAlpha(0.3).ToAndroid()
                }
            );

            var trackDrawable = toggle.TrackDrawable;
            trackDrawable = DrawableCompat.Wrap(trackDrawable);
            DrawableCompat.SetTintList(trackDrawable, trackStates);
        }

        /// <summary>
        /// Both sync handlers are unhooked only when disposing managed state, before the base
        /// cleanup runs.
        /// </summary>
        protected override void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                Control.CheckedChange -= ControlValueChanged;
                (Element).Toggled -= ElementToggled;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Element-to-control direction of the two-way sync.
        /// </summary>
        void ElementToggled(object sender, ToggledEventArgs e)
        {
            Control.Checked = (Element).IsToggled;
        }

        /// <summary>
        /// Control-to-element direction: a change of the native switch reaches IsToggled here.
        /// </summary>
        void ControlValueChanged(object sender, EventArgs e)
        {
            (Element).IsToggled = Control.Checked;
        }
    }
}
