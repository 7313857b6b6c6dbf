using System;
using System.Diagnostics;

namespace MineVik.Utility
{
  /// <summary>
  /// Basic interpolation class used to extrapolate the speed and time remaining in
  /// a progress unit based upon the history of ProgressPerTick over a number of samples.
  /// 
  /// This class should greatly improve the accuracy of the estimation by using a large
  /// set of samples to approximate the rate at which the measured unit progresses
  /// </summary>
  public class ProgressInterpolator : IDisposable
  {
    /// <summary>
    /// Array of item progress measurement vs time
    /// </summary>
    float[] _Samples;

		/// <summary>
		/// The index at which a value is to be inserted next.
		/// </summary>
    int _CursorPos;

		/// <summary>
		/// Running sum of all samples in the array.
		/// </summary>
    float _TotalProgressPerTick;

		/// <summary>
		/// The number of samples currently in the array (capped at the array size).
		/// </summary>
    int _SampleCount;

    /// <summary>
    /// Current calculation of item progress for any given progress unit (ex. bytes/tick)
    /// </summary>
    float _ProgressPerTick;

		/// <summary>
		/// Time of the last progress sample
		/// </summary>
		DateTime _LastProgressUpdate;

    /// <summary>
    /// Last progress value recorded by an update of this class
    /// </summary>
    long _LastProgress;

		/// <summary>
		/// Minimum ticks between samples, forcing updates to TickPerItems to
		/// take at least this long between samples
		/// </summary>
		int _MinSampleTicks;

		/// <summary>
		/// Gets or sets the MinSampleTicks
		/// </summary>
		public int MinSampleTicks
		{
			get { return _MinSampleTicks; }
			set { _MinSampleTicks = value; }
		}

		/// <summary>
		/// Time of the last update sample
		/// </summary>
		public DateTime LastUpdate
		{
			get { return _LastProgressUpdate; }
		}

    /// <summary>
    /// Last position
    /// </summary>
    public long LastProgress
    {
      get { return _LastProgress; }
    }

    /// <summary>
    /// Progress per second
    /// </summary>
    public float ProgressPerSecond 
		{
			// 10,000,000 ticks per second
      get { return _ProgressPerTick * (float)TimeSpan.TicksPerSecond; }
    }

    /// <summary>
    /// Progress per minute
    /// </summary>
    public float ProgressPerMinute
		{
			// 600,000,000 ticks per minute
      get { return _ProgressPerTick * (float)TimeSpan.TicksPerMinute; }
    }

    /// <summary>
    /// Progress per hour
    /// </summary>
    public float ProgressPerHour
		{
			// 36,000,000,000 ticks per hour
      get { return _ProgressPerTick * (float)TimeSpan.TicksPerHour; }
    }

		/// <summary>
		/// The raw unit measured as units progressed per tick
		/// </summary>
		public float ProgressPerTick
		{
			get { return _ProgressPerTick; }
		}

    /// <summary>
    /// Resets the class clearing all samples to zero and restarting tracking through updates
    /// </summary>
    public void Reset()
    {
      _CursorPos = 0;
      Array.Clear(_Samples, 0, _Samples.Length);
      _TotalProgressPerTick = 0;
      _LastProgress = 0;
      _SampleCount = 0;
      _ProgressPerTick = 0.0f;
      _LastProgressUpdate = DateTime.Now;
    }

    /// <summary>
    /// Update our counters to track progress and take a new sample of the progress per tick
    /// to estimate as the rate at which the unit is progressing
    /// </summary>
    /// <param name="progress">Current progress value</param>
    public float Update(long progress)
    {
      try
      {
        int ticks = (int)(DateTime.Now.Ticks - _LastProgressUpdate.Ticks);

				// Process the current sample if we haven't gone below the minimum ticks required
				if (ticks >= _MinSampleTicks)
				{
					// This should generate an accurate sample of the data, use the
					// difference in time between now and the last message to calculate
					// the cost of progress per progress unit
					float sample = (ticks > 0) ? (float)(progress - _LastProgress) / (float)ticks : 0.0f;

					// Store the date of the progress update to skip processing if
					// we hit this function again quickly
					_LastProgressUpdate = DateTime.Now;

					// subtract the old value from the running total 
					// eg. (15 - 5) items in 10 ticks == 1 items/tick
					_TotalProgressPerTick = _TotalProgressPerTick - _Samples[_CursorPos] + sample;

					// store the new value in the array and increment the array data to be suceptible
					// to approximation based upon the desired size of the array
					// The trick is the current progess per tick contains the variance between the last
					// ping through this function and now, so we are approximation progress on the last
					// item we replaced. This bit of speculation about the state can greatly improve
					// our ability to approximate as we do so with the perspective of reviewing the most
					// recent samples that have the most ability to approximate the current operation
					_Samples[_CursorPos] = sample;

					// Store the current cursor which translates to our array index to zero
					// tells us where we are currently inserting the items so we can determine the
					// visibile index of 
					_CursorPos = (_CursorPos + 1) % _Samples.Length;

					// Track how many valid records are in the array, unit equals the size of
					// the array because we start at zero
					if (_SampleCount < _Samples.Length)
						_SampleCount++;

					// calculate the rounded average progress per tick
					_ProgressPerTick = _TotalProgressPerTick / (float)_SampleCount;

					// Store the progress as the last progress for our next update
					_LastProgress = progress;
				}
      }
      catch (Exception ex)
      {
        ExceptionHandler.HandleException(ex, true);
      }

      return _ProgressPerTick;
    }

    /// <summary>
    /// Construct a progress interpolator with a given number of samples to use as
    /// the basis of extrapolation for progress estimation of the completion of units
    /// </summary>
    /// <param name="size">Number of too track</param>
    public ProgressInterpolator(int size)
    {
      if (size <= 0)
        throw new ArgumentOutOfRangeException("size", "size must be greater than zero");

      _Samples = new float[size];
      Reset();
    }


    #region Disposal

      public void Dispose(bool bDisposing)
      {
          if (bDisposing)
          {
              _Samples = null;
          }
      }

      public void Dispose()
      {
          Dispose(true);
      }

    #endregion
	}
}
