/*
 * Routes each SystemLogger severity call straight to the matching Android Log method, passing tag
 * and message unchanged so entries show up in logcat under that tag.
 */
namespace MineVik.Utility
{
	public class AndroidLogger : SystemLogger
	{
		#region Public Methods

		public override void Error(string tag, string message)
		{
			Android.Util.Log.Error(tag, message);
		}

		public override void Debug(string tag, string message)
		{
			Android.Util.Log.Debug(tag, message);
		}

		public override void Info(string tag, string message)
		{
			Android.Util.Log.Info(tag, message);
		}

		public override void Warn(string tag, string message)
		{
			Android.Util.Log.Warn(tag, message);
		}

		#endregion
	}
}
