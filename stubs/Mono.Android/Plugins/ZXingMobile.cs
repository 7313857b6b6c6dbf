// Stand-in for ZXing.Net.Mobile on Android (ZXing.Mobile), done with ZXing.Net: the barcode writer
// renders codes into bitmaps, and the scanner decodes what its camera sees. This machine has no
// camera; the scanner's camera is a folder of pictures (ANDROID_CAMERA_DIR, else the shared
// storage's DCIM/Camera): it scans the pictures there until one holds a code or the scan is
// canceled.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SkiaSharp;
using ZXing.Common;
using ZXing.Rendering;

namespace ZXing.Mobile
{
	public class BitmapRenderer : IBarcodeRenderer<Android.Graphics.Bitmap>
	{
		public Android.Graphics.Bitmap Render(BitMatrix matrix, BarcodeFormat format, string content) => Render(matrix, format, content, null);

		public Android.Graphics.Bitmap Render(BitMatrix matrix, BarcodeFormat format, string content, EncodingOptions options)
		{
			var bitmap = Android.Graphics.Bitmap.CreateBitmap(matrix.Width, matrix.Height, Android.Graphics.Bitmap.Config.Argb8888);
			for (int y = 0; y < matrix.Height; y++)
				for (int x = 0; x < matrix.Width; x++)
					bitmap.SK.SetPixel(x, y, matrix[x, y] ? SKColors.Black : SKColors.White);
			return bitmap;
		}
	}

	public class BarcodeWriter : BarcodeWriter<Android.Graphics.Bitmap>
	{
		public BarcodeWriter() { Renderer = new BitmapRenderer(); }
	}

	public class MobileBarcodeScanningOptions
	{
		public bool UseFrontCameraIfAvailable { get; set; }
		public bool TryHarder { get; set; } = true;
	}

	public class MobileBarcodeScanner
	{
		CancellationTokenSource _cancel;

		public static void Initialize(Android.App.Application app) { }

		internal static string CameraDir =>
			Environment.GetEnvironmentVariable("ANDROID_CAMERA_DIR")
				?? Path.Combine(Android.OS.Environment.ExternalStorageDirectory.Path, "DCIM", "Camera");

		public async Task<Result> Scan(MobileBarcodeScanningOptions options)
		{
			_cancel = new CancellationTokenSource();
			var reader = new BarcodeReaderGeneric { AutoRotate = true, Options = { TryHarder = options?.TryHarder ?? true } };
			Console.WriteLine("ACTIVITY ZxingActivity");
			while (!_cancel.IsCancellationRequested)
			{
				if (Directory.Exists(CameraDir))
					foreach (var file in Directory.GetFiles(CameraDir).OrderBy(f => f))
					{
						using (var bitmap = SKBitmap.Decode(file))
						{
							if (bitmap == null) continue;
							var result = reader.Decode(Pixels(bitmap), bitmap.Width, bitmap.Height, RGBLuminanceSource.BitmapFormat.RGBA32);
							if (result != null) return result;
						}
					}
				try { await Task.Delay(500, _cancel.Token); } catch (TaskCanceledException) { }
			}
			return null;
		}

		static byte[] Pixels(SKBitmap bitmap)
		{
			using (var copy = bitmap.Copy(SKColorType.Rgba8888))
			{
				var pixels = new byte[copy.ByteCount];
				System.Runtime.InteropServices.Marshal.Copy(copy.GetPixels(), pixels, 0, pixels.Length);
				return pixels;
			}
		}

		public void Cancel() => _cancel?.Cancel();
		public void AutoFocus() { }
	}
}
