// Stand-in for Android.Graphics (+ .Drawables) and Android.Media.ExifInterface of Mono.Android,
// done with SkiaSharp: bitmaps decode, scale, transform, draw and encode for real; drawables are
// plain holders of what was set on them (nothing is drawn on a screen).
using System;
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
	public struct Color
	{
		readonly uint _argb;
		public Color(int argb) { _argb = unchecked((uint)argb); }
		public Color(int r, int g, int b, int a = 255) { _argb = (uint)((a & 255) << 24 | (r & 255) << 16 | (g & 255) << 8 | (b & 255)); }

		public byte A => (byte)(_argb >> 24);
		public byte R => (byte)(_argb >> 16);
		public byte G => (byte)(_argb >> 8);
		public byte B => (byte)_argb;
		public int ToArgb() => unchecked((int)_argb);

		public static Color Transparent => new Color(0);
		public static Color Gray => new Color(unchecked((int)0xFF888888));
		public static Color White => new Color(-1);
		public static Color Black => new Color(unchecked((int)0xFF000000));

		public static Color ParseColor(string colorString)
		{
			var c = SKColor.Parse(colorString);
			return new Color(c.Red, c.Green, c.Blue, c.Alpha);
		}

		public static implicit operator int(Color c) => c.ToArgb();
		public static implicit operator Color(int argb) => new Color(argb);
		internal SKColor ToSK() => new SKColor(_argb);
	}

	public class Point : Java.Lang.Object
	{
		public int X, Y;
		public Point() { }
		public Point(int x, int y) { X = x; Y = y; }
	}

	public class PointF : Java.Lang.Object
	{
		public float X, Y;
		public PointF() { }
		public PointF(float x, float y) { X = x; Y = y; }
		public void Set(float x, float y) { X = x; Y = y; }
	}

	public class Rect : Java.Lang.Object
	{
		public int Left, Top, Right, Bottom;
		public Rect() { }
		public Rect(int left, int top, int right, int bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
		public Rect(Rect r) : this(r.Left, r.Top, r.Right, r.Bottom) { }
		public int Width() => Right - Left;
		public int Height() => Bottom - Top;
		internal SKRectI ToSK() => new SKRectI(Left, Top, Right, Bottom);

		public bool Intersect(int left, int top, int right, int bottom)
		{
			if (Left >= right || left >= Right || Top >= bottom || top >= Bottom) return false;
			Left = Math.Max(Left, left); Top = Math.Max(Top, top); Right = Math.Min(Right, right); Bottom = Math.Min(Bottom, bottom);
			return true;
		}
	}

	public class RectF : Java.Lang.Object
	{
		public float Left { get; set; }
		public float Top { get; set; }
		public float Right { get; set; }
		public float Bottom { get; set; }

		public RectF() { }
		public RectF(Rect r) { Left = r.Left; Top = r.Top; Right = r.Right; Bottom = r.Bottom; }
		public RectF(float left, float top, float right, float bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }

		public float Width() => Right - Left;
		public float Height() => Bottom - Top;
		public void Set(RectF src) { Left = src.Left; Top = src.Top; Right = src.Right; Bottom = src.Bottom; }
		public void Set(Rect src) { Left = src.Left; Top = src.Top; Right = src.Right; Bottom = src.Bottom; }

		public void Round(Rect dst)
		{
			dst.Left = (int)Math.Round(Left); dst.Top = (int)Math.Round(Top);
			dst.Right = (int)Math.Round(Right); dst.Bottom = (int)Math.Round(Bottom);
		}

		internal SKRect ToSK() => new SKRect(Left, Top, Right, Bottom);
		internal void From(SKRect r) { Left = r.Left; Top = r.Top; Right = r.Right; Bottom = r.Bottom; }
	}

	/// <summary>A 3x3 matrix with Android's pre/post order, kept as a SkiaSharp matrix.</summary>
	public class Matrix : Java.Lang.Object
	{
		public const int MscaleX = 0, MskewX = 1, MtransX = 2, MskewY = 3, MscaleY = 4, MtransY = 5;

		public enum ScaleToFit { Fill = 0, Start = 1, Center = 2, End = 3 }

		internal SKMatrix M = SKMatrix.Identity;

		public void Reset() => M = SKMatrix.Identity;
		public void Set(Matrix src) => M = src.M;
		public void SetScale(float sx, float sy) => M = SKMatrix.CreateScale(sx, sy);
		public void SetTranslate(float dx, float dy) => M = SKMatrix.CreateTranslation(dx, dy);
		public bool PreRotate(float degrees) { M = M.PreConcat(SKMatrix.CreateRotationDegrees(degrees)); return true; }
		public bool PostRotate(float degrees) { M = M.PostConcat(SKMatrix.CreateRotationDegrees(degrees)); return true; }
		public bool PostScale(float sx, float sy) { M = M.PostConcat(SKMatrix.CreateScale(sx, sy)); return true; }
		public bool PostScale(float sx, float sy, float px, float py) { M = M.PostConcat(SKMatrix.CreateScale(sx, sy, px, py)); return true; }
		public bool PostTranslate(float dx, float dy) { M = M.PostConcat(SKMatrix.CreateTranslation(dx, dy)); return true; }
		public void GetValues(float[] values) => Array.Copy(M.Values, values, 9);

		public bool Invert(Matrix inverse)
		{
			if (!M.TryInvert(out SKMatrix inv)) return false;
			inverse.M = inv;
			return true;
		}

		/// <summary>
		/// For a rotation by 90 degrees this returns false because skew is then nonzero, though
		/// Android returns true there since the rectangle stays a rectangle.
		/// </summary>
		public bool MapRect(RectF rect)
		{
			rect.From(M.MapRect(rect.ToSK()));
			return M.SkewX == 0 && M.SkewY == 0;
		}

		/// <summary>
		/// An empty src divides by zero here and still returns true, whereas Android returns false
		/// for an empty src.
		/// </summary>
		public bool SetRectToRect(RectF src, RectF dst, ScaleToFit stf)
		{
			float sx = dst.Width() / src.Width(), sy = dst.Height() / src.Height();
			if (stf != ScaleToFit.Fill) sx = sy = Math.Min(sx, sy);
			float tx = dst.Left - src.Left * sx, ty = dst.Top - src.Top * sy;
			if (stf == ScaleToFit.Center) { tx += (dst.Width() - src.Width() * sx) / 2; ty += (dst.Height() - src.Height() * sy) / 2; }
			else if (stf == ScaleToFit.End) { tx += dst.Width() - src.Width() * sx; ty += dst.Height() - src.Height() * sy; }
			M = new SKMatrix(sx, 0, tx, 0, sy, ty, 0, 0, 1);
			return true;
		}
	}

	public sealed class Bitmap : Java.Lang.Object
	{
		public enum CompressFormat { Jpeg = 0, Png = 1, Webp = 2 }

		public sealed class Config
		{
			public static readonly Config Argb8888 = new Config(SKColorType.Rgba8888);
			public static readonly Config Rgb565 = new Config(SKColorType.Rgb565);
			internal readonly SKColorType ColorType;
			Config(SKColorType colorType) { ColorType = colorType; }
		}

		internal SKBitmap SK;
		readonly Config _config;

		internal Bitmap(SKBitmap bitmap, Config config = null) { SK = bitmap; _config = config ?? Config.Argb8888; }

		public int Width => SK.Width;
		public int Height => SK.Height;
		public int RowBytes => SK.RowBytes;
		public bool IsRecycled => SK == null;
		public Config GetConfig() => _config;

		/// <summary>Frees the pixels. Disposing lets go of this handle only: a view given the bitmap keeps it, as on Android.</summary>
		public void Recycle() { SK?.Dispose(); SK = null; }

		public static Bitmap CreateBitmap(int width, int height, Config config) =>
			new Bitmap(new SKBitmap(new SKImageInfo(width, height, config.ColorType, SKAlphaType.Premul)), config);

		/// <summary>The given part of source, transformed by m; the result is the size of the transformed part.</summary>
		public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
		{
			var mapped = (m?.M ?? SKMatrix.Identity).MapRect(new SKRect(0, 0, width, height));
			var result = new SKBitmap((int)Math.Round(mapped.Width), (int)Math.Round(mapped.Height));
			using (var canvas = new SKCanvas(result))
			using (var paint = new SKPaint { FilterQuality = filter ? SKFilterQuality.Medium : SKFilterQuality.None })
			{
				canvas.Clear(SKColors.Transparent);
				canvas.Translate(-mapped.Left, -mapped.Top);
				canvas.Concat(ref (m ?? new Matrix()).M);
				canvas.DrawBitmap(source.SK, new SKRect(x, y, x + width, y + height), new SKRect(0, 0, width, height), paint);
			}
			return new Bitmap(result, source._config);
		}

		public bool Compress(CompressFormat format, int quality, Stream stream)
		{
			var skFormat = format == CompressFormat.Png ? SKEncodedImageFormat.Png : format == CompressFormat.Webp ? SKEncodedImageFormat.Webp : SKEncodedImageFormat.Jpeg;
			using (var image = SKImage.FromBitmap(SK))
			using (var data = image.Encode(skFormat, quality))
			{
				if (data == null) return false;
				data.SaveTo(stream);
				return true;
			}
		}

		public void CopyPixelsToBuffer(Java.Nio.Buffer dst) => ((Java.Nio.ByteBuffer)dst).Put(SK.Bytes);

		public void CopyPixelsFromBuffer(Java.Nio.Buffer src)
		{
			var bytes = new byte[SK.ByteCount];
			((Java.Nio.ByteBuffer)src).Get(bytes);
			System.Runtime.InteropServices.Marshal.Copy(bytes, 0, SK.GetPixels(), bytes.Length);
			SK.NotifyPixelsChanged();
		}
	}

	public static class BitmapFactory
	{
		public class Options : Java.Lang.Object
		{
			public bool InJustDecodeBounds { get; set; }
			public bool InMutable { get; set; }
			public int InSampleSize { get; set; }
			public bool InScaled { get; set; } = true;
			public int InDensity { get; set; }
			public int InTargetDensity { get; set; }
			public int OutWidth { get; set; }
			public int OutHeight { get; set; }
		}

		/// <summary>
		/// Decodes as Android does: the sample size (rounded down to a power of two) divides the
		/// size, then a density pair scales it; with InJustDecodeBounds only the size is read.
		/// </summary>
		static Bitmap Decode(byte[] data, Options opts)
		{
			using (var codec = SKCodec.Create(new SKMemoryStream(data)))
			{
				if (codec == null)
				{
					if (opts != null) { opts.OutWidth = -1; opts.OutHeight = -1; }
					return null;
				}
				if (opts != null) { opts.OutWidth = codec.Info.Width; opts.OutHeight = codec.Info.Height; }
				if (opts?.InJustDecodeBounds == true) return null;

				var bitmap = SKBitmap.Decode(codec);
				int sample = 1;
				while (sample * 2 <= (opts?.InSampleSize ?? 1)) sample *= 2;
				double w = (bitmap.Width + sample - 1) / sample, h = (bitmap.Height + sample - 1) / sample;
				if (opts != null && opts.InScaled && opts.InDensity != 0 && opts.InTargetDensity != 0 && opts.InDensity != opts.InTargetDensity)
				{
					w = (int)(w * opts.InTargetDensity / opts.InDensity + 0.5);
					h = (int)(h * opts.InTargetDensity / opts.InDensity + 0.5);
				}
				if (w != bitmap.Width || h != bitmap.Height)
				{
					var scaled = bitmap.Resize(new SKImageInfo(Math.Max((int)w, 1), Math.Max((int)h, 1)), SKFilterQuality.Medium);
					bitmap.Dispose();
					bitmap = scaled;
				}
				return new Bitmap(bitmap);
			}
		}

		public static Bitmap DecodeByteArray(byte[] data, int offset, int length) => DecodeByteArray(data, offset, length, null);

		public static Bitmap DecodeByteArray(byte[] data, int offset, int length, Options opts)
		{
			var bytes = new byte[length];
			Array.Copy(data, offset, bytes, 0, length);
			return Decode(bytes, opts);
		}

		public static Bitmap DecodeFile(string pathName) => DecodeFile(pathName, null);
		public static Bitmap DecodeFile(string pathName, Options opts) => File.Exists(pathName) ? Decode(File.ReadAllBytes(pathName), opts) : null;
		public static Bitmap DecodeStream(Stream stream) => DecodeStream(stream, null, null);

		public static Bitmap DecodeStream(Stream stream, Rect outPadding, Options opts)
		{
			using (var ms = new MemoryStream())
			{
				stream.CopyTo(ms);
				return Decode(ms.ToArray(), opts);
			}
		}
	}

	public enum TypefaceStyle { Normal = 0, Bold = 1, Italic = 2, BoldItalic = 3 }

	public class Typeface : Java.Lang.Object
	{
		internal SKTypeface SK;
		Typeface(SKTypeface typeface) { SK = typeface; }

		public static Typeface Default => new Typeface(SKTypeface.Default);

		public static Typeface Create(string familyName, TypefaceStyle style)
		{
			var weight = (style & TypefaceStyle.Bold) != 0 ? SKFontStyleWeight.Bold : SKFontStyleWeight.Normal;
			var slant = (style & TypefaceStyle.Italic) != 0 ? SKFontStyleSlant.Italic : SKFontStyleSlant.Upright;
			return new Typeface(SKTypeface.FromFamilyName(familyName, weight, SKFontStyleWidth.Normal, slant) ?? SKTypeface.Default);
		}
	}

	[Flags]
	public enum PaintFlags { AntiAlias = 1, UnderlineText = 8, StrikeThruText = 16 }

	public class Shader : Java.Lang.Object
	{
		public enum TileMode { Clamp = 0, Repeat = 1, Mirror = 2 }
		internal SKShader SK;
	}

	public class LinearGradient : Shader
	{
		public LinearGradient(float x0, float y0, float x1, float y1, Color color0, Color color1, TileMode tile)
		{
			SK = SKShader.CreateLinearGradient(new SKPoint(x0, y0), new SKPoint(x1, y1), new[] { color0.ToSK(), color1.ToSK() }, null,
				tile == TileMode.Mirror ? SKShaderTileMode.Mirror : tile == TileMode.Repeat ? SKShaderTileMode.Repeat : SKShaderTileMode.Clamp);
		}
	}

	public static class PorterDuff
	{
		public enum Mode { Clear = 0, Src = 1, SrcIn = 5, SrcOver = 3 }
	}

	public class Xfermode : Java.Lang.Object
	{
		internal SKBlendMode Blend;
	}

	public class PorterDuffXfermode : Xfermode
	{
		public PorterDuffXfermode(PorterDuff.Mode mode)
		{
			Blend = mode == PorterDuff.Mode.SrcIn ? SKBlendMode.SrcIn : mode == PorterDuff.Mode.Clear ? SKBlendMode.Clear : mode == PorterDuff.Mode.Src ? SKBlendMode.Src : SKBlendMode.SrcOver;
		}
	}

	public class Paint : Java.Lang.Object
	{
		internal readonly SKPaint SK = new SKPaint();
		Color _color = Color.Black;

		public Paint() { SK.Color = SKColors.Black; }

		public Color Color { get => _color; set { _color = value; SK.Color = value.ToSK(); } }
		public bool AntiAlias { get => SK.IsAntialias; set => SK.IsAntialias = value; }
		public bool Dither { get => SK.IsDither; set => SK.IsDither = value; }
		public float TextSize { get => SK.TextSize; set => SK.TextSize = value; }
		public bool StrikeThruText { get; set; }
		public bool UnderlineText { get; set; }

		public float StrokeWidth { get => SK.StrokeWidth; set => SK.StrokeWidth = value; }

		public enum Style { Fill = 0, Stroke = 1 }

		public void SetARGB(int a, int r, int g, int b) => Color = new Color(r, g, b, a);
		public void SetStyle(Style style) => SK.Style = style == Style.Stroke ? SKPaintStyle.Stroke : SKPaintStyle.Fill;
		public Shader SetShader(Shader shader) { SK.Shader = shader?.SK; return shader; }
		public Typeface SetTypeface(Typeface typeface) { SK.Typeface = typeface?.SK; return typeface; }
		public Xfermode SetXfermode(Xfermode xfermode) { SK.BlendMode = xfermode?.Blend ?? SKBlendMode.SrcOver; return xfermode; }
	}

	public class Path : Java.Lang.Object
	{
		internal readonly SKPath SK = new SKPath();
		public void MoveTo(float x, float y) => SK.MoveTo(x, y);
		public void LineTo(float x, float y) => SK.LineTo(x, y);
		public void Close() => SK.Close();
	}

	public class Canvas : Java.Lang.Object
	{
		readonly SKCanvas _canvas;

		/// <summary>
		/// Any bitmap is taken, including a decoded one loaded without InMutable, which Android
		/// refuses with IllegalStateException because it is immutable.
		/// </summary>
		public Canvas(Bitmap bitmap) { _canvas = new SKCanvas(bitmap.SK); }

		public void DrawARGB(int a, int r, int g, int b) => _canvas.DrawColor(new SKColor((byte)r, (byte)g, (byte)b, (byte)a), SKBlendMode.SrcOver);
		public void DrawPaint(Paint paint) => _canvas.DrawPaint(paint.SK);
		public void DrawBitmap(Bitmap bitmap, float left, float top, Paint paint) => _canvas.DrawBitmap(bitmap.SK, left, top, paint?.SK);
		public void DrawBitmap(Bitmap bitmap, Rect src, Rect dst, Paint paint) => _canvas.DrawBitmap(bitmap.SK, src?.ToSK() ?? bitmap.SK.Info.Rect, dst.ToSK(), paint?.SK);
		public void DrawOval(RectF oval, Paint paint) => _canvas.DrawOval(oval.ToSK(), paint.SK);
		public void DrawPath(Path path, Paint paint) => _canvas.DrawPath(path.SK, paint.SK);
		public void DrawRoundRect(RectF rect, float rx, float ry, Paint paint) => _canvas.DrawRoundRect(rect.ToSK(), rx, ry, paint.SK);

		public void DrawText(string text, float x, float y, Paint paint)
		{
			_canvas.DrawText(text, x, y, paint.SK);
			float width = paint.SK.MeasureText(text), thickness = Math.Max(1, paint.TextSize / 18);
			if (paint.UnderlineText) _canvas.DrawRect(x, y + thickness, width, thickness, paint.SK);
			if (paint.StrikeThruText) _canvas.DrawRect(x, y - paint.TextSize / 3, width, thickness, paint.SK);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing) _canvas.Dispose();
			base.Dispose(disposing);
		}
	}

	public enum ImageFormatType { Unknown = 0, Nv16 = 16, Nv21 = 17, Yuy2 = 20, Jpeg = 256 }

	/// <summary>A camera preview frame; its luma plane is encoded (as a grey image).</summary>
	public class YuvImage : Java.Lang.Object
	{
		readonly byte[] _data;
		readonly int _width, _height;

		/// <summary>
		/// The format and strides are ignored: the first width × height bytes are always taken as a
		/// tightly packed luma plane.
		/// </summary>
		public YuvImage(byte[] yuv, ImageFormatType format, int width, int height, int[] strides) { _data = yuv; _width = width; _height = height; }

		public bool CompressToJpeg(Rect rectangle, int quality, Stream stream)
		{
			using (var bitmap = new SKBitmap(new SKImageInfo(_width, _height, SKColorType.Gray8)))
			{
				System.Runtime.InteropServices.Marshal.Copy(_data, 0, bitmap.GetPixels(), _width * _height);
				using (var part = new SKBitmap(rectangle.Width(), rectangle.Height(), SKColorType.Gray8, SKAlphaType.Opaque))
				{
					bitmap.ExtractSubset(part, rectangle.ToSK());
					using (var data = SKImage.FromBitmap(part).Encode(SKEncodedImageFormat.Jpeg, quality)) data.SaveTo(stream);
				}
			}
			return true;
		}
	}

	public class SurfaceTexture : Java.Lang.Object
	{
		public int Width { get; private set; }
		public int Height { get; private set; }
		public void SetDefaultBufferSize(int width, int height) { Width = width; Height = height; }
	}
}

