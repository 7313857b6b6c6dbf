/*
 * Progress data handed to a ProgressCallback: a position, a maximum and a rate, from which percent
 * and time left are derived. The producer reads Cancel after the callback returns to stop its
 * work.
 */
using System;

namespace MineVik.Utility
{
  /// <summary>
  /// Progress callback handler
  /// </summary>
  /// <param name="args">Progress event data</param>
  public delegate void ProgressCallback(ProgressEventArgs args);

  public class ProgressEventArgs
  {
    protected long _Progress;
    /// <summary>
		/// Rate of progress in progress units per second
		/// </summary>
		protected double _ProgressPerSecond;
    protected long _Max;
    protected bool _Cancel;

		public double ProgressPerSecond
		{
			get { return _ProgressPerSecond; }
		}

		/// <summary>
		/// Units left divided by the rate: progress 250, max 1000 and 50 per second give 15
		/// seconds. A rate of zero or less gives 0.
		/// </summary>
		public double SecondsRemaining
		{
			get
			{
				double ret = 0;

				if (_ProgressPerSecond > 0)
					ret = (_Max - _Progress) / _ProgressPerSecond;

				return ret;
			}
		}

		public long Progress
    {
      get { return _Progress; }
    }

    public long Max
    {
      get { return _Max; }
    }

    public bool Cancel
    {
      get { return _Cancel; }
      set { _Cancel = value; }
    }

    /// <summary>
    /// Progress 250 of 1000 rounds to 25; a max of 0 or less gives 0, avoiding division by zero.
    /// </summary>
    public int PercentComplete
    {
      get
      {
        if (_Max > 0)
          return (int)Math.Round((((float)_Progress / (float)_Max) * 100));
        return 0;
      }
    }

    public override String ToString()
    {
      return string.Format("Progress Max:{0}, Progress Value:{1}, ProgressPerSecond:{2}, Percent complete:{3}", Max, Progress, ProgressPerSecond, PercentComplete);
    }

    public ProgressEventArgs(long progress, long max)
    {
      this._Progress = progress;
      this._Max = max;
    }

		public ProgressEventArgs(long progress, long max, double progressPerSecond)
			: this(progress, max)
    {
			this._ProgressPerSecond = progressPerSecond;
    }
  }
}
