/*
 * Implements the shared image-editing interface on Android as a Xamarin.Forms dependency. Shared
 * code passes encoded image bytes in and gets newly encoded bytes back. Most operations hand the
 * bytes straight to ImageUtils. ApplyAdjustments decodes once with SkiaSharp, replays a history of
 * geometric edits in order, then applies only the last colour-enhancement set and re-encodes. The
 * compositing, text and blank-canvas methods instead draw on an Android Bitmap through a Canvas
 * and encode the result as JPEG at quality 100. The class has no fields, so no state is kept
 * between calls.
 */
using System;
using System.Globalization;
using System.IO;
using MineVik.MobileShared.Android.Utils;
using MineVik.MobileShared.Interfaces;
using MineVik.Utilitys;
using SkiaSharp;


[assembly: Xamarin.Forms.Dependency(typeof(MineVik.MobileShared.Android.ImageEditing))]
namespace MineVik.MobileShared.Android
{
    public class ImageEditing : IImageEditing
    {
        public byte[] Flip(byte[] image_data)
        {
            return ImageUtils.Flip(image_data);
        }

        public byte[] Mirror(byte[] image_data)
        {
            return ImageUtils.Mirror(image_data);
        }

        /// <summary>
        /// Only quarter turns are mapped here: 90 or -270 gives a clockwise quarter turn, and -90
        /// or 270 gives a counter-clockwise one, done as 270 clockwise. Any other value, including
        /// 0 and 180, returns null rather than the input bytes.
        /// </summary>
        public byte[] RotateBy90s(byte[] image_data, int degree)
        {
            if (degree == 90 || degree == -270)
            {
                return ImageUtils.Rotate90CW(image_data);
            }
            else if (degree == -90 || degree == 270)
            {
                return ImageUtils.Rotate270CW(image_data);
            }
            return null;
        }

        public byte[] Rotate90CW(byte[] image_data)
        {
            return ImageUtils.Rotate90CW(image_data);
        }

        public byte[] Rotate180CW(byte[] image_data)
        {
            return ImageUtils.Rotate180CW(image_data);
        }

        public byte[] Rotate90CCW(byte[] image_data)
        {
            // A counter-clockwise quarter turn equals three clockwise quarter turns, so the
            // 270-degree clockwise helper is reused.
            return ImageUtils.Rotate270CW(image_data);
        }

        public byte[] Rotate(byte[] image_data, double degree, FillBGColor bg_color = FillBGColor.White)
        {
            return ImageUtils.Rotate(image_data, degree, bg_color);
        }

        public byte[] Brightness(byte[] image_data, float value)
        {
            return ImageUtils.Brightness(image_data, value);
        }

        public byte[] Contrast(byte[] image_data, float value)
        {
            return ImageUtils.Contrast(image_data, value);
        }

        public byte[] Hue(byte[] image_data, float value)
        {
            return ImageUtils.Hue(image_data, value);
        }

        public byte[] Saturation(byte[] image_data, float value)
        {
            return ImageUtils.Saturation(image_data, value);
        }

        public byte[] Gamma(byte[] image_data, float value)
        {
            return image_data;
        }

        public byte[] Blur(byte[] image_data, float value)
        {
            return ImageUtils.Blur(image_data, value);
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
            return ImageUtils.GrayScale(image_data);
        }

        public byte[] GrayScale(byte[] image_data, float quality)
        {
            // The 0–1 quality becomes ImageUtils' integer scale by multiplying by 100 and
            // truncating, so 0.5 gives 50.
            return ImageUtils.GrayScale(image_data, (int)(quality * 100));
        }

        public byte[] Crop(byte[] image_data, float x, float y, float width, float height)
        {
            return ImageUtils.Crop(image_data, x, y, width, height);
        }

        public byte[] NormalizedCrop(byte[] image_data, float x, float y, float width, float height)
        {
            return ImageUtils.NormalizedCrop(image_data, x, y, width, height);
        }

