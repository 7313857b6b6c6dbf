using System;
using System.IO;
using SkiaSharp;
using ZXing;
using ZXing.QrCode;

namespace MineVik.Tests.Harness
{
    /// <summary>
    /// What the device's camera sees: the Android stand-in's scanner reads the pictures in the
    /// folder ANDROID_CAMERA_DIR (set here, one fresh folder for the run).
    /// </summary>
    public static class Camera
    {
        static readonly string Folder = Path.Combine(Path.GetTempPath(), "minevik-camera-" + Guid.NewGuid().ToString("N"));

        static Camera()
        {
            Directory.CreateDirectory(Folder);
            Environment.SetEnvironmentVariable("ANDROID_CAMERA_DIR", Folder);
        }

        /// <summary>Holds a QR code of the text (drawn with ZXing.Net's writer) up to the camera.</summary>
        public static void ShowQrCode(string text)
        {
            var matrix = new QRCodeWriter().encode(text, BarcodeFormat.QR_CODE, 300, 300);
            using var bitmap = new SKBitmap(matrix.Width, matrix.Height);
            for (int y = 0; y < matrix.Height; y++)
                for (int x = 0; x < matrix.Width; x++)
                    bitmap.SetPixel(x, y, matrix[x, y] ? SKColors.Black : SKColors.White);
            File.WriteAllBytes(Path.Combine(Folder, "qr.png"), bitmap.Encode(SKEncodedImageFormat.Png, 100).ToArray());
        }

        /// <summary>Nothing in front of the camera any more.</summary>
        public static void Clear()
        {
            foreach (string file in Directory.GetFiles(Folder))
                File.Delete(file);
        }
    }
}
