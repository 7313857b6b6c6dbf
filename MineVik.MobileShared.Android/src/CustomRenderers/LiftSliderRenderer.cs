/*
 * Android renderer for LiftSlider that gives the SeekBar a LiftListener, so the slider's Value
 * changes on release and not while dragging.
 */
using Android.Widget;
using MineVik.MobileShared.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Content;

[assembly: ExportRenderer(typeof(LiftSlider), typeof(MineVik.MobileShared.Android.CustomRenderers.LiftSliderRenderer))]
namespace MineVik.MobileShared.Android.CustomRenderers
{
    public class LiftSliderRenderer : SliderRenderer
    {
        private LiftSlider view;

        public LiftSliderRenderer(Context context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Slider> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                if (Control != null)
                {
                    view = e.NewElement as LiftSlider;
                    // A SeekBar holds a single change listener, so this replaces the one the base
                    // SliderRenderer set; from here on only the LiftListener writes back to the
                    // element.
                    Control.SetOnSeekBarChangeListener(new LiftListener(view));
                }

            }
        }
    }
}
