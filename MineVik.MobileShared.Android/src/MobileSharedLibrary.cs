/*
 * Declares a parameterless constructor and an empty static async Init method.
 */
namespace MineVik.MobileShared.Android
{
	public class MobileSharedLibrary
    {
		public MobileSharedLibrary()
        {}

		public static async void Init()
		{
		}
	}
}
