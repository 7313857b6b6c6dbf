/*
 * Performs image edits and conversions on Android in two styles: SkiaSharp helpers that draw a
 * source SKBitmap onto a new canvas with a transform or color matrix, and Android BitmapFactory
 * helpers that read bounds first and then decode at a reduced size. Each byte[] overload follows
 * the same path: decode the bytes into an SKBitmap, call the matching SKBitmap overload, then
 * encode the result as JPEG through BitmapToBytes. Those byte[] overloads return null when the
 * input cannot be decoded or any exception is thrown. The Android paths read image size with an
 * InJustDecodeBounds pass, pick a power-of-two InSampleSize through CalculateInSampleSize, and
 * decode a second time with that value. No state is shared between calls; each method builds and
 * returns a new bitmap or byte array.
 */
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Widget;
using MineVik.MobileShared.Interfaces;
using Java.IO;
using Java.Nio.Channels;
using Java.Nio;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Application = Android.App.Application;
using Matrix = Android.Graphics.Matrix;
using Orientation = Android.Media.Orientation;
using SkiaSharp;
using MineVik.MobileShared.Services;

namespace MineVik.MobileShared.Droid.Utils
{
    public static class ImageUtils
    {
        /// <summary>
        /// Returns a new bitmap of the same size that is turned upside down, or null for a null
        /// input; the source bitmap is left as it was.
        /// </summary>
        public static SKBitmap Flip(SKBitmap bmp)
        {
            if (bmp != null)
            {
                var ret = new SKBitmap(bmp.Width, bmp.Height);
                using (var canvas = new SKCanvas(ret))
                {
                    canvas.Clear();
                    // A scale of -1 on Y about the line y = Height/2 (integer division) maps row y
                    // near Height - y, so the top row is drawn at the bottom.
                    canvas.Scale(1, -1, 0, bmp.Height / 2);
                    canvas.DrawBitmap(bmp, new SKPoint());
                }
                return ret;
            }
            return null;
        }

        /// <summary>
        /// A null image_data makes the MemoryStream constructor throw, and undecodable data makes
        /// Decode return null, which Flip and BitmapToBytes pass through; either way the result is
        /// null.
        /// </summary>
        public static byte[] Flip(byte[] image_data)
        {
            byte[] ImageByte = null;
            try
            {
                using (var ms = new MemoryStream(image_data))
                {
                    var photo = SKBitmap.Decode(ms);
                    var flip_bmp = ImageUtils.Flip(photo);
                    ImageByte = ImageUtils.BitmapToBytes(flip_bmp, 100);
                }
            }
            catch (Exception ex)
            {
            }

            return ImageByte;
        }

        /// <summary>
        /// Same as Flip but mirrors left to right, returning a new bitmap of the same size or null
        /// for a null input.
        /// </summary>
        public static SKBitmap Mirror(SKBitmap bmp)
        {
            if (bmp != null)
            {
                var ret = new SKBitmap(bmp.Width, bmp.Height);
                using (var canvas = new SKCanvas(ret))
                {
                    canvas.Clear();
                    // A scale of -1 on X about x = Width/2 maps column x near Width - x, so the
                    // left edge is drawn on the right.
                    canvas.Scale(-1, 1, bmp.Width / 2, 0);
                    canvas.DrawBitmap(bmp, new SKPoint());
                }
                return ret;
            }
            return null;

        }

        /// <summary>
        /// Decodes, mirrors and re-encodes as JPEG at quality 100; any failure on the way leaves
        /// the result null.
        /// </summary>
        public static byte[] Mirror(byte[] image_data)
        {
            byte[] ImageByte = null;
            try
            {
                using (var ms = new MemoryStream(image_data))
                {
                    var photo = SKBitmap.Decode(ms);
                    var mirror_bmp = ImageUtils.Mirror(photo);
                    ImageByte = ImageUtils.BitmapToBytes(mirror_bmp, 100);
                }
            }
            catch (Exception ex)
            {
            }

            return ImageByte;
        }

        /// <summary>
        /// Turns the image a quarter turn clockwise into a new bitmap whose width and height are
        /// swapped.
        /// </summary>
        public static SKBitmap Rotate90CW(SKBitmap bmp)
        {
            if (bmp != null)
            {
                // The output is Height wide and Width tall, so a 4x3 source gives a 3x4 result.
                var ret = new SKBitmap(bmp.Height, bmp.Width);

                using (var canvas = new SKCanvas(ret))
                {
                    canvas.Clear();
                    // Rotating 90 degrees sends point (x, y) to (-y, x), which lies left of the
                    // canvas; translating by Height moves it to (Height - y, x). For a 4x3 source,
                    // the top-left pixel (0,0) lands at (3,0), the top-right corner of the output.
                    canvas.Translate(bmp.Height, 0);
                    canvas.RotateDegrees(90);
                    canvas.DrawBitmap(bmp, new SKPoint());
                }
                return ret;
            }
            return null;
        }

        /// <summary>
        /// Byte form of Rotate90CW, encoding the turned image as JPEG at quality 100, or null on
        /// failure.
        /// </summary>
        public static byte[] Rotate90CW(byte[] image_data)
        {
            byte[] ImageByte = null;
            try
            {
                using (var ms = new MemoryStream(image_data))
                {
                    var photo = SKBitmap.Decode(ms);
                    var mirror_bmp = ImageUtils.Rotate90CW(photo);
                    ImageByte = ImageUtils.BitmapToBytes(mirror_bmp, 100);
                }
            }
            catch (Exception ex)
            {
            }

            return ImageByte;
        }

