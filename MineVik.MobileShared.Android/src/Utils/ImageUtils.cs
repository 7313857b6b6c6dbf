/*
 * Turns encoded image bytes into transformed images with two toolkits: SkiaSharp for flips,
 * rotations, colour-matrix adjustments, blur, grayscale and crops, and Android's BitmapFactory and
 * Bitmap for EXIF-aware scaling, power-of-two downsampling, size queries and format conversion.
 * Most SkiaSharp operations come in pairs: an SKBitmap method draws the source onto a new bitmap
 * through a canvas, and a byte[] method decodes the bytes, calls it, and re-encodes the result as
 * JPEG through BitmapToBytes. Those byte[] wrappers swallow any exception and return null. The
 * Android downsampling methods decode twice: first bounds only to read OutWidth and OutHeight,
 * then CalculateInSampleSize, then a real decode with those options. Every member is static and
 * keeps no state between calls.
 */
using System;
using System.IO;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Media;
using Android.OS;
using MineVik.MobileShared.Interfaces;
using SkiaSharp;
using Xamarin.Forms;
using static Android.Provider.MediaStore;
using Bitmap = Android.Graphics.Bitmap;
using Rectangle = Android.Graphics.Rect;

namespace MineVik.MobileShared.Android.Utils
{
    /// <summary>
    /// Stateless helper set. Every SKBitmap overload returns a newly allocated bitmap and leaves
    /// its input untouched, and returns null when given null.
    /// </summary>
    public static class ImageUtils
    {
        #region 이미지 뒤집기, 반전
        /// <summary>
        /// Mirrors the image top to bottom by drawing it through a vertical scale of -1 onto a
        /// blank bitmap of the same size.
        /// </summary>
        public static SKBitmap Flip(SKBitmap bmp)
        {
            if (bmp != null)
            {
                SKBitmap output = new SKBitmap(bmp.Width, bmp.Height);

                using (SKCanvas cv = new SKCanvas(output))
                {
                    cv.Clear();
                    // The pivot y is bmp.Height / 2 in integer division, so a row at y maps to
                    // Height/2*2 - y. For Height 6 the pivot is 3, and row 0 lands at row 6, the
                    // bottom edge.
                    cv.Scale(1, -1, 0, bmp.Height / 2);
                    cv.DrawBitmap(bmp, 0, 0);
                }

                return output;
            }

            return null;
        }

        /// <summary>
        /// Decode, flip, and re-encode as JPEG at quality 100. An undecodable input makes
        /// SKBitmap.Decode yield null, which passes through Flip and BitmapToBytes as null. A
        /// thrown exception, such as one for null image_data, is caught and also gives null.
        /// </summary>
        public static byte[] Flip(byte[] image_data)
        {
            byte[] res = null;

            try
            {
                using (MemoryStream ms = new MemoryStream(image_data))
                {
                    res = BitmapToBytes(Flip(SKBitmap.Decode(ms)), 100);
                }
            }
            catch (Exception) { }

            return res;
        }

        /// <summary>
        /// Mirrors left to right. The horizontal scale of -1 pivots on bmp.Width / 2 in integer
        /// division, so for Width 6 column x maps to 6 - x.
        /// </summary>
        public static SKBitmap Mirror(SKBitmap bmp)
        {
            if (bmp != null)
            {
                SKBitmap output = new SKBitmap(bmp.Width, bmp.Height);

                using (SKCanvas cv = new SKCanvas(output))
                {
                    cv.Clear();
                    cv.Scale(-1, 1, bmp.Width / 2, 0);
                    cv.DrawBitmap(bmp, 0, 0);
                }

                return output;
            }

            return null;
        }

        /// <summary>
        /// Byte wrapper for Mirror, with the same decode, transform and JPEG-encode path and the
        /// same null-on-failure rule as Flip.
        /// </summary>
        public static byte[] Mirror(byte[] image_data)
        {
            byte[] res = null;

            try
            {
                using (MemoryStream ms = new MemoryStream(image_data))
                {
                    res = BitmapToBytes(Mirror(SKBitmap.Decode(ms)), 100);
                }
            }
            catch (Exception) { }

            return res;
        }
        #endregion

        #region 이미지 회전
        /// <summary>
        /// Rotates a quarter turn clockwise, so the output swaps dimensions, for example 400x300 in
        /// gives 300x400 out.
        /// </summary>
        public static SKBitmap Rotate90CW(SKBitmap bmp)
        {
            if (bmp != null)
            {
                SKBitmap output = new SKBitmap(bmp.Height, bmp.Width);

                using (SKCanvas cv = new SKCanvas(output))
                {
                    cv.Clear();
                    // The translate is applied after the rotation in point space. The rotation
                    // sends (x, y) to (-y, x), and the shift by Height gives (Height - y, x).
                    // Source corner (0, 0) lands at (Height, 0) and (Width, Height) lands at (0,
                    // Width), which fills the swapped canvas exactly. Swapping the two calls would
                    // push the image off the canvas.
                    cv.Translate(bmp.Height, 0);
                    cv.RotateDegrees(90);
                    cv.DrawBitmap(bmp, 0, 0);
                }

                return output;
            }

            return null;
        }

        /// <summary>
        /// Byte wrapper for Rotate90CW. The output JPEG has width and height swapped relative to
        /// the input.
        /// </summary>
        public static byte[] Rotate90CW(byte[] image_data)
        {
            byte[] res = null;

            try
            {
                using (MemoryStream ms = new MemoryStream(image_data))
                {
                    res = BitmapToBytes(Rotate90CW(SKBitmap.Decode(ms)), 100);
                }
            }
            catch (Exception) { }

            return res;
        }