namespace Android.Graphics.Drawables
{
	public class Drawable : Java.Lang.Object
	{
		internal int ResourceId;
		internal Color? ColorFilter;
		internal Android.Content.Res.ColorStateList TintList;
		/// <summary>
		/// The mode is dropped and only the color is kept, unlike Android, where the mode decides
		/// how the color is blended.
		/// </summary>
		public void SetColorFilter(Color color, PorterDuff.Mode mode) => ColorFilter = color;
	}

	public class ColorDrawable : Drawable
	{
		public ColorDrawable(Color color) { Color = color; }
		public Color Color { get; }
	}

	public enum ShapeType { Rectangle = 0, Oval = 1, Line = 2, Ring = 3 }

	public class GradientDrawable : Drawable
	{
		internal Color Color, StrokeColor;
		internal int StrokeWidth;
		internal float CornerRadius;
		internal ShapeType Shape;

		public void SetColor(int argb) => Color = argb;
		public void SetCornerRadius(float radius) => CornerRadius = radius;
		public void SetShape(ShapeType shape) => Shape = shape;
		public void SetStroke(int width, Color color) { StrokeWidth = width; StrokeColor = color; }
	}

	public class StateListDrawable : Drawable
	{
		internal readonly System.Collections.Generic.List<(int[] States, Drawable Drawable)> States = new System.Collections.Generic.List<(int[], Drawable)>();
		public void AddState(int[] stateSet, Drawable drawable) => States.Add((stateSet, drawable));
	}