        /// <summary>
        /// Turns the image half a turn about its centre; the output keeps the source size because a
        /// 180 degree turn does not swap the sides.
        /// </summary>
        public static SKBitmap Rotate180CW(SKBitmap bmp)
        {
            if (bmp != null)
            {
                var ret = new SKBitmap(bmp.Width, bmp.Height);

                using (var canvas = new SKCanvas(ret))
                {
                    canvas.Clear();
                    // Rotating about (Width/2, Height/2) sends (x, y) near (Width - x, Height -
                    // y), so the picture stays on the canvas.
                    canvas.RotateDegrees(180, bmp.Width / 2, bmp.Height / 2);
                    canvas.DrawBitmap(bmp, new SKPoint());
                }
                return ret;

            }
            return null;
        }

        /// <summary>
        /// Byte form of Rotate180CW with the same decode, transform and JPEG encode path as the
        /// other wrappers.
        /// </summary>
        public static byte[] Rotate180CW(byte[] image_data)
        {
            byte[] ImageByte = null;
            try
            {
                using (var ms = new MemoryStream(image_data))
                {
                    var photo = SKBitmap.Decode(ms);
                    var mirror_bmp = ImageUtils.Rotate180CW(photo);
                    ImageByte = ImageUtils.BitmapToBytes(mirror_bmp, 100);
                }
            }
            catch (Exception ex)
            {
            }

            return ImageByte;
        }

        /// <summary>
        /// Turns the image three quarter turns clockwise (one quarter turn counter-clockwise) into
        /// a bitmap with swapped width and height.
        /// </summary>
        public static SKBitmap Rotate270CW(SKBitmap bmp)
        {
            if (bmp != null)
            {
                var ret = new SKBitmap(bmp.Height, bmp.Width);

                using (var canvas = new SKCanvas(ret))
                {
                    canvas.Clear();
                    // Rotating -90 degrees sends (x, y) to (y, -x); translating by Width gives (y,
                    // Width - x). For a 4x3 source, the top-left pixel (0,0) lands at (0,4), the
                    // bottom-left of the 3x4 output.
                    canvas.Translate(0, bmp.Width);
                    canvas.RotateDegrees(-90);
                    canvas.DrawBitmap(bmp, new SKPoint());
                }
                return ret;
            }
            return null;
        }

        /// <summary>
        /// Byte form of Rotate270CW; a null result means decoding, turning or encoding failed.
        /// </summary>
        public static byte[] Rotate270CW(byte[] image_data)
        {
            byte[] ImageByte = null;
            try
            {
                using (var ms = new MemoryStream(image_data))
                {
                    var photo = SKBitmap.Decode(ms);
                    var mirror_bmp = ImageUtils.Rotate270CW(photo);
                    ImageByte = ImageUtils.BitmapToBytes(mirror_bmp, 100);
                }
            }
            catch (Exception ex)
            {
            }

            return ImageByte;
        }

        /// <summary>
        /// Rotates by any angle in degrees about the centre, keeping the source size, so corners
        /// that turn past the edges are cut off and the uncovered area takes the fill color.
        /// </summary>
        public static SKBitmap Rotate(SKBitmap bmp, float angle, FillBGColor bg_color)
        {
            if (bmp != null)
            {
                var ret = new SKBitmap(bmp.Width, bmp.Height);

                using (var canvas = new SKCanvas(ret))
                {
                    // White is used only for FillBGColor.White; every other value of the enum
                    // gives a black fill.
                    if (bg_color == FillBGColor.White)
                        canvas.Clear(SKColors.White);
                    else
                        canvas.Clear(SKColors.Black);
                    // Positive angles turn clockwise on Skia's y-down canvas; with 45 degrees on a
                    // square image, the four corner triangles show the fill color.
                    canvas.RotateDegrees(angle, bmp.Width / 2, bmp.Height / 2);
                    canvas.DrawBitmap(bmp, new SKPoint());
                }
                return ret;
            }
            return null;
        }

        /// <summary>
        /// The double angle is cast to float before rotating; the fill color defaults to white when
        /// not given.
        /// </summary>
        public static byte[] Rotate(byte[] image_data, double degree, FillBGColor bg_color = FillBGColor.White)
        {
            byte[] ImageByte = null;
            try
            {
                using (var ms = new MemoryStream(image_data))
                {
                    var photo = SKBitmap.Decode(ms);
                    var mirror_bmp = ImageUtils.Rotate(photo, (float)degree, bg_color);
                    ImageByte = ImageUtils.BitmapToBytes(mirror_bmp, 100);
                }
            }
            catch (Exception ex)
            {
            }

            return ImageByte;
        }