        /// <summary>
        /// Half turn about the centre. The size is unchanged, and the centre is computed with
        /// integer division.
        /// </summary>
        public static SKBitmap Rotate180CW(SKBitmap bmp)
        {
            if (bmp != null)
            {
                SKBitmap output = new SKBitmap(bmp.Width, bmp.Height);

                using (SKCanvas cv = new SKCanvas(output))
                {
                    cv.Clear();
                    // With the pivot at (Width/2, Height/2), point (x, y) maps to (Width - x,
                    // Height - y) for even sizes. For 400x300, (0, 0) goes to (400, 300).
                    cv.RotateDegrees(180, bmp.Width / 2, bmp.Height / 2);
                    cv.DrawBitmap(bmp, 0, 0);
                }

                return output;
            }

            return null;
        }

        /// <summary>
        /// Byte wrapper for Rotate180CW, with null on any failure.
        /// </summary>
        public static byte[] Rotate180CW(byte[] image_data)
        {
            byte[] res = null;

            try
            {
                using (MemoryStream ms = new MemoryStream(image_data))
                {
                    res = BitmapToBytes(Rotate180CW(SKBitmap.Decode(ms)), 100);
                }
            }
            catch (Exception) { }

            return res;
        }

        /// <summary>
        /// Quarter turn counter-clockwise, which equals 270 degrees clockwise. The output also
        /// swaps dimensions.
        /// </summary>
        public static SKBitmap Rotate270CW(SKBitmap bmp)
        {
            if (bmp != null)
            {
                SKBitmap output = new SKBitmap(bmp.Height, bmp.Width);

                using (SKCanvas cv = new SKCanvas(output))
                {
                    cv.Clear();
                    // Rotating by -90 sends (x, y) to (y, -x), and the shift by Width gives (y,
                    // Width - x). Source (0, 0) lands at (0, Width), the bottom-left of the
                    // swapped canvas.
                    cv.Translate(0, bmp.Width);
                    cv.RotateDegrees(-90);
                    cv.DrawBitmap(bmp, 0, 0);
                }

                return output;
            }

            return null;
        }

        /// <summary>
        /// Byte wrapper for Rotate270CW, with null on any failure.
        /// </summary>
        public static byte[] Rotate270CW(byte[] image_data)
        {
            byte[] res = null;

            try
            {
                using (MemoryStream ms = new MemoryStream(image_data))
                {
                    res = BitmapToBytes(Rotate270CW(SKBitmap.Decode(ms)), 100);
                }
            }
            catch (Exception) { }

            return res;
        }

        /// <summary>
        /// Rotates by any angle about the centre but keeps the original canvas size. Corners that
        /// rotate out are cut off, and areas the image no longer covers show the fill colour.
        /// </summary>
        public static SKBitmap Rotate(SKBitmap bmp, float angle, FillBGColor bg_color)
        {
            if (bmp != null)
            {
                SKBitmap output = new SKBitmap(bmp.Width, bmp.Height);

                using (SKCanvas cv = new SKCanvas(output))
                {
                    // Any FillBGColor value other than White fills black. The fill must come
                    // before drawing, or it would paint over the rotated image.
                    if (bg_color == FillBGColor.White)
                        cv.Clear(SKColors.White);
                    else
                        cv.Clear(SKColors.Black);

                    // Skia's y axis points down, so a positive angle turns the image clockwise on
                    // screen.
                    cv.RotateDegrees(angle, bmp.Width / 2, bmp.Height / 2);
                    cv.DrawBitmap(bmp, 0, 0);
                }

                return output;
            }

            return null;
        }

        /// <summary>
        /// The double degree value is narrowed to float. Unlike the fixed-angle wrappers, this one
        /// uses BitmapToBytes' default quality, which is also 100.
        /// </summary>
        public static byte[] Rotate(byte[] image_data, double degree, FillBGColor bg_color = FillBGColor.White)
        {
            byte[] res = null;

            try
            {
                using (MemoryStream ms = new MemoryStream(image_data))
                {
                    res = BitmapToBytes(Rotate(SKBitmap.Decode(ms), (float)degree, bg_color));
                }
            }
            catch (Exception) { }

            return res;
        }
        #endregion

        #region 이미지 밝기, 명도, 대비, 채도, 블러, 그레이스케일
        /// <summary>
        /// Shifts the colour channels with a 4x5 colour matrix applied through the paint while
        /// drawing onto a blank bitmap of the same size.
        /// </summary>
        public static SKBitmap Brightness(SKBitmap bmp, float value)
        {
            if (bmp != null)
            {
                SKBitmap output = new SKBitmap(bmp.Width, bmp.Height);

                using (SKCanvas cv = new SKCanvas(output))
                {
                    cv.Clear();

                    using (SKPaint paint = new SKPaint())
                    {
                        // value sits in the fourth column, which multiplies the source alpha. Each
                        // of R, G and B therefore becomes channel + value × alpha, and on an
                        // opaque pixel every channel moves by value. Positive values brighten, and
                        // negative values darken.
                        paint.ColorFilter = SKColorFilter.CreateColorMatrix(new float[]
                        {
                            1f, 0f, 0f, value, 0f,
                            0f, 1f, 0f, value, 0f,
                            0f, 0f, 1f, value, 0f,
                            1f, 1f, 1f, 1f, 0f
                        });

                        // The destination is the source's own bounds rectangle, which matches the
                        // output size.
                        cv.DrawBitmap(bmp, bmp.Info.Rect, BitmapStretch.Uniform, BitmapAlignment.Center, BitmapAlignment.Center, paint);
                    }
                }

                return output;
            }

            return null;
        }