	public class BitmapDrawable : Drawable
	{
		public BitmapDrawable(Bitmap bitmap) { Bitmap = bitmap; }
		public Bitmap Bitmap { get; }
	}

	public class AnimationDrawable : Drawable
	{
		public bool IsRunning { get; private set; }
		public void Start() => IsRunning = true;
		public void Stop() => IsRunning = false;
	}
}

namespace Android.Media
{
	public enum Orientation { Undefined = 0, Normal = 1, FlipHorizontal = 2, Rotate180 = 3, FlipVertical = 4, Transpose = 5, Rotate90 = 6, Transverse = 7, Rotate270 = 8 }

	/// <summary>Reads the orientation tag of a JPEG file.</summary>
	public class ExifInterface : Java.Lang.Object
	{
		public const string TagOrientation = "Orientation";
		readonly int _orientation;

		/// <summary>
		/// A missing or unreadable file gives orientation 0 here, so every lookup gives the
		/// default, whereas Android's constructor throws an IOException.
		/// </summary>
		public ExifInterface(string filename)
		{
			using (var codec = SKCodec.Create(filename))
				_orientation = codec == null ? 0 : (int)codec.EncodedOrigin;
		}

		/// <summary>
		/// Only the orientation tag is read, and any other tag gives defaultValue. A readable image
		/// with no orientation data reports 1 (Normal) here, where Android returns defaultValue for
		/// the missing tag.
		/// </summary>
		public int GetAttributeInt(string tag, int defaultValue) => tag == TagOrientation && _orientation != 0 ? _orientation : defaultValue;
	}
}