        //Optimal range from -1.0 to 1.0
        public static SKBitmap Brightness(SKBitmap bmp, float value)
        {
            // Returns a new same-size bitmap drawn through a color matrix; null input gives null.
            if (bmp != null)
            {
                var ret = new SKBitmap(bmp.Width, bmp.Height);
                using (var canvas = new SKCanvas(ret))
                {
                    canvas.Clear();
                    using (var paint = new SKPaint())
                    {
                       // Each of the red, green and blue rows keeps its own channel and adds value
                       // as the offset in the fifth column, so a positive value lightens and a
                       // negative value darkens all three channels by the same amount.
                       paint.ColorFilter = SKColorFilter.CreateColorMatrix(
                        // Brightness
                        new float[] {
                            1, 0, 0, value, 0,
                            0, 1, 0, value, 0,
                            0, 0, 1, value, 0,
                            1, 1, 1, 1, 0
                       });
                        // The destination rectangle is the bitmap's own bounds, the same size as
                        // ret, so the filtered image fills the whole output.
                        canvas.DrawBitmap(bmp, bmp.Info.Rect, BitmapStretch.Uniform, BitmapAlignment.Center, BitmapAlignment.Center, paint);
                    }
                }
                return ret;
            }
            return null;
        }

        /// <summary>
        /// Byte form of Brightness, with value passed through unchanged.
        /// </summary>
        public static byte[] Brightness(byte[] image_data, float value)
        {
            byte[] ImageByte = null;
            try
            {
                using (var ms = new MemoryStream(image_data))
                {
                    var photo = SKBitmap.Decode(ms);
                    var mirror_bmp = ImageUtils.Brightness(photo, value);
                    ImageByte = ImageUtils.BitmapToBytes(mirror_bmp, 100);
                }
            }
            catch (Exception ex)
            {
            }

            return ImageByte;
        }

        /// <summary>
        /// Scales each color channel by value about a mid point, returning a new same-size bitmap
        /// or null for a null input.
        /// </summary>
        public static SKBitmap Contrast(SKBitmap bmp, float value)
        {
            if (bmp != null)
            {
                var ret = new SKBitmap(bmp.Width, bmp.Height);
                var rect = new SKRect(0, 0, bmp.Width, bmp.Height);
                // The offset t makes the matrix pivot around mid gray: value 1 gives t = 0 and
                // leaves colors as they are, value 0 gives t = 0.5 and turns every pixel the same
                // mid gray, and value 1.5 gives t = -0.25 so channels spread away from the middle.
                float t = (1.0f - value) / 2.0f;
                using (var canvas = new SKCanvas(ret))
                {
                    canvas.Clear();
                    using (var paint = new SKPaint())
                    {
                        paint.ColorFilter =
                        SKColorFilter.CreateColorMatrix(
                            // Contrast
                            new float[] {
                                value,0,0,t,0,
                                0,value,0,t,0,
                                0,0,value,t,0,
                                1,1,1,1,0
                            }
                        );
                        canvas.DrawBitmap(bmp, rect, BitmapStretch.Uniform, BitmapAlignment.Center, BitmapAlignment.Center, paint);
                    }
                }
                return ret;
            }
            return null;
        }

        /// <summary>
        /// Byte form of Contrast, encoding the adjusted image as JPEG at quality 100.
        /// </summary>
        public static byte[] Contrast(byte[] image_data, float value)
        {
            byte[] ImageByte = null;
            try
            {
                using (var ms = new MemoryStream(image_data))
                {
                    var photo = SKBitmap.Decode(ms);
                    var mirror_bmp = ImageUtils.Contrast(photo, value);
                    ImageByte = ImageUtils.BitmapToBytes(mirror_bmp, 100);
                }
            }
            catch (Exception ex)
            {
            }

            return ImageByte;
        }

        /// <summary>
        /// Rotates hue by an angle read in radians, since Math.Cos and Math.Sin take radians; a
        /// null bitmap gives null.
        /// </summary>
        public static SKBitmap Hue(SKBitmap bmp, float value)
        {
            if (bmp != null)
            {
                var ret = new SKBitmap(bmp.Width, bmp.Height);
                var rect = new SKRect(0, 0, bmp.Width, bmp.Height);
                using (var canvas = new SKCanvas(ret))
                {
                    canvas.Clear();
                    using (var paint = new SKPaint())
                    {
                        // The angle is negated before the cosine and sine are taken. With value 0,
                        // cos is 1 and sin is 0, so the first row becomes 1, 0, 0 and the other
                        // two rows come out at or very near the identity, leaving colors
                        // unchanged.
                        float cosVal = (float)Math.Cos(-value);
                        float sinVal = (float)Math.Sin(-value);
                        paint.ColorFilter =
                        SKColorFilter.CreateColorMatrix(
                            new float[]
                            {
                                 (float)(.299 + .701 * cosVal + .168 * sinVal),
                                 (float)(.587 - .587 * cosVal + .330 * sinVal),
                                 (float)(.114 - .114 * cosVal - .497 * sinVal), 0, 0,
                                 (float)(.299 - .299 * cosVal - .328 * sinVal),
                                 (float)(.587 + .413 * cosVal + .035 * sinVal),
                                 (float)(.114 - .114 * cosVal + .292 * sinVal), 0, 0,
                                 (float)(.299 - .3 * cosVal + 1.25 * sinVal),
                                 (float)(.587 - .588 * cosVal - 1.05 * sinVal),
                                 (float)(.114  + .886 * cosVal - .203 * sinVal), 0, 0,
                                 0, 0, 0, 1, 0
                            }
                        );
                        canvas.DrawBitmap(bmp, rect, BitmapStretch.Uniform, BitmapAlignment.Center, BitmapAlignment.Center, paint);
                    }
                }
                return ret;
            }
            return null;
        }

