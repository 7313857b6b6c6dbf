/*
 * Returns the device's Android ID secure setting, read through the given context's content
 * resolver.
 */
using System.Text;
using Android.Content;
using Android.Provider;


namespace MineVik.Utility
{
	public class DeviceHelpers
	{
		public static string GetDeviceID(Context c)
		{
			return Settings.Secure.GetString(c.ContentResolver, Settings.Secure.AndroidId);
		}
	}
}
