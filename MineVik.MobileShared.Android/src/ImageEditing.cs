/*
 * Provides image editing for shared code by delegating to byte-array and SKBitmap extension
 * methods, and draws composites with Android Graphics. Each method takes encoded image bytes and
 * returns newly encoded bytes, so calls can be chained. ApplyAdjustments replays an ordered edit
 * history on one decoded SkiaSharp bitmap: flips, mirrors and crop-with-rotation steps in
 * sequence, then the filters of the last tuning entry, and encodes once at the end. The composite
 * and canvas methods encode as JPEG at quality 100, so transparency is lost.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.OS;
using MineVik.MobileShared.Interfaces;
using MineVik.MobileShared.Android.Utils;
using MineVik.Utilitys;

using Java.Util;

using SkiaSharp;

using Xamarin.Forms;

namespace MineVik.MobileShared.Android
{
    public class ImageEditing : IImageEditing
    {
		public byte[] Flip(byte[] image_data)
		{
			return image_data.Flip();
		}
		public byte[] Mirror(byte[] image_data)
		{
			return image_data.Mirror();
		}

		public byte[] RotateBy90s(byte[] image_data, int degree)
        {
            // Only quarter turns are handled: 90 or -270 rotate clockwise, -90 or 270 use the
            // 270-degree clockwise rotation, and any other value, including 0 and 180, returns
            // null.
            if (degree == 90 || degree == -270)
                return image_data.Rotate90CW();
            else if (degree == -90 || degree == 270)
                return image_data.Rotate270CW();

            return null;
        }
        public byte[] Rotate90CW(byte[] image_data)
		{
            return image_data.Rotate90CW();
		}
        public byte[] Rotate180CW(byte[] image_data)
		{
            return image_data.Rotate180CW();
		}
		public byte[] Rotate90CCW(byte[] image_data)
		{
            // A 90-degree counter-clockwise turn equals a 270-degree clockwise one.
            return image_data.Rotate270CW();
		}
		public byte[] Rotate(byte[] image_data, double degree, FillBGColor bg_color = FillBGColor.WHITE)
		{
            return image_data.Rotate(degree, bg_color);
		}

		public byte[] Brightness(byte[] image_data, float value)
		{
			return image_data.Brightness(value);
		}
		public byte[] Contrast(byte[] image_data, float value)
		{
			return image_data.Contrast(value);
		}
		public byte[] Hue(byte[] image_data, float value)
		{
			return image_data.Hue(value);
		}
		public byte[] Saturation(byte[] image_data, float value)
		{
			return image_data.Saturation(value);
		}
		public byte[] Gamma(byte[] image_data, float value)
		{
			return image_data;
		}
		public byte[] Blur(byte[] image_data, float value)
		{
			return image_data.Blur(value);
		}
		public byte[] Sharpen(byte[] image_data, float value)
		{
			return null;
		}
		public byte[] Emboss(byte[] image_data, float value)
		{
			return image_data;
		}

		public byte[] GrayScale(byte[] image_data)
		{
			return image_data.GrayScale();
		}
		public byte[] GrayScale(byte[] image_data, float quality) 
		{
			// quality is a 0-1 fraction scaled to a 0-100 integer, e.g. 0.5 gives 50; the
			// DownSample overloads below convert it the same way.
			return image_data.GrayScale((int)(quality * 100));
		}

		public byte[] Crop(byte[] image_data,  float x, float y, float width, float height)
		{
			return image_data.Crop(x, y, width, height);
		}

		public byte[] NormalizedCrop(byte[] image_data, float x, float y, float width, float height)
		{
			return image_data.NormalizedCrop(x, y, width, height);
		}

		public byte[] ApplyAdjustments(byte[] image_data, IndexedDictionary<HistoryType, IndexedDictionary<ImageFilter, string>> adjustments)
        {
			// Null data, a null history or an empty one returns the input bytes unchanged without
			// decoding.
			if (image_data == null || adjustments == null || adjustments.Count == 0)
            {
				return image_data;
            }

			using (MemoryStream image_stream = new MemoryStream(image_data))
            {
				image_stream.Seek(0, SeekOrigin.Begin);

				SKBitmap image = SKBitmap.Decode(image_stream);

				foreach (var adjustment in adjustments)
                {
                    // Tuning and text entries are skipped in this loop: tuning is applied once
                    // after it, and text entries are only read for the rotation fill colour.
                    if (adjustment.Key.Equals(HistoryType.TUNING))
                    {
                        continue;
                    }
                    else if (adjustment.Key.Equals(HistoryType.TEXT))
					{
						continue;
					}
					else if (adjustment.Key.Equals(HistoryType.FLIP))
					{
						image = image.Flip();
					}
					else if (adjustment.Key.Equals(HistoryType.MIRROR))
					{
						image = image.Mirror();
					}
					else if (adjustment.Key.Equals(HistoryType.CROP))
					{
						// The rotation value has the form "quarter:angle", e.g. "-90:12.5", and
						// the crop value is four comma-separated fractions of the image size.
						string rotation = adjustment.Value[ImageFilter.ROTATION]?.Value;
						string crops = adjustment.Value[ImageFilter.CROP]?.Value;

						if (!string.IsNullOrEmpty(rotation))
						{
							string[] args = rotation.Split(new char[] { ':' });
							float rotate = float.Parse(args[0], CultureInfo.InvariantCulture);
							float angle = float.Parse(args[1], CultureInfo.InvariantCulture);

							// negative degree
							// -90 = 270
							// -180 = 180
							// -270 = 90
							float degree = rotate % 360;
							// Brings the quarter turn into 0-360, e.g. 450 % 360 gives 90 and a
							// negative remainder gets 360 added; values that are not exactly 90,
							// 180 or 270, such as 45, cause no quarter turn.
							degree = (degree >= 0) ? degree : 360 + degree;

							if (degree.Equals(90))
							{
								image = image.Rotate90CW();
							}
							else if (degree.Equals(180))
							{
								image = image.Rotate180CW();
							}
							else if (degree.Equals(270))
							{
								image = image.Rotate270CW();
							}

							// rotate image
							if (!angle.Equals(0))
							{
								FillBGColor bg_color = FillBGColor.WHITE;
								if(adjustments.Contains(HistoryType.TEXT))
                                {
									var history = adjustments.FindLast(HistoryType.TEXT);

									string color = history[ImageFilter.BACKGROUND_COLOR]?.Value;
									if (!string.IsNullOrEmpty(color))
									{
										if (color.Equals("#000000"))
										{
											bg_color = FillBGColor.BLACK;
										}
									}
								}

								image = image.Rotate(angle, bg_color);
							}
						}

						if (!string.IsNullOrEmpty(crops))
						{
							string[] args = crops.Split(new char[] { ',' });
							if (args.Length.Equals(4))
							{
								float cx = float.Parse(args[0].Trim(), CultureInfo.InvariantCulture);
								float cy = float.Parse(args[1].Trim(), CultureInfo.InvariantCulture);
								float cw = float.Parse(args[2].Trim(), CultureInfo.InvariantCulture);
								float ch = float.Parse(args[3].Trim(), CultureInfo.InvariantCulture);

								// Fractions apply to the size after any rotation above: on a
								// 1000x800 image, "0.1,0.2,0.5,0.5" crops a 500x400 region
								// starting at (100,160). A crop value that does not split into
								// exactly four parts is ignored.
								image = image.Crop((int)(cx * image.Width), (int)(cy * image.Height), (int)(cw * image.Width), (int)(ch * image.Height));
							}
						}
					}
				}

				// Only the filters of the last tuning entry are applied, in that entry's order;
				// earlier tuning entries have no effect.
				var adjust = adjustments.FindLast(HistoryType.TUNING);
				if (adjust != null && adjust.Count > 0)
                {
                    foreach (var pair in adjust)
                    {
						// Values are parsed with the invariant culture, so "1.5" works under any
						// device locale; a non-numeric value throws, and keys other than the four
						// below are parsed but not applied.
						float value = float.Parse(pair.Value, CultureInfo.InvariantCulture);
						if (pair.Key == ImageFilter.BRIGHTNESS)
                        {
							image = image.Brightness( value);
						}
						else if (pair.Key == ImageFilter.CONTRAST)
						{
							image = image.Contrast( value);
						}
						else if (pair.Key == ImageFilter.SATURATION)
						{
							image = image.Saturation( value);
						}
						else if (pair.Key == ImageFilter.HUE)
						{
							image = image.Hue( value);
						}
					}
				}

				// The bitmap is re-encoded at quality 100 even when every entry was skipped.
				image_data = image.BitmapToBytes(100);
			}

			return image_data;
		}

		public byte[] SetOrientation(byte[] image_data, ImageOrientation orientation)
		{
			return image_data;
		}

		public byte[] DownSample(byte[] image_data, int max_width, int max_height)
		{
			return image_data.DownSample(max_width, max_height);
		}

		public byte[] DownSample(byte[] image_data, int max_width, int max_height, float quality)
		{
			return image_data.DownSample(max_width, max_height, (int)(quality * 100));
		}

		public byte[] DownSample(byte[] image_data, float per_width, float per_height, float quality = 1.0f)
		{
			return image_data.DownSample(per_width, per_height, (int)(quality * 100));
		}

		public byte[] Composite(byte[] background, byte[] foreground, int fore_x, int fore_y, int fore_width, int fore_height)
		{
            byte[] result_data = null;
            var bit_back = background.BytesToBitmap();
            var bit_fore = foreground.BytesToBitmap();
            float width = bit_fore.Width;
            float height = bit_fore.Height;

            // Centers the foreground inside the given box: a 100-pixel-wide image in a 200-wide
            // box at x 10 is drawn at x 60; the box positions the image but does not resize it.
            fore_x += (int)((fore_width - width) / 2);
            fore_y += (int)((fore_height - height) / 2);

            var combined = Bitmap.CreateBitmap(bit_back.Width, bit_back.Height, Bitmap.Config.Argb8888);
            Canvas canvas = new global::Android.Graphics.Canvas(combined);
            canvas.DrawBitmap(bit_back, 0f, 0f, null);
            canvas.DrawBitmap(bit_fore, fore_x, fore_y, null);

            using (MemoryStream stream = new MemoryStream())
            {
                combined.Compress(Bitmap.CompressFormat.Jpeg, 100, stream);
                result_data = stream.ToArray();
            }

            return result_data;
		}

        public byte[] CompositeToFill(byte[] background, byte[] foreground)
        {
            byte[] result_data = null;
            var bit_back = background.BytesToBitmap();
            var bit_fore = foreground.BytesToBitmap();

            // Scales the foreground down only, never up, to fit inside the background while
            // keeping its aspect ratio, then draws it at the top-left corner.
            float scale = 1f;
            if (bit_fore.Width > bit_back.Width)
            {
                scale = (float)bit_back.Width / (float)bit_fore.Width;
                // Example: a 1200x1600 foreground on a 1000x800 background first gets 1000/1200,
                // about 0.83, but 1600 times that exceeds 800, so the height ratio 0.5 is used.
                if (bit_fore.Height * scale > bit_back.Height)
                {
                    scale = (float)bit_back.Height / (float)bit_fore.Height;
                }
            }
            else if (bit_fore.Height > bit_back.Height)
            {
                scale = (float)bit_back.Height / (float)bit_fore.Height;
            }

            if (scale != 1)
            {
                Matrix matrix = new Matrix();
                matrix.PostScale(scale, scale);
                // The filter flag smooths the downscaled pixels.
                bit_fore = Bitmap.CreateBitmap(bit_fore, 0, 0, bit_fore.Width, bit_fore.Height, matrix, true);
                matrix.Dispose();
                matrix = null;
            }

            var combined = Bitmap.CreateBitmap(bit_back.Width, bit_back.Height, Bitmap.Config.Argb8888);
            Canvas canvas = new global::Android.Graphics.Canvas(combined);
            canvas.DrawBitmap(bit_back, 0f, 0f, null);
            canvas.DrawBitmap(bit_fore, 0f, 0f, null);

            using (MemoryStream stream = new MemoryStream())
            {
                combined.Compress(Bitmap.CompressFormat.Jpeg, 100, stream);
                result_data = stream.ToArray();
            }

            return result_data;
        }

       public byte[] CompositeText(byte[] background, TextOptions text)
        {
            byte[] result_data = null;
            var bit_back = background.BytesToBitmap();
            float width = bit_back.Width;
            float height = bit_back.Height;

            Typeface typeface = Typeface.Create(text.Font, TypefaceStyle.Normal);
            // Falls back to the default family when text.Font yields no typeface; the style
            // branches below create a typeface from text.Font again.
            if (typeface == null) typeface = Typeface.Create("", TypefaceStyle.Normal);

            if ((text.Style & FontStyle.BOLD) == FontStyle.BOLD && (text.Style & FontStyle.ITALIC) == FontStyle.ITALIC)
            {
                typeface = Typeface.Create(text.Font, TypefaceStyle.BoldItalic);
            }
            else if ((text.Style & FontStyle.BOLD) == FontStyle.BOLD)
            {
                typeface = Typeface.Create(text.Font, TypefaceStyle.Bold);
            }
            else if ((text.Style & FontStyle.ITALIC) == FontStyle.ITALIC)
            {
                typeface = Typeface.Create(text.Font, TypefaceStyle.Italic);
            }

            Paint paint = new Paint();
            paint.SetTypeface(typeface);
            // TextColor channels are 0-1 fractions scaled to 0-255, e.g. alpha 0.5 gives 127.
            paint.SetARGB((int)(text.TextColor.A * 255), (int)(text.TextColor.R * 255), (int)(text.TextColor.G * 255), (int)(text.TextColor.B * 255));
            paint.TextSize = (float)text.FontSize;

            if ((text.Style & FontStyle.STRIKETHRU) == FontStyle.STRIKETHRU)
            {
                paint.StrikeThruText = true;
            }
            if ((text.Style & FontStyle.UNDERLINE) == FontStyle.UNDERLINE)
            {
                paint.UnderlineText = true;
            }

            var combined = Bitmap.CreateBitmap(bit_back.Width, bit_back.Height, Bitmap.Config.Argb8888);
            Canvas canvas = new global::Android.Graphics.Canvas(combined);
            canvas.DrawBitmap(bit_back, 0, 0, null);
            // X and Y are bitmap pixels, and Android treats Y as the text baseline, not its top
            // edge.
            canvas.DrawText(text.Text, (float)text.X, (float)text.Y, paint);

            using (MemoryStream stream = new MemoryStream())
            {
                combined.Compress(Bitmap.CompressFormat.Jpeg, 100, stream);
                result_data = stream.ToArray();
            }

            return result_data;
        }

        public byte[] CreateCanvas(int width, int height, int red, int green, int blue)
        {
            byte[] result_data = null;
            var combined = Bitmap.CreateBitmap(width, height, Bitmap.Config.Argb8888);
            Canvas canvas = new global::Android.Graphics.Canvas(combined);
            // Fills fully opaque; each channel is expected in the 0-255 range.
            canvas.DrawARGB(255, red, green, blue);

            using (MemoryStream stream = new MemoryStream())
            {
                combined.Compress(Bitmap.CompressFormat.Jpeg, 100, stream);
                result_data = stream.ToArray();
            }

            return result_data;
        }

        public ImageDimensions GetImageDimensions(byte[] image_data)
        {
            return image_data.GetImageDimensions();
        }
    }
}
