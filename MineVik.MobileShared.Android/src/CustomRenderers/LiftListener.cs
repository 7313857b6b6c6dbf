/*
 * Forwards a native SeekBar's position to a LiftSlider only when the user lifts their finger, and
 * converts the bar's integer progress into the slider's Minimum–Maximum range.
 */
using System;
using Android.Content;
using Android.Widget;
using MineVik.MobileShared.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace MineVik.MobileShared.Android.CustomRenderers
{
    public class LiftListener : Java.Lang.Object, SeekBar.IOnSeekBarChangeListener
    {
        private LiftSlider view;

        public LiftListener(LiftSlider slider)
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
            // Progress is treated as a 0–1000 scale: with Minimum 10, Maximum 30 and progress 250,
            // Value = 0.25 × 20 + 10 = 15.
            view.Value = seekBar.Progress / 1000d * (view.Maximum - view.Minimum) + view.Minimum;
        }
    }
}