        /// <summary>
        /// Byte form of Hue; value is passed straight through as the radian angle.
        /// </summary>
        public static byte[] Hue(byte[] image_data, float value)
        {
            byte[] ImageByte = null;
            try
            {
                using (var ms = new MemoryStream(image_data))
                {
                    var photo = SKBitmap.Decode(ms);
                    var mirror_bmp = ImageUtils.Hue(photo, value);
                    ImageByte = ImageUtils.BitmapToBytes(mirror_bmp, 100);
                }
            }
            catch (Exception ex)
            {
            }

            return ImageByte;
        }

        /// <summary>
        /// Blends each pixel between its own color and a weighted gray, returning a new bitmap or
        /// null for a null input.
        /// </summary>
        public static SKBitmap Saturation(SKBitmap bmp, float value)
        {
            if (bmp != null)
            {
                var ret = new SKBitmap(bmp.Width, bmp.Height);
                var rect = new SKRect(0, 0, bmp.Width, bmp.Height);
                float sat = value;
                // With value 1, invSat is 0 and the matrix is the identity; with value 0, all
                // three rows hold the same three weights, so every channel gets the same sum and
                // the image turns gray. Values above 1 push colors further from gray.
                float invSat = 1 - sat;
                float invSatR = invSat * .3086f;
                float invSatG = invSat * .6094f;
                float invSatB = invSat * .0820f;
                using (var canvas = new SKCanvas(ret))
                {
                    canvas.Clear();
                    using (var paint = new SKPaint())
                    {
                        paint.ColorFilter =
                        SKColorFilter.CreateColorMatrix(
                            // Saturation
                            new float[]
                            {
                                  invSatR + sat, invSatG, invSatB, 0, 0,
                                  invSatR, invSatG + sat, invSatB, 0, 0,
                                  invSatR, invSatG, invSatB + sat, 0, 0,
                                  0, 0, 0, 1, 0
                            }
                        );
                        canvas.DrawBitmap(bmp, rect, BitmapStretch.Uniform, BitmapAlignment.Center, BitmapAlignment.Center, paint);
                    }
                }
                return ret;
            }
            return null;
        }

        /// <summary>
        /// Byte form of Saturation, decoding, adjusting and re-encoding at quality 100.
        /// </summary>
        public static byte[] Saturation(byte[] image_data, float value)
        {
            byte[] ImageByte = null;
            try
            {
                using (var ms = new MemoryStream(image_data))
                {
                    var photo = SKBitmap.Decode(ms);
                    var mirror_bmp = ImageUtils.Saturation(photo, value);
                    ImageByte = ImageUtils.BitmapToBytes(mirror_bmp, 100);
                }
            }
            catch (Exception ex)
            {
            }

            return ImageByte;
        }

