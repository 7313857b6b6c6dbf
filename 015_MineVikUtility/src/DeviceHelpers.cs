using System.Text;
using Android.Content;
using Android.Provider;


namespace MineVik.Utility
{
	public class DeviceHelpers
	{
		/// <summary>
		/// Reads the Android ID of the device from secure settings; the result may be null on some
		/// devices and is returned as is.
		/// </summary>
		public static string GetDeviceID(Context c)
		{
			string dev_id = string.Empty;

			dev_id = Settings.Secure.GetString(c.ContentResolver, Settings.Secure.AndroidId);

			return dev_id;
		}
	}
}
