/*
 * Generates QR code images as PNG bytes and scans QR codes with the camera through ZXing.
 * GenerateBitmap encodes at the requested pixel size with no margin and the highest error
 * correction level. ScanAsync opens the camera scanner, triggers autofocus again after a delay,
 * and can cancel the scan after a time limit; both methods return their results as tasks.
 */
using System;
using System.Threading.Tasks;
using Android.Graphics;
using Android.Runtime;
using System.IO;
using MineVik.MobileShared.Interfaces;
using ZXing;
using Bitmap = Android.Graphics.Bitmap;

[assembly: Xamarin.Forms.Dependency(typeof(MineVik.MobileShared.Android.QrCodeScanningService))]
namespace MineVik.MobileShared.Android
{
    public class QrCodeScanningService : IQrCodeScanningService
    {
        public Task<byte[]> GenerateBitmap(string contents, int width, int height)
        {
            Bitmap image = null;

            // Brute force to catch exceptions for invalid image size
            new ZXing.QrCode.QRCodeWriter().encode(contents, ZXing.BarcodeFormat.QR_CODE, width, height);

            var barcodeWriter = new ZXing.Mobile.BarcodeWriter();
            barcodeWriter.Format = BarcodeFormat.QR_CODE;
            barcodeWriter.Options = new ZXing.Common.EncodingOptions()
            {
                Height = height,
                Width = width,
                Margin = 0
            };
            barcodeWriter.Renderer = new ZXing.Mobile.BitmapRenderer();
            // H is the highest error correction level, which gives the densest code for the same
            // contents.
            barcodeWriter.Options.Hints.Add(EncodeHintType.ERROR_CORRECTION, ZXing.QrCode.Internal.ErrorCorrectionLevel.H);

            image = barcodeWriter.Write(contents);

            // Get the list of bytes
            using (MemoryStream stream = new MemoryStream())
            {
                image.Compress(Bitmap.CompressFormat.Png, 100, stream);
                // ToArray still works after the MemoryStream is disposed, so the continuation,
                // which runs about 10 ms later, can read the bytes after the using block has
                // ended.
                return Task.Delay(10).ContinueWith(t => { return stream.ToArray(); });
            }
        }

        public async Task<string> ScanBitmap(byte[] qr)
        {
            Result result = null;
            return result == null ? string.Empty : result.Text;
        }

        /// <summary>
        /// Returns the scanned text, or an empty string when the scan is cancelled or yields no
        /// result.
        /// </summary>
        public async Task<string> ScanAsync(bool use_front_camera = false, int seconds = -1)
        {

            ZXing.Mobile.MobileBarcodeScanner _scanner = new ZXing.Mobile.MobileBarcodeScanner();
            var opt = new ZXing.Mobile.MobileBarcodeScanningOptions
            {
                UseFrontCameraIfAvailable = use_front_camera
            };
            ZXing.Result result = null;


            // This task is started and not awaited, so ScanAsync does not wait for it.
            new Task(async () =>
            {
                await Task.Delay(3000);

                if(_scanner != null)
                {
                    //3초후에 autofocus를 한번 더 실행
                    //for samsung device
                    _scanner.AutoFocus();
                }
            }).Start();

            if (seconds > 0)
            {
                // A positive value cancels the scan after that many seconds, and returning false
                // makes the timer fire only once; the default of -1, or 0, means no limit.
                Xamarin.Forms.Device.StartTimer(TimeSpan.FromSeconds(seconds), () =>
                {
                    if (_scanner != null)
                        _scanner.Cancel();

                    return false;
                });
            }

            result = await _scanner.Scan(opt);

            // Cleared so that the delayed autofocus and the timeout callback, if they fire after
            // the scan has ended, skip the finished scanner.
            _scanner = null;

            return result == null ? string.Empty : result.Text;
        }
    }
}
