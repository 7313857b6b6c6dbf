using System;
using System.Text;
using Android.App;
using Android.Content;
using Android.Preferences;

namespace MineVik.Utility
{
	/// <summary>
	/// Stores settings in the app's default shared preferences, so every instance reads and writes
	/// the same store. Every getter and setter catches its own exceptions, so callers never see a
	/// failure.
	/// </summary>
	public class AndroidSettingsManager : SettingsManager
	{
		#region Private Data Members

		private Context _Context;

		#endregion

		#region Constructor

		public AndroidSettingsManager()
		{
			// The application context is used rather than an activity, so the manager can outlive
			// any single screen.
			this._Context = Android.App.Application.Context;
		}

		#endregion

		#region Private methods

		private ISharedPreferencesEditor GetEditor()
		{
			// A fresh editor per call; each setter commits its own single change synchronously.
			return PreferenceManager.GetDefaultSharedPreferences(_Context).Edit();
		}

		#endregion

		#region Public set override methods

		/// <summary>
		/// Sets application setting given a string value
		/// </summary>
		/// <param name="key">Setting name</param>
		/// <param name="value">Setting value</param>
		public override void SetSetting(string key, string value)
		{
			try
			{
				Debug.WriteLine("Key: {0}, Value: {1}", key, value);

				ISharedPreferencesEditor editor = GetEditor();

				editor.PutString(key, value);

				// Commit writes to disk before returning; its boolean result is not checked, so a
				// failed write goes unnoticed by the caller.
				editor.Commit();
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex);
			}
		}
		/// <summary>
		/// Sets application setting given an integer value
		/// </summary>
		/// <param name="key">Setting name</param>
		/// <param name="value">Setting value</param>
		public override void SetSetting(string key, int value)
		{
			try
			{
				Debug.WriteLine("Key: {0}, Value: {1}", key, value);

				ISharedPreferencesEditor editor = GetEditor();

				editor.PutInt(key, value);

				editor.Commit();
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex);
			}
		}
		/// <summary>
		/// Sets application setting given a datetime value
		/// </summary>
		/// <param name="key">Setting name</param>
		/// <param name="value">Setting value</param>
		public override void SetSetting(string key, DateTime value)
		{
			try
			{
				Debug.WriteLine("Key: {0}, Value: {1}", key, value);

				ISharedPreferencesEditor editor = GetEditor();

				// Dates are stored as strings, not longs, so they must be read back through the
				// DateTime getter, which parses that string.
				editor.PutString(key, DataHelpers.ToUTCTimeStringNoOffset(value));

				editor.Commit();
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex);
			}
		}
		/// <summary>
		/// Sets application setting given a long value
		/// </summary>
		/// <param name="key">Setting name</param>
		/// <param name="value">Setting value</param>
		public override void SetSetting(string key, long value)
		{
			try
			{
				Debug.WriteLine("Key: {0}, Value: {1}", key, value);

				ISharedPreferencesEditor editor = GetEditor();

				editor.PutLong(key, value);

				editor.Commit();
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex);
			}
		}
		/// <summary>
		/// Sets application setting given a boolean value
		/// </summary>
		/// <param name="key">Setting name</param>
		/// <param name="value">Setting value</param>
		public override void SetSetting(string key, bool value)
		{
			try
			{
				Debug.WriteLine("Key: {0}, Value: {1}", key, value);

				ISharedPreferencesEditor editor = GetEditor();

				editor.PutBoolean(key, value);

				editor.Commit();
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex);
			}
		}
		/// <summary>
		/// Sets application setting given a float value
		/// </summary>
		/// <param name="key">Setting name</param>
		/// <param name="value">Setting value</param>
		public override void SetSetting(string key, float value)
		{
			try
			{
				Debug.WriteLine("Key: {0}, Value: {1}", key, value);

				ISharedPreferencesEditor editor = GetEditor();

				editor.PutFloat(key, value);

				editor.Commit();
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex);
			}
		}
		/// <summary>
		/// Sets application setting given an instanced object. Note: object being used MUST be serializable.
		/// </summary>
		/// <param name="key">Setting name</param>
		/// <param name="value">Setting value</param>
		public override void SetSetting<T>(string key, T value)
		{
			try
			{
				Debug.WriteLine("Key: {0}, Value: {1}", key, value);

				ISharedPreferencesEditor editor = GetEditor();
				// The object is stored as an XML string under the key, so it shares the key space
				// with the plain string settings and is read back by GetSetting<T>.
				string serialized_xml = SerializationHelpers.SerializeObjectToXmlString(value, false);
				
				Debug.WriteLine(string.Format("Settings XML: {0}", serialized_xml));

				editor.PutString(key, serialized_xml);

				editor.Commit();
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex);
			}
		}


		#endregion

		#region Public get override methods

		/// <summary>
		/// Gets previously stored instance of object; note: object being used MUST be serializable.
		/// </summary>
		/// <typeparam name="T">Object type</typeparam>
		/// <param name="key">Setting name</param>
		/// <returns>Returns a new instance of the object regardless of success</returns>
		public override T GetSetting<T>(string key)
		{
			// Starts from a new instance so a missing key, an empty string, a null result or a
			// thrown exception all give a default-constructed object rather than null.
			var val = new T();

			try
			{
				ISharedPreferences pref = PreferenceManager.GetDefaultSharedPreferences(_Context);

				string xml_string = pref.GetString(key, "");

				Debug.WriteLine("Key: {0}, Value: {1}", key, xml_string);

				if (!string.IsNullOrEmpty(xml_string))
				{
					val = SerializationHelpers.DeserializeObjectFromXmlString<T>(xml_string);
				}

				// Deserialization may yield null; this keeps the never-null return rule.
				if (val == null) val = new T();
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex);
			}

			return val;
		}
		/// <summary>
		/// Gets previously stored boolean value
		/// </summary>
		/// <param name="key">Setting name</param>
		/// <param name="defaultValue">Setting value to return if boolean not found</param>
		/// <returns>Returns the boolean value that was stored or the default value</returns>
		public override bool GetSetting(string key, bool defaultValue)
		{
			bool val = defaultValue;

			try
			{
				ISharedPreferences pref = PreferenceManager.GetDefaultSharedPreferences(_Context);

				val = pref.GetBoolean(key, defaultValue);

				Debug.WriteLine("Key: {0}, Value: {1}", key, val);
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex);
			}

			return val;
		}
		/// <summary>
		/// Gets previously stored datetime value
		/// </summary>
		/// <param name="key">Setting name</param>
		/// <param name="defaultValue">Setting value to return if date/time not found</param>
		/// <returns>Returns the date/time value that was stored or the default value</returns>
		public override DateTime GetSetting(string key, DateTime defaultValue)
		{
			DateTime val = defaultValue;

			try
			{
				ISharedPreferences pref = PreferenceManager.GetDefaultSharedPreferences(_Context);

				// The default is passed through the same string format so a missing key parses
				// back to the default. If the stored string does not parse, the default is returned.
				if (!DateTime.TryParse(pref.GetString(key, DataHelpers.ToUTCTimeStringNoOffset(defaultValue)), out val))
					val = defaultValue;

				Debug.WriteLine("Key: {0}, Value: {1}", key, val);
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex);
			}

			return val;
		}
		/// <summary>
		/// Gets previously stored integer value
		/// </summary>
		/// <param name="key">Setting name</param>
		/// <param name="defaultValue">Setting value to return if integer not found</param>
		/// <returns>Returns the integer value that was stored or the default value</returns>
		public override int GetSetting(string key, int defaultValue)
		{
			int val = defaultValue;

			try
			{
				ISharedPreferences pref = PreferenceManager.GetDefaultSharedPreferences(_Context);

				// Reading a key stored with a different type throws inside the preferences API;
				// the catch then returns defaultValue.
				val = pref.GetInt(key, defaultValue);

				Debug.WriteLine("Key: {0}, Value: {1}", key, val);
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex);
			}

			return val;
		}
		/// <summary>
		/// Gets previously stored string value
		/// </summary>
		/// <param name="key">Setting name</param>
		/// <param name="defaultValue">Setting value to return if string not found</param>
		/// <returns>Returns the string value that was stored or the default value</returns>
		public override string GetSetting(string key, string defaultValue)
		{
			string val = defaultValue;

			try
			{
				ISharedPreferences pref = PreferenceManager.GetDefaultSharedPreferences(_Context);

				val = pref.GetString(key, defaultValue);

				Debug.WriteLine("Key: {0}, Value: {1}", key, val);
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex);
			}

			return val;
		}
		/// <summary>
		/// Gets previously stored long value
		/// </summary>
		/// <param name="key">Setting name</param>
		/// <param name="defaultValue">Setting value to return if long not found</param>
		/// <returns>Returns the long value that was stored or the default value</returns>
		public override long GetSetting(string key, long defaultValue)
		{
			long val = defaultValue;

			try
			{
				ISharedPreferences pref = PreferenceManager.GetDefaultSharedPreferences(_Context);

				val = pref.GetLong(key, defaultValue);

				Debug.WriteLine("Key: {0}, Value: {1}", key, val);
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex);
			}

			return val;
		}
		/// <summary>
		/// Gets previously stored float value
		/// </summary>
		/// <param name="key">Setting name</param>
		/// <param name="defaultValue">Setting value to return if float not found</param>
		/// <returns>Returns the float value that was stored or the default value</returns>
		public override float GetSetting(string key, float defaultValue)
		{
			float val = defaultValue;

			try
			{
				ISharedPreferences pref = PreferenceManager.GetDefaultSharedPreferences(_Context);

				val = pref.GetFloat(key, defaultValue);

				Debug.WriteLine("Key: {0}, Value: {1}", key, val);
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex);
			}

			return val;
		}
		
		#endregion

	}
}