        /// <summary>
        /// Byte wrapper for Brightness. Exceptions and undecodable data both give null.
        /// </summary>
        public static byte[] Brightness(byte[] image_data, float value)
        {
            byte[] res = null;

            try
            {
                using (MemoryStream ms = new MemoryStream(image_data))
                {
                    res = BitmapToBytes(Brightness(SKBitmap.Decode(ms), value));
                }
            }
            catch (Exception) { }

            return res;
        }

        /// <summary>
        /// Scales each colour channel by value around a fixed midpoint. Values above 1 raise
        /// contrast, and values from 0 to 1 lower it.
        /// </summary>
        public static SKBitmap Contrast(SKBitmap bmp, float value)
        {
            if (bmp != null)
            {
                SKBitmap output = new SKBitmap(bmp.Width, bmp.Height);
                SKRect rect = new SKRect(0, 0, bmp.Width, bmp.Height);

                // With channel' = value × channel + offset × alpha and alpha 1, the point 0.5
                // stays fixed. For example, value 2 gives offset -0.5, so 0.5 maps to 2 × 0.5 -
                // 0.5 = 0.5, while 0.75 maps to 1.0.
                float offset = (1f - value) / 2f;

                using (SKCanvas cv = new SKCanvas(output))
                {
                    cv.Clear();

                    using (SKPaint paint = new SKPaint())
                    {
                        paint.ColorFilter = SKColorFilter.CreateColorMatrix(new float[]
                        {
                            value, 0f, 0f, offset, 0f,
                            0f, value, 0f, offset, 0f,
                            0f, 0f, value, offset, 0f,
                            1f, 1f, 1f, 1f, 0f
                        });

                        cv.DrawBitmap(bmp, rect, BitmapStretch.Uniform, BitmapAlignment.Center, BitmapAlignment.Center, paint);
                    }
                }

                return output;
            }

            return null;
        }

        /// <summary>
        /// Byte wrapper for Contrast, with null on failure.
        /// </summary>
        public static byte[] Contrast(byte[] image_data, float value)
        {
            byte[] res = null;

            try
            {
                using (MemoryStream ms = new MemoryStream(image_data))
                {
                    res = BitmapToBytes(Contrast(SKBitmap.Decode(ms), value));
                }
            }
            catch (Exception) { }

            return res;
        }

        /// <summary>
        /// Rotates hue with a colour matrix built from the cosine and sine of the angle. Alpha
        /// passes through unchanged via the 1 in the last row.
        /// </summary>
        public static SKBitmap Hue(SKBitmap bmp, float value)
        {
            if (bmp != null)
            {
                SKBitmap output = new SKBitmap(bmp.Width, bmp.Height);

                SKRect rect = new SKRect(0, 0, bmp.Width, bmp.Height);

                using (SKCanvas cv = new SKCanvas(output))
                {
                    cv.Clear();

                    using (SKPaint paint = new SKPaint())
                    {
                        // value is negated and passed to Math.Cos and Math.Sin, so it is read in
                        // radians. Degrees must be converted by the caller.
                        float cos = (float)Math.Cos((double)(-value));
                        float sin = (float)Math.Sin((double)(-value));

                        // The 0.299, 0.587 and 0.114 terms are luma weights. At value 0, cos is 1
                        // and sin is 0, so the first two rows reduce to identity rows, and the
                        // third comes within 0.001 of one.
                        paint.ColorFilter = SKColorFilter.CreateColorMatrix(new float[]
                        {
                            (float)(0.299f + 0.701 * (double)cos + 0.168 * (double)sin),
                            (float)(0.587f - 0.587 * (double)cos + 0.33 * (double)sin),
                            (float)(0.114f - 0.114 * (double)cos - 0.497 * (double)sin),
                            0f,
                            0f,
                            (float)(0.299f - 0.299 * (double)cos - 0.328 * (double)sin),
                            (float)(0.587f + 0.413 * (double)cos + 0.035 * (double)sin),
                            (float)(0.114f - 0.114 * (double)cos + 0.292 * (double)sin),
                            0f,
                            0f,
                            (float)(0.299f - 0.3 * (double)cos + 1.25 * (double)sin),
                            (float)(0.587f - 0.588 * (double)cos - 1.05 * (double)sin),
                            (float)(0.114f + 0.886 * (double)cos - 0.203 * (double)sin),
                            0f,
                            0f,
                            0f,
                            0f,
                            0f,
                            1f,
                            0f
                        });

                        cv.DrawBitmap(bmp, rect, BitmapStretch.Uniform, BitmapAlignment.Center, BitmapAlignment.Center, paint);
                    }
                }

                return output;
            }

            return null;
        }

        /// <summary>
        /// Byte wrapper for Hue. value is in radians, and the result is null on failure.
        /// </summary>
        public static byte[] Hue(byte[] image_data, float value)
        {
            byte[] res = null;

            try
            {
                using (MemoryStream ms = new MemoryStream(image_data))
                {
                    res = BitmapToBytes(Hue(SKBitmap.Decode(ms), value));
                }
            }
            catch (Exception) { }

            return res;
        }

