/*
 * One image capture setting choice: a type tag with size and quality values.
 */
using MineVik.DataModel.Settings;

namespace MineVik.MineVik.ViewModels.Settings
{
	public struct ImageCaptureSettingOption
	{
		public ImageCaptureSettingType type;
		public ImageCaptureSize			type_size;
		public ImageCaptureQuality		type_quality;
	}
}
