using System;
using Android.OS;

namespace MineVik.MineVik.Droid
{
    /// <summary>
    /// Counts down the time the player's media controller stays shown, then runs the given action
    /// (which hides it).
    /// </summary>
    public class ControllerHideTimer : CountDownTimer
    {
        readonly Action _finished;

        public ControllerHideTimer(long millisInFuture, long countDownInterval, Action finished)
            : base(millisInFuture, countDownInterval)
        {
            _finished = finished;
        }

        public override void OnTick(long millisUntilFinished)
        {
        }

        public override void OnFinish()
        {
            _finished();
        }
    }
}
