/*
 * Listens to an Android SeekBar and writes a new value to the shared LiftSlider view only when the
 * user lets go of the thumb, by mapping the bar's progress onto the view's Minimum–Maximum range.
 */
using Android.Widget;
using Java.Util;

namespace MineVik.MobileShared.Droid.CustomRenderers
{
    public class LiftListener: Java.Lang.Object, SeekBar.IOnSeekBarChangeListener 
    {
        private Views.LiftSlider view;
        public LiftListener(Views.LiftSlider slider) 
        {
            view = slider;
        }

        public void OnProgressChanged(SeekBar seekBar, int progress, bool fromUser)
        {

        }

        public void OnStartTrackingTouch(SeekBar seekBar)
        {
        }

        public void OnStopTrackingTouch(SeekBar seekBar)
        {
            // Treats progress as parts of 1000: with Minimum 0, Maximum 50 and progress 250, the
            // value is 0.25 × 50 + 0 = 12.5.
            view.Value = (seekBar.Progress / 1000.0) * (view.Maximum - view.Minimum) + view.Minimum;        
        }
    }
}
