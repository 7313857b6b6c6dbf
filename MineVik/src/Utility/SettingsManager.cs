/*
 * Abstract contract for storing and reading settings by string key, with typed overloads left to
 * platform subclasses.
 */
using System;

namespace MineVik.Utility
{
	public abstract class SettingsManager
	{
		/// <summary>
		/// Sets a setting value
		/// </summary>
		public abstract  void SetSetting (string key, string value);
		public abstract void SetSetting (string key, int value);
		public abstract void SetSetting (string key, long value);
        public abstract void SetSetting (string key, bool value);
        public abstract void SetSetting(string key, float value);
         public abstract void SetSetting(string key, DateTime value);
		/// <summary>
		/// Generic overload for other types; T must have a public parameterless constructor.
		/// </summary>
		public abstract void SetSetting<T> (string key, T value) where T : new();
	

		/// <summary>
		/// Retrieves an archived value
		/// </summary>
		public abstract T GetSetting<T>(string key) where T : new();	
		/// <summary>
		/// Each typed getter takes a default value whose type picks the overload: GetSetting(key,
		/// 5) binds to the int version, GetSetting(key, 5L) to the long one.
		/// </summary>
		public abstract bool GetSetting (string key, bool defaultValue);
		public abstract int GetSetting (string key, int defaultValue);
		public abstract string GetSetting (string key, string defaultValue);
        public abstract long GetSetting (string key, long defaultValue);
		public abstract DateTime GetSetting (string key, DateTime defaultValue);
		public abstract float GetSetting (string key, float defaultValue);
	}
}
