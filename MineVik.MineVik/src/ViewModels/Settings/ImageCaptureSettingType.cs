/*
 * Image capture setting kinds: size as 0 and quality as 1.
 */
namespace MineVik.MineVik.ViewModels.Settings
{
	public enum ImageCaptureSettingType
	{
		Size = 0,
		Quality = 1,

	}
}
