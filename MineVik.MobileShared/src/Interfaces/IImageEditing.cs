/*
 * Image editing contract in which every operation takes encoded image bytes and returns bytes, so
 * calls chain by feeding one result into the next. It covers fixed flips and rotations, free
 * rotation with a FillBGColor background, single-value adjustments, crops, downsampling,
 * compositing one image onto another, blank canvases, and a dimension query that returns
 * ImageDimensions.
 */
using MineVik.Utilitys;

namespace MineVik.MobileShared.Interfaces
{
    public enum FillBGColor {
        White,
        Black,
        Transparent
    }

	public interface IImageEditing {
		byte[] Flip	(byte[] image_data);
		byte[] Mirror	(byte[] image_data);
		byte[] Rotate90CW	(byte[] image_data);
		byte[] Rotate180CW	(byte[] image_data);
		byte[] Rotate90CCW	(byte[] image_data);
        /// <summary>
        /// The background defaults to White when no color is passed.
        /// </summary>
        byte[] Rotate (byte[] image_data, double degree, FillBGColor bg_color = FillBGColor.White);

		byte[] Brightness (byte[] image_data, float value);
		byte[] Contrast	(byte[] image_data, float value);
		byte[] Hue	(byte[] image_data, float value);
		byte[] Saturation	(byte[] image_data, float value);
		byte[] Blur	(byte[] image_data, float value);
		byte[] Sharpen	(byte[] image_data, float value);
		byte[] Gamma	(byte[] image_data, float value);
		byte[] Emboss	(byte[] image_data, float value);
		byte[] GrayScale (byte[] image_data);
		byte[] GrayScale (byte[] image_data, float quality);

		byte[] Crop	(byte[] image_data, float x, float y, float width, float height);
		byte[] NormalizedCrop	(byte[] image_data, float x, float y, float width, float height);
		/// <summary>
		/// Applies a whole edit history. Outer keys are HistoryType steps, and each step maps
		/// ImageFilter entries to values stored as strings.
		/// </summary>
		byte[] ApplyAdjustments	(byte[] image_data, IndexedDictionary<HistoryType, IndexedDictionary<ImageFilter, string>> adjustments);
	
		byte[] DownSample	(byte[] image_data, int max_width, int max_height);
		byte[] DownSample	(byte[] image_data, int max_width, int max_height, float quality);
		/// <summary>
		/// Scales by fractions of width and height instead of pixel limits; quality defaults to 1.
		/// </summary>
		byte[] DownSample	(byte[] image_data, float per_width, float per_height, float quality = 1f);

		byte[] Composite (byte [] background, byte [] foreground, int fore_x, int fore_y);

		byte[] CreateCanvas (int width, int height, int red, int green, int blue);
		ImageDimensions GetImageDimensions (byte[] image_data);
	}
}
