using System;
using System.Threading;
using Xamarin.Forms;

namespace MineVik.MobileShared.Utils
{
	/// <summary>
	/// One-shot timer: Start runs the callback once, on the main thread, after the interval. A
	/// callback that wants to repeat calls Start again. Start while waiting starts the wait over;
	/// Stop drops a callback still waiting.
	/// </summary>
	public class Timer
	{
		readonly TimeSpan interval;
		readonly Action callback;
		CancellationTokenSource cancellation;

		public Timer(TimeSpan interval, Action callback)
		{
			this.interval = interval;
			this.callback = callback;
		}

		public void Start()
		{
			Stop();
			var token = (cancellation = new CancellationTokenSource()).Token;
			Device.StartTimer(interval, () =>
			{
				if (!token.IsCancellationRequested)
					callback();
				return false;
			});
		}

		public void Stop()
		{
			cancellation?.Cancel();
		}
	}
}
