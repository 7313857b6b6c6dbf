/*
 * Stores and reads typed settings in Android's private shared-preferences file named
 * "MainActivity", and is registered as the Xamarin.Forms implementation of IAppSettings. Each
 * method takes the current Forms context as an Activity and opens that same file, so a value saved
 * under a key can be read back with GetSetting by using the same key and type. Doubles have no
 * native preference type, so they are stored as a long holding their raw 64-bit pattern and
 * rebuilt from it on read.
 */
using Android.App;
using Android.Content;
using System;
using MineVik.MobileShared.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(MineVik.MobileShared.Android.AppSettings))]
namespace MineVik.MobileShared.Android
{
    public class AppSettings : IAppSettings
    {
        public void DeleteSetting(string key)
        {
            Activity act = Xamarin.Forms.Forms.Context as Activity;

            ISharedPreferences saved_values = act.GetSharedPreferences("MainActivity", FileCreationMode.Private);

            ISharedPreferencesEditor editor = saved_values.Edit();

            // A key that is not present causes no edit and no write.
            if (saved_values.Contains(key))
            {
                editor.Remove(key);

                editor.Apply();
            }
        }

        /// <summary>
        /// For any T outside the five handled types, data stays null: Convert.ChangeType then
        /// returns null for a reference type and throws for a value type.
        /// </summary>
        public T GetSetting<T>(string key)
        {
            Activity act = Xamarin.Forms.Forms.Context as Activity;

            ISharedPreferences saved_values = act.GetSharedPreferences("MainActivity", FileCreationMode.Private);

            object data = null;

            // Missing keys yield the defaults passed here: empty string, false, 0 or 0.0f.
            if (typeof(T) == typeof(string))
            {
                data = saved_values.GetString(key, string.Empty);
            }
            else if (typeof(T) == typeof(bool))
            {
                data = saved_values.GetBoolean(key, false);
            }
            else if (typeof(T) == typeof(int))
            {
                data = saved_values.GetInt(key, 0);
            }
            else if (typeof(T) == typeof(float))
            {
                data = saved_values.GetFloat(key, 0.0f);
            }
            else if (typeof(T) == typeof(double))
            {
                // A missing key reads as bits 0, which decodes to 0.0.
                data = Java.Lang.Double.LongBitsToDouble(saved_values.GetLong(key, 0));
            }

            return (T)Convert.ChangeType(data, typeof(T));
        }

        /// <summary>
        /// Values of any other type, such as long, are not written, but Apply and Commit still run.
        /// </summary>
        public void SaveSetting(object data, string key)
        {
            Activity act = Xamarin.Forms.Forms.Context as Activity;

            ISharedPreferences saved_values = act.GetSharedPreferences("MainActivity", FileCreationMode.Private);

            ISharedPreferencesEditor editor = saved_values.Edit();

            if (data is string)
            {
                editor.PutString(key, (string)data);
            }
            else if (data is bool)
            {
                editor.PutBoolean(key, (bool)data);
            }
            else if (data is int)
            {
                editor.PutInt(key, (int)data);
            }
            else if (data is float)
            {
                editor.PutFloat(key, (float)data);
            }
            else if (data is double)
            {
                // For example, 1.0 is stored as the long 4607182418800017408, which is
                // 0x3FF0000000000000.
                editor.PutLong(key, Java.Lang.Double.DoubleToRawLongBits((double)data));
            }

            editor.Apply();

            editor.Commit();
        }
    }
}
