using System;

namespace MineVik.Utility
{
	public static class DateTimeExtensions
    {
        /// <summary>  
        ///The value returned by the ToOADate method has millisecond precision.   
        /// </summary>  
        private const double MILLIS_PER_DAY = 1000 * 60 * 60 * 24;

        /// <summary>
        /// OLE Automation dates count days from 30 Dec 1899, and the fraction gives the time of
        /// day, e.g. 1.5 is 31 Dec 1899 at 12:00. The int cast truncates toward zero, and the
        /// fraction is added as an absolute value, so -1.25 is 29 Dec 1899 at 06:00.
        /// </summary>
        public static DateTime FromOADate(Double d)
        {
            var date = new DateTime(1899, 12, 30);

            var intPart = (int)d;
            date = date.AddDays(intPart);

            date = date.AddMilliseconds(MILLIS_PER_DAY * Math.Abs(d - intPart));       

            return date;
        }

        public static string DateToString(this DateTime date, string format)
        {
            string output = string.Empty;


            // Dates that NullHelpers.IsNullDate flags produce an empty string instead of formatted
            // text.
            if (!NullHelpers.IsNullDate(date))
                output = date.ToString(format);
      

            return output;
        }

		public static DateTime StartOfWeek(this DateTime dt, DayOfWeek startOfWeek)
		{
			// diff is how many days dt lies past startOfWeek, kept in 0..6. With a Monday start, a
			// Wednesday gives 2 and a Sunday gives -1 + 7 = 6.
			int diff = dt.DayOfWeek - startOfWeek;           
            if (diff<0)
                diff += 7;

            return dt.AddDays(-1 * diff).Date;
        }

		public static DateTime EndOfWeek(this DateTime dt, DayOfWeek endOfWeek)
		{
			// Days remaining until endOfWeek, in 0..6. A Friday with a Sunday end gives 2, and a
			// day already on endOfWeek stays put. The result is midnight of that day, not its end.
			int diff = endOfWeek - dt.DayOfWeek;           
			if (diff<0)
				diff += 7;

			return dt.AddDays(diff).Date;
        }
	}

	/// <summary>
	/// Simple thread pool implementation that works on consecutive
	/// threads and queues up work until the pool is free.
	/// 
	/// NOTE: Be careful about using this on a serial background queue - 
	/// it's possible that this queue can be the same one as the rest
	/// of the background queue items and if you wait on the queue
	/// it's possible to deadlock. In other words use separate thread pools
	/// </summary>
	public class ThreadPool
	{
		static System.Collections.Concurrent.ConcurrentQueue<Action> _workItems = new System.Collections.Concurrent.ConcurrentQueue<Action>();

		/// <summary>
		/// Determines whether the queue processor is running or not
		/// </summary>
		static volatile bool _running = false;

		static readonly object _lock = new object();

		public static int QueueCount()
		{
			return _workItems.Count;
		}

		public static bool QueueRunning()
		{
			return _running;
		}

		/// <summary>
		/// Items run one at a time on a single background task, with a one-second pause after each,
		/// so N items take at least N seconds.
		/// </summary>
		static void ProcessQueue()
		{
			// continue processing while the queue has items
			while (true)
			{
				if (_workItems.Count == 0)
				{
					lock (_lock)
					{
						if (_workItems.Count == 0)
						{
							_running = false;
							return;
						}
					}
				}

				Action workItem = null;
				if (_workItems.TryDequeue(out workItem))
				{
					try
					{
						workItem();
					}
					catch (Exception ex)
					{
						System.Diagnostics.Debug.WriteLine(ex);
					}
				}

				System.Threading.Tasks.Task.Delay(1000).Wait();
			}
		}

		public static void QueueUserWorkItem(Action action)
		{
			_workItems.Enqueue(action);

			lock (_lock)
			{
				if (!_running)
				{
					_running = true;

					// This runs the queue in the background
					System.Threading.Tasks.Task.Factory.StartNew(ProcessQueue, System.Threading.Tasks.TaskCreationOptions.LongRunning);
				}
			}
		}

		public static void Wait(TimeSpan timeout)
		{
			// Polls once per second. It returns when the queue stops or the timeout passes,
			// whichever comes first, without saying which.
			System.Threading.Tasks.Task.Run(()=>
				{
					while (_running)
					{
						System.Threading.Tasks.Task.Delay(1000).Wait();
					}
				}).Wait(timeout);
		}
	}
}
