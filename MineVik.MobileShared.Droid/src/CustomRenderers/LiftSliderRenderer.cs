/*
 * Android renderer for Forms sliders. Once the element and its native SeekBar both exist, it hands
 * the bar a LiftListener, so the element's value is updated only when a touch ends.
 */
using Xamarin.Forms.Platform.Android;
using Android.Content;
using Android.Graphics.Drawables;
using static Android.App.ActionBar;

namespace MineVik.MobileShared.Droid.CustomRenderers
{
    public class LiftSliderRenderer : SliderRenderer
    {
        Views.LiftSlider view;
        public LiftSliderRenderer(Context context) : base(context) {
           
        }
        protected override void OnElementChanged(global::Xamarin.Forms.Platform.Android.ElementChangedEventArgs<global::Xamarin.Forms.Slider> e)
        {
            base.OnElementChanged(e);

            if(e.NewElement != null && Control != null)
            {
                view = e.NewElement as Views.LiftSlider;
                // A SeekBar holds a single change listener, so this replaces any listener set
                // earlier on the control.
                Control.SetOnSeekBarChangeListener(new LiftListener(view));
            }
        }
    }
}