        /// <summary>
        /// Replays an edit history onto one decoded bitmap and re-encodes it once, so a long
        /// history costs a single decode and a single encode.
        /// </summary>
        public byte[] ApplyAdjustments(byte[] image_data, IndexedDictionary<HistoryType, IndexedDictionary<ImageFilter, string>> adjustments)
        {
			// Null image bytes, a null history or an empty history return the original bytes
			// untouched, without any re-encoding.
			if (image_data == null || adjustments == null || adjustments.Count == 0)
			{
				return image_data;
			}

            using (var memory = new MemoryStream(image_data))
            {
                memory.Seek(0, SeekOrigin.Begin);

                // Each step below replaces this bitmap with the helper's result, so the edits
                // compound in history order.
                var bitmap = SKBitmap.Decode(memory);

                // Entries are visited in their stored order, so a Flip followed by a CropRotate
                // crops the flipped image. Enhance entries are skipped here because they are
                // applied once after the loop. Effects entries are skipped because they only
                // supply the straightening background colour.
                foreach (KeyValue<HistoryType, IndexedDictionary<ImageFilter, string>> adjustment in adjustments)
                {
                    if (adjustment.Key.Equals(HistoryType.Enhance))
                    {
                        continue;
                    }
                    if (adjustment.Key.Equals(HistoryType.Effects))
                    {
                        continue;
                    }
                    else if (adjustment.Key.Equals(HistoryType.Flip))
                    {
                        bitmap = ImageUtils.Flip(bitmap);
                        continue;
                    }
                    else if (adjustment.Key.Equals(HistoryType.Mirror))
                    {
                        bitmap = ImageUtils.Mirror(bitmap);
                        continue;
                    }
                    else if (adjustment.Key.Equals(HistoryType.CropRotate))
                    {
                        // The angle value is stored as "toggle:straight": toggle picks the quarter
                        // turn and straight is the fine straightening angle. Both parts must parse
                        // as invariant-culture floats, and a string without a colon makes ss[1]
                        // throw.
                        var angle = adjustment.Value[ImageFilter.RotateAngle]?.Value;
                        var rect = adjustment.Value[ImageFilter.RotateRect]?.Value;

                        if (!string.IsNullOrEmpty(angle))
                        {
                            var ss = angle.Split(':');
                            var toggle = float.Parse(ss[0], CultureInfo.InvariantCulture);
                            var straight = float.Parse(ss[1], CultureInfo.InvariantCulture);

                            // C# % keeps the sign of the dividend, so adding 360 to a negative
                            // remainder folds any angle into [0, 360). For example, -90 stays -90
                            // and then becomes 270, while 450 becomes 90. A result that is not
                            // exactly 90, 180 or 270, such as 0 or 45, applies no quarter turn.
                            float am = toggle % 360f;
                            toggle = am;
                            toggle = (am >= 0f) ? toggle : (toggle + 360f);

                            if (toggle.Equals(90f))
                            {
                                bitmap = ImageUtils.Rotate90CW(bitmap);
                            }
                            else if (toggle.Equals(180f))
                            {
                                bitmap = ImageUtils.Rotate180CW(bitmap);
                            }
                            else if (toggle.Equals(270f))
                            {
                                bitmap = ImageUtils.Rotate270CW(bitmap);
                            }

                            // A non-zero straightening angle adds a free rotation after the
                            // quarter turn. The exposed corners are transparent unless the Effects
                            // entry returned by FindLast holds exactly "#000000" as RotateBGColor,
                            // which selects black. Any other colour string keeps them transparent.
                            if (!straight.Equals(0f))
                            {
                                var bg = FillBGColor.Transparent;
                                if (adjustments.Contains(HistoryType.Effects))
                                {
                                    var bgcolor = adjustments.FindLast(HistoryType.Effects)[ImageFilter.RotateBGColor]?.Value;
                                    if (!string.IsNullOrEmpty(bgcolor))
                                    {
                                        if (bgcolor.Equals("#000000"))
                                        {
                                            bg = FillBGColor.Black;
                                        }
                                    }
                                }
                                bitmap = ImageUtils.Rotate(bitmap, straight, bg);
                            }
                        }

                        // The crop rectangle is "x,y,width,height" given as fractions of the
                        // already rotated bitmap, then scaled and truncated to pixels. For
                        // example, 0.1,0.2,0.5,0.5 on a 1000×800 bitmap crops a 500×400 region
                        // starting at (100,160). A string that does not split into exactly four
                        // parts is ignored.
                        if (!string.IsNullOrEmpty(rect))
                        {
                            var crect = rect.Split(',');

                            if (crect.Length.Equals(4))
                            {
                                var x = float.Parse(crect[0].Trim(), CultureInfo.InvariantCulture);
                                var y = float.Parse(crect[1].Trim(), CultureInfo.InvariantCulture);
                                var width = float.Parse(crect[2].Trim(), CultureInfo.InvariantCulture);
                                var height = float.Parse(crect[3].Trim(), CultureInfo.InvariantCulture);

                                bitmap = ImageUtils.Crop(bitmap, (int)(x * bitmap.Width), (int)(y * bitmap.Height), (int)(width * bitmap.Width), (int)(height * bitmap.Height));
                            }
                        }
                    }
                }

                // Only the entry FindLast returns for Enhance is used, and it runs after every
                // geometric step, so earlier Enhance entries have no effect. Each value is parsed
                // before its key is checked, so a non-numeric value throws even for a filter that
                // no branch handles.
                var enhances = adjustments.FindLast(HistoryType.Enhance);
                if (enhances != null && enhances.Count > 0)
                {
                    foreach (KeyValue<ImageFilter, string> enhance in enhances)
                    {
                        float val = float.Parse(enhance.Value, CultureInfo.InvariantCulture);
                        if (enhance.Key == ImageFilter.Brightness)
                        {
                            bitmap = ImageUtils.Brightness(bitmap, val);
                        }
                        else if (enhance.Key == ImageFilter.Contrast)
                        {
                            bitmap = ImageUtils.Contrast(bitmap, val);
                        }
                        else if (enhance.Key == ImageFilter.Saturation)
                        {
                            bitmap = ImageUtils.Saturation(bitmap, val);
                        }
                        else if (enhance.Key == ImageFilter.Hue)
                        {
                            bitmap = ImageUtils.Hue(bitmap, val);
                        }
                    }
                }

                // Encoding happens once here at quality 100 even when the loop applied nothing, so
                // the output bytes can differ from the input bytes.
                image_data = ImageUtils.BitmapToBytes(bitmap, 100);
            }


            return image_data;
        }

