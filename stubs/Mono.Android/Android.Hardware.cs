// Stand-in for Android.Hardware.Camera (the legacy camera API) of Mono.Android, Google Play
// services' barcode detector (Android.Gms.Vision) and Firebase messaging. This machine has no
// camera; the camera sees the folder of pictures the ZXing scanner stand-in reads
// (MobileBarcodeScanner.CameraDir): while it holds no picture Camera.Open fails as it does on a device
// whose camera cannot be reached, else a picture taken is its oldest picture, as JPEG. The
// barcode detector decodes QR codes for real with ZXing.Net. No Play services run here, so there is no
// push token; a message can still be handed to a messaging service.
using System;
using System.Collections.Generic;
using Android.Graphics;

namespace Android.Hardware
{
	public enum CameraFacing { Back = 0, Front = 1 }

	public class Camera : Java.Lang.Object
	{
		readonly string _picture;
		readonly Parameters _parameters = new Parameters();

		Camera(string picture)
		{
			_picture = picture;
			using (var codec = SkiaSharp.SKCodec.Create(picture))
				_parameters.Sizes.Add(new Size(codec.Info.Width, codec.Info.Height));
		}

		static string Picture()
		{
			string folder = ZXing.Mobile.MobileBarcodeScanner.CameraDir;
			if (!System.IO.Directory.Exists(folder)) return null;
			foreach (var file in System.Linq.Enumerable.OrderBy(System.IO.Directory.GetFiles(folder), System.IO.File.GetLastWriteTimeUtc))
				using (var codec = SkiaSharp.SKCodec.Create(file))
					if (codec != null) return file;
			return null;
		}

		public static int NumberOfCameras => Picture() == null ? 0 : 1;

		public static Camera Open(int cameraId) =>
			Picture() is string picture ? new Camera(picture) : throw new Java.Lang.RuntimeException("Fail to connect to camera service");

		/// <summary>
		/// The callback is never called, whereas on Android it gets OnAutoFocus once focusing ends,
		/// so code that waits for it waits forever here.
		/// </summary>
		public void AutoFocus(IAutoFocusCallback cb) { }
		public void CancelAutoFocus() { }
		public bool EnableShutterSound(bool enabled) => false;
		/// <summary>
		/// The same object comes back on each call, so edits to it hold even though SetParameters
		/// ignores its argument. Android returns a fresh copy and applies changes only through
		/// SetParameters.
		/// </summary>
		public Parameters GetParameters() => _parameters;
		public void SetParameters(Parameters parameters) { }
		public void Release() { }
		public void SetDisplayOrientation(int degrees) { }
		public void SetFaceDetectionListener(IFaceDetectionListener listener) { }
		public void SetOneShotPreviewCallback(IPreviewCallback cb) { }
		/// <summary>
		/// No preview frames reach either preview callback, unlike Android once the preview runs.
		/// </summary>
		public void SetPreviewCallback(IPreviewCallback cb) { }
		public void SetPreviewTexture(SurfaceTexture surfaceTexture) { }
		public void StartFaceDetection() { }
		public void StopFaceDetection() { }
		public void StartPreview() { }
		public void StopPreview() { }
		public void TakePicture(IShutterCallback shutter, IPictureCallback raw, IPictureCallback jpeg)
		{
			shutter?.OnShutter();
			using (var bitmap = SkiaSharp.SKBitmap.Decode(Picture() ?? _picture))
			using (var data = bitmap.Encode(SkiaSharp.SKEncodedImageFormat.Jpeg, 95))
				jpeg?.OnPictureTaken(data.ToArray(), this);
		}

		public interface IAutoFocusCallback { void OnAutoFocus(bool success, Camera camera); }
		public interface IFaceDetectionListener { void OnFaceDetection(Face[] faces, Camera camera); }
		public interface IPictureCallback { void OnPictureTaken(byte[] data, Camera camera); }
		public interface IPreviewCallback { void OnPreviewFrame(byte[] data, Camera camera); }
		public interface IShutterCallback { void OnShutter(); }

		public class Area : Java.Lang.Object
		{
			public Area(Rect rect, int weight) { Rect = rect; Weight = weight; }
			public Rect Rect { get; set; }
			public int Weight { get; set; }
		}

		public class Face : Java.Lang.Object
		{
			public Rect Rect { get; set; }
			public int Score { get; set; }
		}

		public class Size : Java.Lang.Object
		{
			public Size(int width, int height) { Width = width; Height = height; }
			public int Width { get; }
			public int Height { get; }
		}

		public class Parameters : Java.Lang.Object
		{
			public const string FlashModeOff = "off";
			public const string FlashModeOn = "on";
			public const string FocusModeAuto = "auto";
			public const string FocusModeContinuousPicture = "continuous-picture";