        /// <summary>
        /// Blends each pixel between its weighted grey and its original colour. value 1 keeps the
        /// image, value 0 gives grey, and values above 1 push colours further from grey.
        /// </summary>
        public static SKBitmap Saturation(SKBitmap bmp, float value)
        {
            if (bmp != null)
            {
                SKBitmap output = new SKBitmap(bmp.Width, bmp.Height);
                SKRect rect = new SKRect(0, 0, bmp.Width, bmp.Height);

                float saturation = value;
                // Each weight is (1 - saturation) times a luminance coefficient. The three
                // coefficients sum to about 1, so a grey pixel stays grey for any value. At value
                // 0, every row equals (0.3086, 0.6094, 0.082), and all three channels receive the
                // same weighted sum.
                float redWeight = (1f - saturation) * 0.3086f;
                float greenWeight = (1f - saturation) * 0.6094f;
                float blueWeight = (1f - saturation) * 0.082f;

                using (SKCanvas cv = new SKCanvas(output))
                {
                    cv.Clear();

                    using (SKPaint paint = new SKPaint())
                    {
                        // A diagonal entry is weight + saturation. At value 1 the weights are 0,
                        // so the matrix is the identity.
                        paint.ColorFilter = SKColorFilter.CreateColorMatrix(new float[]
                        {
                            redWeight + saturation,
                            greenWeight,
                            blueWeight,
                            0f,
                            0f,
                            redWeight,
                            greenWeight + saturation,
                            blueWeight,
                            0f,
                            0f,
                            redWeight,
                            greenWeight,
                            blueWeight + saturation,
                            0f,
                            0f,
                            0f,
                            0f,
                            0f,
                            1f,
                            0f
                        });

                        cv.DrawBitmap(bmp, rect, BitmapStretch.Uniform, BitmapAlignment.Center, BitmapAlignment.Center, paint);
                    }
                }

                return output;
            }

            return null;
        }

        /// <summary>
        /// Byte wrapper for Saturation, with null on failure.
        /// </summary>
        public static byte[] Saturation(byte[] image_data, float value)
        {
            byte[] res = null;

            try
            {
                using (MemoryStream ms = new MemoryStream(image_data))
                {
                    res = BitmapToBytes(Saturation(SKBitmap.Decode(ms), value));
                }
            }
            catch (Exception) { }

            return res;
        }

        /// <summary>
        /// Blur exists only as a byte[] method. The decode, draw and JPEG encode are inlined rather
        /// than split into an SKBitmap overload.
        /// </summary>
        public static byte[] Blur(byte[] image_data, float value)
        {
            byte[] res = null;

            try
            {
                using (MemoryStream ms2 = new MemoryStream(image_data))
                {
                    SKBitmap bitmap = SKBitmap.Decode(ms2);

                    if (bitmap != null)
                    {
                        SKBitmap output = new SKBitmap(bitmap.Width, bitmap.Height);

                        using (SKCanvas cv = new SKCanvas(output))
                        {
                            cv.Clear();

                            using (SKPaint paint = new SKPaint())
                            {
                                // value is used as the blur sigma on both axes, so the blur is
                                // uniform in both directions. Because this is an image filter
                                // rather than a colour filter, it reads neighbouring pixels.
                                paint.ImageFilter = SKImageFilter.CreateBlur(value, value);
                                cv.DrawBitmap(bitmap, bitmap.Info.Rect, BitmapStretch.Uniform, BitmapAlignment.Center, BitmapAlignment.Center, paint);
                            }
                        }

                        // Only reached when decoding succeeded. Otherwise res stays null.
                        res = BitmapToBytes(output);
                    }
                }
            }
            catch (Exception) { }

            return res;
        }

        /// <summary>
        /// Converts to grey with identical R, G and B rows of luma weights 0.299, 0.587 and 0.114,
        /// which sum to 1. Pure white therefore stays white, and alpha is passed through.
        /// </summary>
        public static SKBitmap GrayScale(SKBitmap bmp)
        {
            if (bmp != null)
            {
                SKBitmap output = new SKBitmap(bmp.Width, bmp.Height);

                using (SKCanvas cv = new SKCanvas(output))
                {
                    cv.Clear();

                    using (SKPaint paint = new SKPaint())
                    {
                        paint.ColorFilter = SKColorFilter.CreateColorMatrix(new float[]
                        {
                            0.299f, 0.587f, 0.114f, 0f, 0f,
                            0.299f, 0.587f, 0.114f, 0f, 0f,
                            0.299f, 0.587f, 0.114f, 0f, 0f,
                            0f, 0f, 0f, 1f, 0f
                        });

                        cv.DrawBitmap(bmp, bmp.Info.Rect, BitmapStretch.Uniform, BitmapAlignment.Center, BitmapAlignment.Center, paint);
                    }
                }

                return output;
            }

            return null;
        }

        /// <summary>
        /// Defaults to JPEG quality 100.
        /// </summary>
        public static byte[] GrayScale(byte[] image_data)
        {
            return GrayScale(image_data, 100);
        }

        /// <summary>
        /// quality goes straight to the JPEG encoder.
        /// </summary>
        public static byte[] GrayScale(byte[] image_data, int quality)
        {
            byte[] res = null;

            try
            {
                using (MemoryStream ms = new MemoryStream(image_data))
                {
                    res = BitmapToBytes(GrayScale(SKBitmap.Decode(ms)), quality);
                }
            }
            catch (Exception) { }

            return res;
        }
        #endregion

