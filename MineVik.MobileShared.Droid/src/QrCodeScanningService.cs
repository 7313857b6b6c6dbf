/*
 * Produces QR code images as PNG bytes and reads QR codes through the camera using
 * ZXing.Net.Mobile, as the Android IQrCodeScanningService. GenerateBitmap renders an Android
 * Bitmap with no margin and high error correction, then compresses it to PNG. ScanAsync opens a
 * camera scan and starts a background autofocus nudge after three seconds. When a timeout is
 * given, it also arms a one-shot timer that cancels the scan. It returns the decoded text, or an
 * empty string.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Widget;
using MineVik.MobileShared.Interfaces;
using ZXing;
using ZXing.Common;
using ZXing.Mobile;
using ZXing.QrCode;
using Encoder = ZXing.QrCode.Internal.Encoder;

namespace MineVik.MobileShared.Droid
{
    public class QrCodeScanningService : IQrCodeScanningService
    {
        public Task<byte[]> GenerateBitmap(string contents, int width, int height)
        {
            Bitmap bitmap = null;

            QRCodeWriter writer = new QRCodeWriter();
            var bitMatrix = writer.encode(contents, ZXing.BarcodeFormat.QR_CODE, width, height);


            // Output size comes from Options; Margin 0 lets the code fill the whole image with no
            // quiet zone around it.
            var writershit = new BarcodeWriter
            {
                Format = ZXing.BarcodeFormat.QR_CODE,
                Options = new ZXing.Common.EncodingOptions
                {
                    Height = height,
                    Width = width,
                    Margin = 0
                },
                Renderer = new ZXing.Mobile.BitmapRenderer(),
            };

            // Level H lets a code still be read with roughly 30% of it damaged, at the cost of
            // denser modules.
            writershit.Options.Hints.Add(ZXing.EncodeHintType.ERROR_CORRECTION, ZXing.QrCode.Internal.ErrorCorrectionLevel.H);

            bitmap = writershit.Write(contents);

            using (var memory = new System.IO.MemoryStream())
            {
                // PNG is lossless, so Android ignores the quality argument of 100.
                bitmap.Compress(Bitmap.CompressFormat.Png, 100, memory);
                // The continuation reads the bytes after the using block has disposed the stream,
                // which works because MemoryStream.ToArray remains valid after disposal.
                return Task.Delay(10).ContinueWith(t => memory.ToArray());
            }
        }

        public async Task<string> ScanBitmap(byte[] qr)
        {
            Result result = null;

            return result == null ? string.Empty : result.Text;
        }

        public async Task<string> ScanAsync(bool use_front_camera = false, int seconds = -1)
        {
            MobileBarcodeScanner scanner = new MobileBarcodeScanner();

            MobileBarcodeScanningOptions options = new MobileBarcodeScanningOptions()
            {
                UseFrontCameraIfAvailable = use_front_camera,
            };


            Result result = null;

            // This runs apart from the scan; after three seconds it calls AutoFocus only if the
            // scanner has not yet been cleared.
            var t = new Task(async () =>
            {
                await Task.Delay(3000);

                if (scanner != null)
                    scanner.AutoFocus();
            });

            t.Start();

            // With the default of -1 or any value of 0 or less, no timeout is set and the scan
            // waits for a code or for the user.
            if (seconds > 0)
            {
                Xamarin.Forms.Device.StartTimer(TimeSpan.FromSeconds(seconds), () =>
                {
                    if (scanner != null)
                        scanner.Cancel();
                    
                    // Returning false stops the timer after its first firing.
                    return false;
                });
            }

            result = await scanner.Scan(options);

            // Clearing the reference makes any later autofocus or timer callback skip its call.
            scanner = null;

            return result == null ? string.Empty : result.Text;
        }
    }
}