			public string FlashMode { get; set; }
			public string FocusMode { get; set; }
			public IList<Area> FocusAreas { get; set; }
			public IList<Area> MeteringAreas { get; set; }
			public bool IsZoomSupported => false;
			public int Zoom { get; set; }
			public int MaxZoom => 0;
			public int MaxNumDetectedFaces => 0;
			public int MaxNumMeteringAreas => 0;
			public ImageFormatType PreviewFormat => ImageFormatType.Nv21;
			public Size PreviewSize { get; private set; } = new Size(0, 0);
			public Size PictureSize { get; private set; } = new Size(0, 0);
			/// <summary>
			/// This is an empty list, where Android returns null for a camera with no flash
			/// settings.
			/// </summary>
			public IList<string> SupportedFlashModes => new List<string>();
			public IList<string> SupportedFocusModes => new List<string>();
			internal readonly List<Size> Sizes = new List<Size>();
			public IList<Size> SupportedPictureSizes => Sizes;
			public IList<Size> SupportedPreviewSizes => Sizes;
			public void SetPictureSize(int width, int height) => PictureSize = new Size(width, height);
			public void SetPreviewSize(int width, int height) => PreviewSize = new Size(width, height);
		}
	}
}

namespace Java.Lang
{
	public class RuntimeException : Throwable
	{
		public RuntimeException(string message) : base(message) { }
	}
}

namespace Android.Gms.Vision
{
	public class Frame : Java.Lang.Object
	{
		internal Bitmap Bitmap;

		public class Builder : Java.Lang.Object
		{
			readonly Frame _frame = new Frame();
			public Builder SetBitmap(Bitmap image) { _frame.Bitmap = image; return this; }
			public Frame Build() => _frame;
		}
	}
}

namespace Android.Gms.Vision.Barcodes
{
	[Flags]
	public enum BarcodeFormat { AllFormats = 0, QrCode = 256 }

	public class Barcode : Java.Lang.Object
	{
		public string RawValue { get; internal set; }
	}

	/// <summary>Finds QR codes in a frame's bitmap with ZXing.Net.</summary>
	public class BarcodeDetector : Java.Lang.Object
	{
		BarcodeDetector() { }

		public bool IsOperational => true;

		public Android.Util.SparseArray Detect(Frame frame)
		{
			var result = new Android.Util.SparseArray();
			var bitmap = frame.Bitmap?.SK;
			if (bitmap == null) return result;
			var pixels = new byte[bitmap.Width * bitmap.Height * 4];
			using (var copy = bitmap.Copy(SkiaSharp.SKColorType.Rgba8888))
				System.Runtime.InteropServices.Marshal.Copy(copy.GetPixels(), pixels, 0, pixels.Length);
			var source = new ZXing.RGBLuminanceSource(pixels, bitmap.Width, bitmap.Height, ZXing.RGBLuminanceSource.BitmapFormat.RGBA32);
			var reader = new ZXing.BarcodeReaderGeneric { AutoRotate = true, Options = { TryHarder = true, PossibleFormats = new[] { ZXing.BarcodeFormat.QR_CODE } } };
			var decoded = reader.Decode(source);
			if (decoded != null) result.Append(0, new Barcode { RawValue = decoded.Text });
			return result;
		}

		public class Builder : Java.Lang.Object
		{
			public Builder(Android.Content.Context context) { }
			/// <summary>
			/// The formats are ignored: only QR codes are sought, and Detect returns at most one,
			/// under key 0.
			/// </summary>
			public Builder SetBarcodeFormats(BarcodeFormat formats) => this;
			public BarcodeDetector Build() => new BarcodeDetector();
		}
	}
}

namespace Firebase.Iid
{
	public class FirebaseInstanceId : Java.Lang.Object
	{
		public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();
		/// <summary>No Play services here: no token is issued.</summary>
		public string Token => null;
	}

	public class FirebaseInstanceIdService : Android.App.Service
	{
		public virtual void OnTokenRefresh() { }
	}
}

namespace Firebase.Messaging
{
	public class RemoteMessage : Java.Lang.Object
	{
		readonly Notification _notification;

		public RemoteMessage(string from, IDictionary<string, string> data, string title = null, string body = null)
		{
			From = from;
			Data = data ?? new Dictionary<string, string>();
			if (title != null || body != null) _notification = new Notification(title, body);
		}

		public string From { get; }
		public IDictionary<string, string> Data { get; }
		public Notification GetNotification() => _notification;

		public class Notification : Java.Lang.Object
		{
			public Notification(string title, string body) { Title = title; Body = body; }
			public string Title { get; }
			public string Body { get; }
		}
	}

	public class FirebaseMessagingService : Android.App.Service
	{
		public virtual void OnMessageReceived(RemoteMessage message) { }
		public virtual void OnNewToken(string token) { }
		public virtual void OnDeletedMessages() { }
	}
}