       /// <summary>
       /// Decodes, blurs and encodes in one method, without a separate SKBitmap overload;
       /// undecodable data skips the drawing and returns null.
       /// </summary>
       public static byte[] Blur(byte[] image_data, float value)
        {
            byte[] ImageByte = null;
            try
            {
                using (var ms = new MemoryStream(image_data))
                {
                    var photo = SKBitmap.Decode(ms);
                    if (photo != null)
                    {
                        var ret = new SKBitmap(photo.Width, photo.Height);
                        using (var canvas = new SKCanvas(ret))
                        {
                            canvas.Clear();
                            using (var paint = new SKPaint())
                            {
                                // value is used as the blur sigma on both axes; a larger value
                                // spreads each pixel further, and the output keeps the source
                                // size.
                                paint.ImageFilter = SKImageFilter.CreateBlur(value, value);
                                canvas.DrawBitmap(photo, photo.Info.Rect, BitmapStretch.Uniform, BitmapAlignment.Center, BitmapAlignment.Center, paint);
                            }
                        }
                        ImageByte = ImageUtils.BitmapToBytes(ret, 100);
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return ImageByte;
        }


        /// <summary>
        /// Returns a gray copy of the same size, with alpha carried through the fourth row
        /// unchanged; null input gives null.
        /// </summary>
        public static SKBitmap GrayScale(SKBitmap bmp)
        {
            if (bmp != null)
            {
                var ret = new SKBitmap(bmp.Width, bmp.Height);
                using (var canvas = new SKCanvas(ret))
                {
                    canvas.Clear();
                    using (var paint = new SKPaint())
                    {
                        // The three color rows are identical, so red, green and blue all take the
                        // same weighted sum. For example, a pixel (200, 100, 50) becomes about 124
                        // in each channel.
                        paint.ColorFilter =
                        SKColorFilter.CreateColorMatrix(
                            // Grayscale
                            new float[] {
                                    0.299f, 0.587f, 0.114f, 0, 0,
                                    0.299f, 0.587f, 0.114f, 0, 0,
                                    0.299f, 0.587f, 0.114f, 0, 0,
                                    0,      0,      0,      1, 0            
                            }
                        );
                        canvas.DrawBitmap(bmp, bmp.Info.Rect, BitmapStretch.Uniform, BitmapAlignment.Center, BitmapAlignment.Center, paint);
                    }
                }

                return ret;
            }
            return null;
        }

        /// <summary>
        /// Uses quality 100 for the JPEG encode.
        /// </summary>
        public static byte[] GrayScale(byte[] image_data)
        { 
            return GrayScale(image_data, 100);
        }

        /// <summary>
        /// quality is passed to the JPEG encoder, so a lower number gives a smaller and coarser
        /// file.
        /// </summary>
        public static byte[] GrayScale(byte[] image_data, int quality)
        {
            byte[] ImageByte = null;
            try
            {
                using (var ms = new MemoryStream(image_data))
                {
                    var photo = SKBitmap.Decode(ms);
                    var mirror_bmp = ImageUtils.GrayScale(photo);
                    ImageByte = ImageUtils.BitmapToBytes(mirror_bmp, quality);
                }
            }
            catch (Exception ex)
            {
            }

            return ImageByte;
        }

        /// <summary>
        /// Copies the region starting at (x, y) of size width by height into a new bitmap of
        /// exactly that size; null input gives null.
        /// </summary>
        public static SKBitmap Crop(SKBitmap bmp, int x, int y, int width, int height)
        {
            if (bmp != null)
            {
                var ret = new SKBitmap(width, height);
                // SKRect takes left, top, right and bottom, so the far edges are x + width and y +
                // height.
                var rect = new SKRect(x, y, x + width, y + height);

                using (var canvas = new SKCanvas(ret))
                {
                    canvas.Clear();
                    // The source rect is drawn onto the full output rect, both width by height, so
                    // pixels map one to one. Any part of the rect beyond the source bounds stays
                    // at the cleared color.
                    canvas.DrawBitmap(bmp, rect, ret.Info.Rect);
                }
                return ret;
            }
            return null;
        }

        /// <summary>
        /// Float coordinates are cut down to int before cropping, so 10.7 becomes 10.
        /// </summary>
        public static byte[] Crop(byte[] image_data, float x, float y, float width, float height)
        {
            byte[] ImageByte = null;
            try
            {
                using (var ms = new MemoryStream(image_data))
                {
                    var photo = SKBitmap.Decode(ms);
                    var mirror_bmp = ImageUtils.Crop(photo, (int)x, (int)y, (int)width, (int)height);
                    ImageByte = ImageUtils.BitmapToBytes(mirror_bmp, 100);
                }
            }
            catch (Exception ex)
            {
            }

            return ImageByte;
        }

        /// <summary>
        /// Takes x, y, width and height as fractions of the image size and turns them into pixels
        /// before cropping; null or empty data gives null.
        /// </summary>
        public static byte[] NormalizedCrop(byte[] image_data, float x, float y, float width, float height)
        {
            byte[] ImageByte = null;
            if (image_data != null && image_data.Length > 0)
            {
                // A bounds-only decode fills OutWidth and OutHeight without allocating pixels, so
                // the size is known without loading the full image.
                var options = new BitmapFactory.Options { InJustDecodeBounds = true };
                using (var deocedImage = BitmapFactory.DecodeByteArray(image_data, 0, image_data.Length, options))
                {
                    var image_width = options.OutWidth;
                    var image_height = options.OutHeight;
                    // For a 4000x3000 image, x 0.25 and width 0.5 become x 1000 and width 2000,
                    // and the same scaling applies to y and height.
                    x *= image_width;
                    y *= image_height;
                    width *= image_width;
                    height *= image_height;
                    ImageByte = ImageUtils.Crop(image_data, (float)x, (float)y, (float)width, (float)height);
                }
            }
            return ImageByte;
        }

        /// <summary>
        /// Loads the image file, turns it upright from its EXIF orientation and scales it in one
        /// CreateBitmap call.
        /// </summary>
        public static Bitmap ScaleAndRotateImage(string fileName, float scale)
        {
            Bitmap rotatedBitmap;
            var matrix = new Matrix();

            var exif = new ExifInterface(fileName);
            // When the orientation tag is missing, 0 is returned, which falls in the Undefined
            // case and causes no rotation.
            var orientation = exif.GetAttributeInt(ExifInterface.TagOrientation, 0);

            var rotationAngle = 90;
            // Only the three rotate tags add a turn; the flip, transpose and transverse tags leave
            // the matrix unrotated, and any other value falls to default.
            switch ((Orientation)orientation)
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
                case Orientation.Undefined:
                case Orientation.Normal:
                case Orientation.FlipHorizontal:
                case Orientation.FlipVertical:
                case Orientation.Transpose:
                case Orientation.Transverse:
                    break;
                // Values outside the listed cases rotate by 90 degrees.
                default:
                    matrix.PreRotate(rotationAngle);
                    break;
            }

            // PostScale applies after the rotation, so both sides shrink by the same factor: scale
            // 0.5 on a 4000x3000 image tagged Rotate90 gives 1500x2000.
            matrix.PostScale(scale, scale);

            // Only SDK 16 to 18 keep the decoded original out of a using block; on other versions
            // it is disposed right after the new bitmap is made.
            if ((int)Build.VERSION.SdkInt >= 16 && (int)Build.VERSION.SdkInt <= 18)
            {
                var originalImage = BitmapFactory.DecodeFile(fileName);
                rotatedBitmap = Bitmap.CreateBitmap(originalImage, 0, 0, originalImage.Width, originalImage.Height, matrix, true);
            }
            else
            {
                using (var originalImage = BitmapFactory.DecodeFile(fileName))
                {
                    rotatedBitmap = Bitmap.CreateBitmap(originalImage, 0, 0, originalImage.Width, originalImage.Height, matrix, true);
                }
            }

            matrix.Dispose();
            matrix = null;
            return rotatedBitmap;
        }

        /// <summary>
        /// Same orientation handling as ScaleAndRotateImage, but size comes from a power-of-two
        /// subsampled decode instead of a scale factor.
        /// </summary>
        public static Bitmap DownSampleAndRotateImage(string fileName, int reqWidth, int reqHeight)
        {
            Bitmap rotatedBitmap;
            var matrix = new Matrix();

            var ei = new ExifInterface(fileName);
            var orientation = ei.GetAttributeInt(ExifInterface.TagOrientation, 0);

            var rotationAngle = 90;
            // Here the tag value is compared as a raw int against the cast enum values, reaching
            // the same cases as the enum switch above.
            switch (orientation)
            {
                case (int)Orientation.Rotate180:
                    matrix.PreRotate(180);
                    break;
                case (int)Orientation.Rotate90:
                    matrix.PreRotate(90);
                    break;
                case (int)Orientation.Rotate270:
                    matrix.PreRotate(270);
                    break;
                case (int)Orientation.Undefined:
                case (int)Orientation.Normal:
                case (int)Orientation.FlipHorizontal:
                case (int)Orientation.FlipVertical:
                case (int)Orientation.Transpose:
                case (int)Orientation.Transverse:
                    break;
                default:
                    matrix.PreRotate(rotationAngle);
                    break;
            }

            // The image is decoded at reduced size first, so the rotation runs on the smaller
            // bitmap; with no rotation the matrix is identity and only the copy is made.
            var photo = DownSampleSizeImage(fileName, reqWidth, reqHeight);
            rotatedBitmap = Bitmap.CreateBitmap(photo, 0, 0, photo.Width, photo.Height, matrix, true);



            matrix.Dispose();
            matrix = null;
            return rotatedBitmap;
        }

        /// <summary>
        /// Decodes the file at full size and scales it by the factor on both axes, with filtering
        /// on.
        /// </summary>
        public static Bitmap ScaleImage(string filePath, float scale)
        {
            var matrix = new Matrix();
            matrix.PostScale(scale, scale);

            Bitmap resizedBitmap;

            if ((int)Build.VERSION.SdkInt >= 16 && (int)Build.VERSION.SdkInt <= 18)
            {
                var originalImage = BitmapFactory.DecodeFile(filePath);
                resizedBitmap = Bitmap.CreateBitmap(originalImage, 0, 0, originalImage.Width, originalImage.Height, matrix, true);
            }
            else
            {
                using (var originalImage = BitmapFactory.DecodeFile(filePath))
                {
                    resizedBitmap = Bitmap.CreateBitmap(originalImage, 0, 0, originalImage.Width, originalImage.Height, matrix, true);
                }
            }

            matrix.Dispose();
            matrix = null;
            return resizedBitmap;
        }

        /// <summary>
        /// Stream version of ScaleImage; the stream is read once from its current position.
        /// </summary>
        public static Bitmap ScaleImage(Stream fileStream, float scale)
        {
            var matrix = new Matrix();
            matrix.PostScale(scale, scale);

            Bitmap resizedBitmap;

            if ((int)Build.VERSION.SdkInt >= 16 && (int)Build.VERSION.SdkInt <= 18)
            {
                var originalImage = BitmapFactory.DecodeStream(fileStream);
                resizedBitmap = Bitmap.CreateBitmap(originalImage, 0, 0, originalImage.Width, originalImage.Height, matrix, true);
            }
            else
            {
                using (var originalImage = BitmapFactory.DecodeStream(fileStream))
                {
                    resizedBitmap = Bitmap.CreateBitmap(originalImage, 0, 0, originalImage.Width, originalImage.Height, matrix, true);
                }
            }

            matrix.Dispose();
            matrix = null;
            return resizedBitmap;
        }

        /// <summary>
        /// Decodes a file at a reduced size, using a power-of-two step chosen so both sides stay at
        /// or above the requested size.
        /// </summary>
        public static Bitmap DownSampleSizeImage(string fileName, int reqWidth, int reqHeight)
        {
            var options = new BitmapFactory.Options();
            // The first decode only reads bounds and returns no bitmap; it is there to fill
            // OutWidth and OutHeight for the sample size.
            options.InJustDecodeBounds = true;
            var imageBitmap = BitmapFactory.DecodeFile(fileName, options);

            //Calculate InSampleSize
            options.InSampleSize = CalculateInSampleSize(options, reqWidth, reqHeight);

            // Bounds-only mode has to be switched off again, or the second decode would also
            // return no pixels.
            options.InJustDecodeBounds = false;

            //Decode Bitmap again. 
            var bitmap = BitmapFactory.DecodeFile(fileName, options);
            return bitmap;
        }

        /// <summary>
        /// Stream version of DownSampleSizeImage that reads the whole stream into memory first.
        /// </summary>
        public static Bitmap DownSampleSizeImage(Stream fileStream, int reqWidth, int reqHeight)
        {
            using (var ms = new MemoryStream())
            {
                // Copying into a MemoryStream lets the data be read twice, once for bounds and
                // once for pixels; the source stream is read only once.
                fileStream.CopyTo(ms);
                ms.Position = 0;

                var options = new BitmapFactory.Options();
                options.InJustDecodeBounds = true;
                var imageBitmap = BitmapFactory.DecodeStream(ms, null, options);

                //Calculate InSampleSize
                options.InSampleSize = CalculateInSampleSize(options, reqWidth, reqHeight);
                options.InJustDecodeBounds = false;
                // Rewinds to the start, since the bounds pass has already moved the position
                // forward.
                ms.Position = 0;
                var bitmap = BitmapFactory.DecodeStream(ms, null, options);
                return bitmap;
            }
        }

        /*SampleSize is determined so that it maintains an aspect ratio
         of the image, final image can not exceed the given parameters
         even if both parameters are defined*/
        public static byte[] DownSample(byte[] image_data, int max_width, int max_height)
        {
            // Uses quality 100 for the JPEG encode.
            return DownSample(image_data, max_width, max_height, 100);
        }
        /// <summary>
        /// Fits the image inside max_width by max_height while keeping its aspect ratio, and
        /// returns JPEG bytes; null or empty data gives null.
        /// </summary>
        public static byte[] DownSample(byte[] image_data, int max_width, int max_height, int quality)
        {
            byte[] ImageByte = null;
            if (image_data != null && image_data.Length > 0)
            {
                var options = new BitmapFactory.Options();
                options.InJustDecodeBounds = true;

                // The using block receives the result of a bounds-only decode; it is needed only
                // for the OutWidth and OutHeight values.
                using (var photo = BitmapFactory.DecodeByteArray(image_data, 0, image_data.Length, options))
                {
                    // The power-of-two step comes first; the density ratio set below then trims
                    // the decoded size down to the bound.
                    options.InSampleSize = CalculateInSampleSize(options, max_width, max_height);
                    // InScaled lets the decoder apply the InTargetDensity / InDensity ratio.
                    // limit_by_height compares the aspect ratios by cross multiplying in long so
                    // large sizes cannot overflow int; for 3000x4000 in a 1000x1000 box, 4,000,000
                    // > 3,000,000, so height is the limit.
                    options.InScaled = true;
                    // The raw size of the limiting side stands in as the density, so
                    // InTargetDensity/InDensity acts as a plain ratio for that side.
                    bool limit_by_height = (long)options.OutHeight * max_width > (long)options.OutWidth * max_height;
                    options.InDensity = limit_by_height ? options.OutHeight : options.OutWidth;
                    // Scales the subsampled decode on top of the power-of-two step so the limiting
                    // side comes out at its bound, never above the raw size. Example: OutWidth
                    // 4000, max_width 1000, InSampleSize 4 gives density 4000 and target 4000, so
                    // the width after the 1/4 subsample is kept at 1000.
                    options.InTargetDensity = Math.Min(options.InDensity, (limit_by_height ? max_height : max_width) * options.InSampleSize);
                    options.InJustDecodeBounds = false;

                    // The second decode applies both the subsample and the density ratio.
                    using (var bmp = BitmapFactory.DecodeByteArray(image_data, 0, image_data.Length, options))
                    {
                        using (var ms = new MemoryStream())
                        {
                            // quality goes straight to the JPEG encoder.
                            bmp.Compress(Bitmap.CompressFormat.Jpeg, quality, ms);
                            ImageByte = ms.ToArray();
                        }
                    }
                }
            }
            return ImageByte;
        }

        /*Per_width and per_height are decimals (0.1 - 1.0), Sample size is calucated based on per_width
         * (because scaling is more generous height-wise). Apsect ratio is not maintained.
         * It should be noted that this method is best used for making an image bitmap (e.g. BitmapRendered objects)
         * not a display image (where the aspect ratio matters)*/
        public static byte[] DownSample(byte[] image_data, float per_width, float per_height, int quality)
        {
            // Returns JPEG bytes scaled by fractions of the original width; null or empty data
            // gives null.
            byte[] ImageByte = null;
            if (image_data != null && image_data.Length > 0)
            {
                var options = new BitmapFactory.Options();
                options.InJustDecodeBounds = true;

                using (var photo = BitmapFactory.DecodeByteArray(image_data, 0, image_data.Length, options))
                {
                    // Both required sizes are taken from OutWidth, scaled by per_width and
                    // per_height.
                    options.InSampleSize = CalculateInSampleSize(options, (int)(options.OutWidth * per_width), (int)(options.OutWidth * per_height));
                    options.InScaled = true;
                    // With density OutWidth and target OutWidth * per_width times the sample size,
                    // the decoded width ends near OutWidth * per_width. For example, width 2000
                    // with per_width 0.5 and sample 1 gives density 2000 and target 1000, so the
                    // width halves.
                    options.InDensity = options.OutWidth;
                    options.InTargetDensity = (int)(options.OutWidth * per_width) * options.InSampleSize;
                    options.InJustDecodeBounds = false;

                    using (var bmp = BitmapFactory.DecodeByteArray(image_data, 0, image_data.Length, options))
                    {
                        using (var ms = new MemoryStream())
                        {
                            bmp.Compress(Bitmap.CompressFormat.Jpeg, quality, ms);
                            ImageByte = ms.ToArray();
                        }
                    }
                }
            }
            return ImageByte;
        }

        /// <summary>
        /// Finds the largest power of two that keeps both sides at or above the requested size
        /// after subsampling. The bounds have to be positive, because the loop ends only when a
        /// halved side divided by the sample falls below its bound.
        /// </summary>
        private static int CalculateInSampleSize(BitmapFactory.Options options, int req_width, int req_height)
        {
            // Raw height and width of image
            var height = options.OutHeight;
            var width = options.OutWidth;
            int inSampleSize = 1;
            // An image already within both bounds returns 1, so it is decoded at full size.
            if (height > req_height || width > req_width)
            {
                var halfHeight = height / 2;
                var halfWidth = width / 2;
                // For 4000x3000 with bounds 1000x1000, the halves are 2000 and 1500. With sample 1
                // both pass, so the sample becomes 2; then 750 < 1000 stops the loop, and 2 is
                // returned.
                while ((halfHeight / inSampleSize) >= req_height && (halfWidth / inSampleSize) >= req_width)
                {
                    inSampleSize *= 2;
                }
            }
            return inSampleSize;
        }

        /// <summary>
        /// Reads the width and height without decoding pixels; null or empty data returns an
        /// ImageDimensions with its fields unset.
        /// </summary>
        public static ImageDimensions GetImageDimensions(byte[] image_data)
        {
            ImageDimensions dim = new ImageDimensions();
            if (image_data != null && image_data.Length > 0)
            {
                // The bounds-only decode result is ignored; only the option fields it fills are
                // used.
                var options = new BitmapFactory.Options { InJustDecodeBounds = true };
                BitmapFactory.DecodeByteArray(image_data, 0, image_data.Length, options);
                dim.Width = options.OutWidth;
                dim.Height = options.OutHeight;
            }
            return dim;
        }

        /// <summary>
        /// Decodes the bytes into an Android bitmap using default options, or returns null for null
        /// or empty data.
        /// </summary>
        public static Bitmap BytesToBitmap(byte[] image_data)
        {
            if (image_data != null && image_data.Length > 0)
            { 
                Bitmap map = BitmapFactory.DecodeByteArray(image_data, 0, image_data.Length);
                return map;
            }
            return null;
        }

        /// <summary>
        /// Like BytesToBitmap, but asks for a mutable bitmap so its pixels can be changed or drawn
        /// on.
        /// </summary>
        public static Bitmap BytesToBitmapMutable(byte[] image_data)
        {
            if (image_data != null && image_data.Length > 0)
            { 
                // InMutable makes the decoder allocate a bitmap that can be written to.
                var options = new BitmapFactory.Options {
                    InMutable = true
                };
                Bitmap map = BitmapFactory.DecodeByteArray(image_data, 0, image_data.Length, options);
                return map;
            }
            return null;
        }

        /// <summary>
        /// Makes a mutable copy of an existing bitmap by moving its pixels through a memory-mapped
        /// temporary file, so the old and new pixel buffers are not held in memory at once.
        /// </summary>
        public static Bitmap ConvertToMutable(Bitmap image)
        {
            try
            {
                // The temporary file sits in the app cache folder and is deleted at the end once
                // the pixels are copied back.
                var file = Java.IO.File.CreateTempFile("temp.tmp", null, Application.Context.CacheDir);
                var randomAccessFile = new RandomAccessFile(file, "rw");

                int width = image.Width;
                int height = image.Height;
                Bitmap.Config type = image.GetConfig();

                var channel = randomAccessFile.Channel;
                // The mapped region is RowBytes * height bytes, the full size of the pixel buffer,
                // so it holds every row including padding.
                var map = channel.Map(FileChannel.MapMode.ReadWrite, 0, image.RowBytes * height);
                image.CopyPixelsToBuffer(map);
                // The original is recycled before the new bitmap is allocated, so only the file
                // copy of the pixels exists at that moment.
                image.Recycle();
                GC.Collect();

                // CreateBitmap with width, height and config gives a blank mutable bitmap of the
                // same format, so the saved bytes fit it exactly.
                image = Bitmap.CreateBitmap(width, height, type);
                // CopyPixelsToBuffer moved the buffer position to the end; without resetting it to
                // 0 there would be nothing left to read back.
                map.Position(0);
                image.CopyPixelsFromBuffer(map);
                channel.Close();
                randomAccessFile.Close();

                file.Delete();
            }
            catch (Java.IO.FileNotFoundException)
            {
                
            }
            catch (Java.IO.IOException)
            {
                
            }
            return image;
        }

        /// <summary>
        /// Encodes an Android bitmap as JPEG at the given quality; a null bitmap gives null.
        /// </summary>
        public static byte[] BitmapToBytes(Bitmap image, int quality = 100)
        {
            byte[] ImageByte;
            if (image != null)
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    image.Compress(Bitmap.CompressFormat.Jpeg, quality, ms);
                    ImageByte = ms.ToArray();
                }
            }
            else
            {
                return null;
            }
            return ImageByte;
        }

        /// <summary>
        /// Encodes an SKBitmap as JPEG at the given quality; a null bitmap gives null, which is how
        /// failed decodes in the byte[] overloads pass through.
        /// </summary>
        public static byte[] BitmapToBytes(SKBitmap image, int quality = 100)
        {
            if (image != null)
            {
                // SKManagedWStream wraps the MemoryStream so Skia's encoder writes into it, and
                // the bytes are read back from the MemoryStream.
                using (MemoryStream ms = new MemoryStream())
                using (var dataStream = new SKManagedWStream(ms))
                {
                    image.Encode(dataStream, SKEncodedImageFormat.Jpeg, quality);
                    return ms.ToArray();
                }
            }
            return null;
        }
    }
}