        #region 이미지 자르기
        /// <summary>
        /// Copies the width × height region starting at (x, y) into a new bitmap of exactly that
        /// size, pixel for pixel.
        /// </summary>
        public static SKBitmap Crop(SKBitmap bmp, int x, int y, int width, int height)
        {
            if (bmp != null)
            {
                SKBitmap output = new SKBitmap(width, height);
                // An SKRect is built from left, top, right and bottom, so right is x + width. For
                // x 10 and width 50, the source span is 10 to 60.
                SKRect rect = new SKRect(x, y, x + width, y + height);

                using (SKCanvas cv = new SKCanvas(output))
                {
                    cv.Clear();
                    // The source rect maps onto the whole output, so the scale is 1:1. Any part of
                    // the rect outside the source stays as the cleared background.
                    cv.DrawBitmap(bmp, rect, output.Info.Rect);
                }

                return output;
            }

            return null;
        }

        /// <summary>
        /// The float coordinates are truncated toward zero by the int casts, so 10.9 becomes 10.
        /// </summary>
        public static byte[] Crop(byte[] image_data, float x, float y, float width, float height)
        {
            byte[] res = null;

            try
            {
                using (MemoryStream ms = new MemoryStream(image_data))
                {
                    res = BitmapToBytes(Crop(SKBitmap.Decode(ms), (int)x, (int)y, (int)width, (int)height));
                }
            }
            catch (Exception) { }

            return res;
        }

        /// <summary>
        /// Takes the crop rectangle as fractions of the image size, where 0 to 1 spans the full
        /// side. Empty or null input returns null without decoding.
        /// </summary>
        public static byte[] NormalizedCrop(byte[] image_data, float x, float y, float width, float height)
        {
            byte[] res = null;

            if (image_data != null && image_data.Length > 0)
            {
                var options = new BitmapFactory.Options
                {
                    InJustDecodeBounds = true
                };

                // With InJustDecodeBounds set, the decode fills only OutWidth and OutHeight and
                // returns no bitmap. The using block accepts that null result.
                using (BitmapFactory.DecodeByteArray(image_data, 0, image_data.Length, options))
                {
                    int imageWidth = options.OutWidth;
                    int imageHeight = options.OutHeight;

                    // Fractions become pixels. For a 4000x3000 image, x 0.25 gives 1000 and height
                    // 0.5 gives 1500.
                    x = x * imageWidth;
                    y = y * imageHeight;
                    width = width * imageWidth;
                    height = height * imageHeight;

                    // The float-to-int casts truncate. Failures inside Crop are swallowed there
                    // and come back as null.
                    res = Crop(image_data, (int)x, (int)y, (int)width, (int)height);
                }
            }

            return res;
        }
        #endregion

        #region 이미지 비율 유지

        /// <summary>
        /// Decodes a file, undoes its EXIF rotation, and scales it by a uniform factor in one
        /// CreateBitmap pass.
        /// </summary>
        public static Bitmap ScaleAndRotateImage(string fileName, float scale)
        {
            Bitmap bmpScaled;
            Matrix matrix = new Matrix();

            ExifInterface exif = new ExifInterface(fileName);
            // If the orientation tag is missing, the default 0 is returned, which is cast to the
            // enum.
            Orientation orientation = (Orientation)exif.GetAttributeInt(ExifInterface.TagOrientation, 0);

            switch (orientation)
            {
                case Orientation.Rotate180:
                    matrix.PreRotate(180);
                    break;

                case Orientation.Rotate90:
                    matrix.PreRotate(90);

                    break;

                case Orientation.Rotate270:
                    matrix.PreRotate(270);
                    break;

                case Orientation.Normal:
                case Orientation.FlipHorizontal:
                case Orientation.FlipVertical:
                case Orientation.Transpose:
                case Orientation.Transverse:
                case Orientation.Undefined:
                    break;
                // Flip and transpose orientations are left as stored. Any value not named above is
                // treated as a 90-degree turn.
                default:
                    matrix.PreRotate(90);
                    break;
            }

            // PostScale runs after the rotation. With an equal factor on both axes the order makes
            // no difference to the result, for example 0.5 halves each side.
            matrix.PostScale(scale, scale);

            // API levels 16 to 18 decode without a using block, for the reason given in
            // ScaleImage's comment. Other levels dispose the decoded original once the scaled copy
            // exists.
            if ((int)Build.VERSION.SdkInt >= 16 && (int)Build.VERSION.SdkInt <= 18)
            {
                Bitmap bmpOriginal = BitmapFactory.DecodeFile(fileName);
                // CreateBitmap with a matrix sizes the result to the transformed bounds. A 90 or
                // 270 rotation therefore swaps width and height, and filtering is turned on for
                // smoother scaling.
                bmpScaled = Bitmap.CreateBitmap(bmpOriginal, 0, 0, bmpOriginal.Width, bmpOriginal.Height, matrix, true);
            }
            else
            {
                using (Bitmap bmpOriginal = BitmapFactory.DecodeFile(fileName))
                {
                    bmpScaled = Bitmap.CreateBitmap(bmpOriginal, 0, 0, bmpOriginal.Width, bmpOriginal.Height, matrix, true);
                }
            }

            matrix.Dispose();
            matrix = null;

            return bmpScaled;
        }