        public byte[] SetOrientation(byte[] image_data, ImageOrientation orientation)
        {
            return image_data;
        }

        public byte[] DownSample(byte[] image_data, int max_width, int max_height)
        {
            return ImageUtils.DownSample(image_data, max_width, max_height);
        }

        public byte[] DownSample(byte[] image_data, int max_width, int max_height, float quality)
        {
            // Uses the same quality conversion as GrayScale, multiplying by 100 and truncating to
            // an int.
            return ImageUtils.DownSample(image_data, max_width, max_height, (int)(quality * 100));
        }

        public byte[] DownSample(byte[] image_data, float per_width, float per_height, float quality = 1f)
        {
            return ImageUtils.DownSample(image_data, per_width, per_height, (int)(quality * 100));
        }

        /// <summary>
        /// The interface's form: the foreground's own size is the box, so it lands at (fore_x, fore_y).
        /// </summary>
        public byte[] Composite(byte[] background, byte[] foreground, int fore_x, int fore_y)
        {
            // Measuring the foreground first passes its own size as the box, which makes the
            // centring offset computed in the full overload (size - size) / 2 = 0.
            var size = ImageUtils.GetImageDimensions(foreground);
            return Composite(background, foreground, fore_x, fore_y, (int)size.Width, (int)size.Height);
        }

