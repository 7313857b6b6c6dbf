using MineVik.Data.Core.Ocean;

namespace MineVik.MobileShared.Interfaces
{
	public enum ImageOrientation {
		Up,
		UpMirrored,
		Down,
		DownMirrored,
		Left,
		LeftMirrored,
		Right,
		RightMirrored
	}

	/// <summary>
	/// Outer key of the adjustments passed to ApplyAdjustments.
	/// </summary>
	public enum HistoryType
	{
		RotateCrop,
		Flip,
		Mirror,
		Filter,
		FillBGColor,
		CropRotate,
		Enhance,
		Effects,
		// Keys of the patient image capture editor's history.
		Adjust,
		Backup,
		Crop,
		Final,
		FlipHorizontal,
		FlipVertical,
		Render,
		Undo_Crop,
		Undo_Rotate
	};

	/// <summary>
	/// Inner key of those adjustments. Its names overlap with HistoryType but it is a separate
	/// enum.
	/// </summary>
	public enum ImageFilter
	{
		Flip,
		Mirror,
		Rotate,
		Crop,
		Brightness,
		Contrast,
		Hue,
		Saturation,
		Blur,
		Sharpen,
		Gamma,
		Emboss,
		BGColor,
		RotateAngle,
		RotateRect,
		RotateBGColor,
		// Values the patient image capture editor keeps in its history.
		BgColor,
		CropStart,
		Rotation
	};
}