        /// <summary>
        /// Downsamples the file before rotating it, so the rotation works on the smaller bitmap.
        /// reqWidth and reqHeight are compared against the stored, unrotated dimensions.
        /// </summary>
        public static Bitmap DownSampleAndRotateImage(string fileName, int reqWidth, int reqHeight)
        {
            Matrix matrix = new Matrix();

            ExifInterface exif = new ExifInterface(fileName);
            Orientation orientation = (Orientation)exif.GetAttributeInt(ExifInterface.TagOrientation, 0);

            switch (orientation)
            {
                case Orientation.Rotate180:
                    matrix.PreRotate(180);
                    break;

                case Orientation.Rotate90:
                    matrix.PreRotate(90);
                    break;

                case Orientation.Rotate270:
                    matrix.PreRotate(270);
                    break;

                case Orientation.Normal:
                case Orientation.FlipHorizontal:
                case Orientation.FlipVertical:
                case Orientation.Transpose:
                case Orientation.Transverse:
                case Orientation.Undefined:
                    break;

                default:
                    matrix.PreRotate(90);
                    break;
            }

            // This uses the power-of-two decode, so the result can stay larger than requested by
            // up to almost a factor of 2 per side.
            Bitmap bitmap = DownSampleSizeImage(fileName, reqWidth, reqHeight);

            Bitmap bmpRotated = Bitmap.CreateBitmap(bitmap, 0, 0, bitmap.Width, bitmap.Height, matrix, true);

            matrix.Dispose();
            matrix = null;

            return bmpRotated;
        }

        /// <summary>
        /// Scales a decoded file by a uniform factor, with no EXIF handling.
        /// </summary>
        public static Bitmap ScaleImage(string filePath, float scale)
        {
            Matrix matrix = new Matrix();
            matrix.PostScale(scale, scale);

            Bitmap bmpScaled;

            if ((int)Build.VERSION.SdkInt >= 16 && (int)Build.VERSION.SdkInt <= 18)//가런티 2015 버전의 경우 BitmapFactory를 using 에서 사용 할 경우 defrag 에러 발생! 해당 에러 발생을 해결하기
                                                                                  //위해 해당 로직 처리
            { 
                Bitmap bmpOriginal = BitmapFactory.DecodeFile(filePath);
                bmpScaled = Bitmap.CreateBitmap(bmpOriginal, 0, 0, bmpOriginal.Width, bmpOriginal.Height, matrix, true);
            }
            else
            {
                using (Bitmap bmpOriginal = BitmapFactory.DecodeFile(filePath))
                {
                    bmpScaled = Bitmap.CreateBitmap(bmpOriginal, 0, 0, bmpOriginal.Width, bmpOriginal.Height, matrix, true);
                }
            }


            matrix.Dispose();
            matrix = null;

            return bmpScaled;
        }

        /// <summary>
        /// Same as the file version, but decodes from the stream's current position.
        /// </summary>
        public static Bitmap ScaleImage(Stream fileStream, float scale)
        {
            Matrix matrix = new Matrix();
            matrix.PostScale(scale, scale);

            Bitmap bmpScaled;

            if ((int)Build.VERSION.SdkInt >= 16 && (int)Build.VERSION.SdkInt <= 18)//가런티 2015 버전의 경우 BitmapFactory를 using 에서 사용 할 경우 defrag 에러 발생! 해당 에러 발생을 해결하기
                                                                                  //위해 해당 로직 처리
            { 
                Bitmap bmpOriginal = BitmapFactory.DecodeStream(fileStream);
                bmpScaled = Bitmap.CreateBitmap(bmpOriginal, 0, 0, bmpOriginal.Width, bmpOriginal.Height, matrix, true);
            }
            else
            {
                using (Bitmap bmpOriginal = BitmapFactory.DecodeStream(fileStream))
                {
                    bmpScaled = Bitmap.CreateBitmap(bmpOriginal, 0, 0, bmpOriginal.Width, bmpOriginal.Height, matrix, true);
                }
            }

            matrix.Dispose();
            matrix = null;

            return bmpScaled;
        }

        /// <summary>
        /// Two-pass decode: the first pass reads only the dimensions, and the second decodes at a
        /// power-of-two subsample.
        /// </summary>
        public static Bitmap DownSampleSizeImage(string fileName, int reqWidth, int reqHeight)
        {
            // First decode with inJustDecodeBounds=true to check dimensions 
            BitmapFactory.Options options = new BitmapFactory.Options();
            options.InJustDecodeBounds = true;
            // The bounds pass returns no bitmap. It only fills options.OutWidth and
            // options.OutHeight.
            BitmapFactory.DecodeFile(fileName, options);

            // Calculate inSampleSize 
            options.InSampleSize = CalculateInSampleSize(options, reqWidth, reqHeight);

            // Decode bitmap 
            options.InJustDecodeBounds = false;
            return BitmapFactory.DecodeFile(fileName, options);
        }

        /// <summary>
        /// The stream is copied into memory because it must be read twice, once for bounds and once
        /// for pixels. Reading starts from fileStream's current position.
        /// </summary>
        public static Bitmap DownSampleSizeImage(Stream fileStream, int reqWidth, int reqHeight)
        {
            using (var memStream = new MemoryStream())
            {
                fileStream.CopyTo(memStream);
                memStream.Position = 0;

                // First decode with inJustDecodeBounds=true to check dimensions 
                var options = new BitmapFactory.Options
                {
                    InJustDecodeBounds = true
                };

                BitmapFactory.DecodeStream(memStream, null, options);

                // Calculate inSampleSize 
                options.InSampleSize = CalculateInSampleSize(options, reqWidth, reqHeight);

                // Decode bitmap 
                options.InJustDecodeBounds = false;

                // Rewinds after the bounds pass consumed the buffer. Without this, the second
                // decode would start at the end and produce nothing.
                memStream.Position = 0;

                return BitmapFactory.DecodeStream(memStream, null, options);
            }
        }