        public byte[] Composite(byte[] background, byte[] foreground, int fore_x, int fore_y, int fore_width, int fore_height)
        {
            byte[] result = null;

            // Both inputs are decoded into Android bitmaps, and their pixel sizes drive the
            // placement maths below.
            var bg = ImageUtils.BytesToBitmap(background);
            var fg = ImageUtils.BytesToBitmap(foreground);

            var w_f = (float)fg.Width;
            var h_f = (float)fg.Height;

            // The foreground is centred inside the given box: a 200×100 box holding a 100×60 image
            // shifts it by (50, 20). A box smaller than the image gives a negative shift, moving
            // the image up or left. The int cast truncates half pixels toward zero.
            fore_x += (int)((fore_width - w_f) / 2);
            fore_y += (int)((fore_height - h_f) / 2);

            // The output takes the background's size, so any part of the foreground outside it is
            // clipped. ARGB8888 keeps alpha while drawing, but the JPEG encoding below drops the
            // alpha channel.
            var bitmap = global::Android.Graphics.Bitmap.CreateBitmap(bg.Width, bg.Height, global::Android.Graphics.Bitmap.Config.Argb8888);
            {
                var canvas = new global::Android.Graphics.Canvas(bitmap);

                canvas.DrawBitmap(bg, 0, 0, null);
                canvas.DrawBitmap(fg, (float)fore_x, (float)fore_y, null);

                using (MemoryStream memory = new MemoryStream())
                {
                    bitmap.Compress(global::Android.Graphics.Bitmap.CompressFormat.Jpeg, 100, memory);
                    result = memory.ToArray();
                }
            }

            return result;
        }

        public byte[] CompositeToFill(byte[] background, byte[] foreground)
        {
            byte[] result = null;

            var bg = ImageUtils.BytesToBitmap(background);
            var origin_fg = ImageUtils.BytesToBitmap(foreground);

            // The foreground keeps its aspect ratio and is only ever shrunk, never enlarged. When
            // its width is too large it is scaled to the background width, falling back to the
            // height if that still overflows. When only its height is too large it is scaled to
            // the height.
            var scale_w = origin_fg.Width > bg.Width;
            var scale_h = origin_fg.Height > bg.Height;

            float scale = 1f;

            if (scale_w)
            {
                // Example with an 800×600 background: a 1600×900 foreground gets 0.5, since its
                // 450 height fits. A 1000×1200 foreground first gets 0.8, but its 960 height
                // overflows, so the scale becomes 0.5 and the result is 500×600.
                scale = bg.Width / (float)origin_fg.Width;

                if ((origin_fg.Height * scale) > bg.Height)
                {
                    // We need to scale image after scaling because we need match the height
                    scale = bg.Height / (float)origin_fg.Height;
                }
            }
            else if (scale_h)
            {
                scale = bg.Height / (float)origin_fg.Height;
            }

            global::Android.Graphics.Bitmap fgResized = origin_fg;

			if (scale != 1)
			{
                var matrix = new global::Android.Graphics.Matrix();
                matrix.PostScale(scale, scale);
                // The matrix overload with filtering on returns a new, smoothly resampled copy.
                // The matrix is disposed right away because only the copy is used afterwards.
                fgResized = global::Android.Graphics.Bitmap.CreateBitmap(origin_fg, 0, 0, origin_fg.Width, origin_fg.Height, matrix, true);
                matrix.Dispose();
                matrix = null;
			}

			var bitmap = global::Android.Graphics.Bitmap.CreateBitmap(bg.Width, bg.Height, global::Android.Graphics.Bitmap.Config.Argb8888);
			var canvas = new global::Android.Graphics.Canvas(bitmap);

			canvas.DrawBitmap(bg, 0, 0, null);
			// The scaled foreground is drawn at the top-left corner, not centred, over the
			// full-size background.
			canvas.DrawBitmap(fgResized, 0, 0, null);

			using (MemoryStream memory = new MemoryStream())
			{
				bitmap.Compress(global::Android.Graphics.Bitmap.CompressFormat.Jpeg, 100, memory);
				result = memory.ToArray();
			}

            return result;
        }

