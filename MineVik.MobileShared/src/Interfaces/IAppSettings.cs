/*
 * Contract for saving, reading back as type T, and deleting settings by string key.
 */
namespace MineVik.MobileShared.Interfaces
{
	public interface IAppSettings
	{
		void SaveSetting (object data, string key);
		T GetSetting<T> (string key);
		void DeleteSetting (string key);
	}
}