        /// <summary>
        /// Defaults to JPEG quality 100.
        /// </summary>
        public static byte[] DownSample(byte[] image_data, int max_width, int max_height)
        {
            return DownSample(image_data, max_width, max_height, 100);
        }

        /// <summary>
        /// Shrinks the image to fit within max_width × max_height, keeping its aspect ratio and
        /// re-encoding as JPEG. Unlike the SkiaSharp wrappers, exceptions here reach the caller.
        /// </summary>
        public static byte[] DownSample(byte[] image_data, int max_width, int max_height, int quality)
        {
            byte[] res = null;

            if (image_data != null && image_data.Length > 0)
            {
                var options = new BitmapFactory.Options
                {
                    InJustDecodeBounds = true
                };

                // Bounds-only decode, used to fill OutWidth and OutHeight for the sample-size and
                // density calculations.
                BitmapFactory.DecodeByteArray(image_data, 0, image_data.Length, options);

                options.InSampleSize = CalculateInSampleSize(options, max_width, max_height);

                // Default density is 160. for API level above 18 When inScaled is false but inDensity and inTargetDensity are not 0, the bitmap 
                // will still be scaled. The final scaling ratio is (inTargetDensity/inDensity). When the inDensity equals to inTargetDensity, 
                // no scaling will be performed, even though the inScaled is false. We notice this feature has been changed in framework from 
                // 18 to 19 based on this result. For this reason, developers should not rely on this feature anymore.
                // Source: http://developer.android.com/reference/android/graphics/BitmapFactory.Options.html#inScaled
                options.InScaled = true;
                // The decode is rescaled by InTargetDensity/InDensity, the density being the raw
                // size of the limiting side. Example: a 4000 px wide image with max_width 1000
                // gets InSampleSize 2, so the ratio is 2000/4000 and the 2000 px sampled decode
                // comes out 1000 px wide.
                bool limit_by_height = (long)options.OutHeight * max_width > (long)options.OutWidth * max_height;
                // Comparing the aspect ratios by cross-multiplication avoids division, and the
                // long casts keep large products from overflowing int. For 4000x3000 into
                // 1000x1000, 3000000000 is not greater than 4000000000, so width limits the
                // result.
                options.InDensity = limit_by_height ? options.OutHeight : options.OutWidth;
                // Multiplying by InSampleSize cancels the subsampling already applied, so the
                // limiting side after both steps lands on its bound, never above the raw size.
                // InScaled must stay true for this ratio to be applied.
                options.InTargetDensity = Math.Min(options.InDensity, (limit_by_height ? max_height : max_width) * options.InSampleSize);
                // Switches from the bounds pass to a real pixel decode with the sample size and
                // density ratio set above.
                options.InJustDecodeBounds = false;

                using (Bitmap bitmap = BitmapFactory.DecodeByteArray(image_data, 0, image_data.Length, options))
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        bitmap.Compress(Bitmap.CompressFormat.Jpeg, quality, ms);

                        res = ms.ToArray();
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Shrinks by fractions of the original size, for example per_width 0.25 targets a quarter
        /// of the width. Empty input returns null.
        /// </summary>
        public static byte[] DownSample(byte[] image_data, float per_width, float per_height, int quality)
        {
            byte[] res = null;

            if (image_data != null && image_data.Length > 0)
            {
                var options = new BitmapFactory.Options
                {
                    InJustDecodeBounds = true
                };

                BitmapFactory.DecodeByteArray(image_data, 0, image_data.Length, options);

                // For 4000x3000 with fractions 0.25, the request is 1000x750.
                // CalculateInSampleSize returns 4, so the sampled decode is 1000x750.
                options.InSampleSize = CalculateInSampleSize(options, (int)(options.OutWidth * per_width), (int)(options.OutHeight * per_height));

                // Default density is 160. for API level above 18 When inScaled is false but inDensity and inTargetDensity are not 0, the bitmap 
                // will still be scaled. The final scaling ratio is (inTargetDensity/inDensity). When the inDensity equals to inTargetDensity, 
                // no scaling will be performed, even though the inScaled is false. We notice this feature has been changed in framework from 
                // 18 to 19 based on this result. For this reason, developers should not rely on this feature anymore.
                // Source: http://developer.android.com/reference/android/graphics/BitmapFactory.Options.html#inScaled
                options.InScaled = true;
                // Only the width drives the density ratio. per_height affects the sample size
                // alone, and the single ratio keeps the aspect ratio.
                options.InDensity = options.OutWidth;
                // Continuing the example, the target density is 1000 × 4 = 4000 against the
                // density of 4000, a ratio of 1, so the 1000 px sampled decode stays 1000 px wide.
                options.InTargetDensity = (int)(options.OutWidth * per_width) * options.InSampleSize;
                options.InJustDecodeBounds = false;

                using (Bitmap bitmap = BitmapFactory.DecodeByteArray(image_data, 0, image_data.Length, options))
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        bitmap.Compress(Bitmap.CompressFormat.Jpeg, quality, ms);

                        res = ms.ToArray();
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Returns the largest power of two that still leaves both sampled sides at or above the
        /// request. It needs OutWidth and OutHeight from a bounds decode first.
        /// </summary>
        private static int CalculateInSampleSize(BitmapFactory.Options options, int req_width, int req_height)
        {
            int height = options.OutHeight;
            int width = options.OutWidth;
            int inSampleSize = 1;

            // Stays 1 when the image already fits, or when either half-side is below its request.
            // For 4000x500 with a 1000x1000 request, half-height 250 blocks any doubling.
            if (height > req_height || width > req_width)
            {
                int halfHeight = height / 2;
                int halfWidth = width / 2;

                // Calculate the largest inSampleSize value that is a power of 2 and keeps both 
                // height and width larger than the requested height and width. 
                while ((halfHeight / inSampleSize) >= req_height && (halfWidth / inSampleSize) >= req_width)
                {
                    // Trace for 4000x3000 with a 1000x750 request: the halves are 2000 and 1500.
                    // The loop passes at size 1 and doubles to 2, passes again at 1000 and 750 and
                    // doubles to 4, then stops at 500. The result is 4.
                    inSampleSize *= 2;
                }
            }

            return inSampleSize;
        }
        #endregion

        #region 이미지 해상도(WxH) 가져오기
        /// <summary>
        /// Reads width and height without allocating pixels. For null or empty input, the fresh
        /// ImageDimensions is returned untouched.
        /// </summary>
        public static ImageDimensions GetImageDimensions(byte[] image_data)
        {
            var res = new ImageDimensions();

            if (image_data != null && image_data.Length > 0)
            {
                var options = new BitmapFactory.Options
                {
                    InJustDecodeBounds = true
                };

                // When the bytes cannot be decoded, BitmapFactory reports -1 for the out
                // dimensions, and those values are copied as they are.
                BitmapFactory.DecodeByteArray(image_data, 0, image_data.Length, options);

                res.Width = options.OutWidth;
                res.Height = options.OutHeight;
            }

            return res;
        }
        #endregion

        #region 바이너리 데이터, 비트맵, 스트림 상호 변환 함수들 
        /// <summary>
        /// Returns null for null or empty input. BitmapFactory also returns null for bytes it
        /// cannot decode.
        /// </summary>
        public static Bitmap BytesToBitmap(byte[] image_data)
        {
            if (image_data != null && image_data.Length > 0)
            {
                return BitmapFactory.DecodeByteArray(image_data, 0, image_data.Length);
            }

            return null;
        }

        /// <summary>
        /// InMutable makes the decoded bitmap writable, so it can back a Canvas or take SetPixel
        /// calls.
        /// </summary>
        public static Bitmap BytesToBitmapMutable(byte[] image_data)
        {
            if (image_data != null && image_data.Length > 0)
            {
                var options = new BitmapFactory.Options
                {
                    InMutable = true
                };

                return BitmapFactory.DecodeByteArray(image_data, 0, image_data.Length, options);
            }

            return null;
        }

        /// <summary>
        /// Produces a mutable copy by staging the pixels in a memory-mapped temp file. The original
        /// can then be recycled before the copy is allocated, so two full pixel buffers are never
        /// held in memory together. Callers must use the returned bitmap, because the input is
        /// recycled.
        /// </summary>
        public static Bitmap ConvertToMutable(Bitmap image)
        {
            try
            {
                var file = Java.IO.File.CreateTempFile("temp.tmp", null, global::Android.App.Application.Context.CacheDir);
                var ranFile = new Java.IO.RandomAccessFile(file, "rw");

                var width = image.Width;
                var heigth = image.Height;
                var preConfig = image.GetConfig();

                var channel = ranFile.Channel;
                // The mapping holds exactly the pixel data, RowBytes × height. A 100x100 ARGB_8888
                // image has 400 bytes per row, so 40,000 bytes.
                var map = channel.Map(Java.Nio.Channels.FileChannel.MapMode.ReadWrite, 0, image.RowBytes * heigth);

                image.CopyPixelsToBuffer(map);
                // Recycle frees the native pixels, and GC.Collect then encourages their release
                // before the new bitmap is allocated.
                image.Recycle();

                System.GC.Collect();

                image = Bitmap.CreateBitmap(width, heigth, preConfig);
                // CopyPixelsToBuffer advanced the buffer position to the end. It must be rewound
                // before CopyPixelsFromBuffer can read the pixels back.
                map.Position(0);
                image.CopyPixelsFromBuffer(map);

                channel.Close();
                ranFile.Close();
                file.Delete();
            }
            catch (Java.IO.FileNotFoundException ex) 
            { 

            }
            catch (Java.IO.IOException ex) 
            { 

            }

            // Returns the new mutable bitmap when every step succeeded. File errors are caught and
            // skip the remaining steps.
            return image;
        }

        /// <summary>
        /// Encodes an Android bitmap as JPEG at quality 0 to 100, where 100 is the least
        /// compression. Null input gives null.
        /// </summary>
        public static byte[] BitmapToBytes(Bitmap image, int quality = 100)
        {
            if (image != null)
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    image.Compress(Bitmap.CompressFormat.Jpeg, quality, ms);
                    return ms.ToArray();
                }
            }

            return null;
        }

        /// <summary>
        /// Encodes an SKBitmap as JPEG through a managed write stream wrapped around the memory
        /// stream. Every SkiaSharp byte[] wrapper goes through this method, and null input, such as
        /// a failed decode, gives null.
        /// </summary>
        public static byte[] BitmapToBytes(SKBitmap image, int quality = 100)
        {
            if (image != null)
            {
                using (MemoryStream ms = new MemoryStream())
                using (var wstream = new SKManagedWStream(ms))
                {
                    image.Encode(wstream, SKEncodedImageFormat.Jpeg, quality);
                    return ms.ToArray();
                }
            }

            return null;
        }
        #endregion
    }
}