        public byte[] CompositeText(byte[] background, TextOptions text)
        {
            byte[] result = null;

            var bg = ImageUtils.BytesToBitmap(background);

            var w = (float)bg.Width;
            var h = (float)bg.Height;

            // The face is first looked up by text.Font, and the empty family name is used when
            // that yields null. The style branches below rebuild the face from text.Font again, so
            // this fallback only lasts when neither Bold nor Italic is set.
            var typeface = global::Android.Graphics.Typeface.Create(text.Font, global::Android.Graphics.TypefaceStyle.Normal);

            if (typeface == null)
            {
                typeface = global::Android.Graphics.Typeface.Create("", global::Android.Graphics.TypefaceStyle.Normal);
            }

            // The combined Bold and Italic case must be tested first; otherwise a single-flag
            // branch would match and drop one of the two styles.
            if (((text.Style & TextStyle.Bold) == TextStyle.Bold) && ((text.Style & TextStyle.Italic) == TextStyle.Italic))
            {
                typeface = global::Android.Graphics.Typeface.Create(text.Font, global::Android.Graphics.TypefaceStyle.BoldItalic);
            }
            else if ((text.Style & TextStyle.Bold) == TextStyle.Bold)
            {
                typeface = global::Android.Graphics.Typeface.Create(text.Font, global::Android.Graphics.TypefaceStyle.Bold);
            }
            else if ((text.Style & TextStyle.Italic) == TextStyle.Italic)
            {
                typeface = global::Android.Graphics.Typeface.Create(text.Font, global::Android.Graphics.TypefaceStyle.Italic);
            }

            var brush = new global::Android.Graphics.Paint();
            brush.SetTypeface(typeface);

            // TextColor components are fractions from 0 to 1, scaled to 0–255 and truncated, so
            // 0.5 becomes 127.
            brush.SetARGB((int)(text.TextColor.A * 255), (int)(text.TextColor.R * 255), (int)(text.TextColor.G * 255), (int)(text.TextColor.B * 255));
            brush.TextSize = (float)text.FontSize;

            if ((text.Style & TextStyle.Strikeout) == TextStyle.Strikeout)
            {
                brush.StrikeThruText = true;
            }

            if ((text.Style & TextStyle.Underline) == TextStyle.Underline)
            {
                brush.UnderlineText = true;
            }

            var bitmap = global::Android.Graphics.Bitmap.CreateBitmap(bg.Width, bg.Height, global::Android.Graphics.Bitmap.Config.Argb8888);
            {
                var canvas = new global::Android.Graphics.Canvas(bitmap);

                canvas.DrawBitmap(bg, 0, 0, null);
                // Android treats the Y coordinate of DrawText as the text baseline, so text.Y
                // marks the bottom of most letters rather than their top.
                canvas.DrawText(text.Text, (float)text.X, (float)text.Y, brush);

                using (MemoryStream memory = new MemoryStream())
                {
                    bitmap.Compress(global::Android.Graphics.Bitmap.CompressFormat.Jpeg, 100, memory);
                    result = memory.ToArray();
                }
            }

            return result;
        }

        public byte[] CreateCanvas(int width, int height, int red, int green, int blue)
        {
            byte[] result = null;

            var bitmap = global::Android.Graphics.Bitmap.CreateBitmap(width, height, global::Android.Graphics.Bitmap.Config.Argb8888);
            {
                var canvas = new global::Android.Graphics.Canvas(bitmap);

                // The whole canvas is filled fully opaque with the given red, green and blue
                // values, each in 0–255, before JPEG encoding at quality 100.
                canvas.DrawARGB(255, red, green, blue);

                using (MemoryStream memory = new MemoryStream())
                {
                    bitmap.Compress(global::Android.Graphics.Bitmap.CompressFormat.Jpeg, 100, memory);
                    result = memory.ToArray();
                }
            }

            return result;
        }

        public ImageDimensions GetImageDimensions(byte[] image_data)
        {
            return ImageUtils.GetImageDimensions(image_data);
        }
    }
}
