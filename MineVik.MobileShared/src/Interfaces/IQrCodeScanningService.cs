/*
 * QR contract: render contents to bitmap bytes, decode bitmap bytes, or scan live; the live scan
 * defaults to the rear camera and seconds -1.
 */
using System.Threading.Tasks;
namespace MineVik.MobileShared.Interfaces
{
	public interface IQrCodeScanningService
	{
		Task<byte[]> GenerateBitmap (string contents, int width, int height);
		Task<string> ScanBitmap (byte[] qr);

		Task<string> ScanAsync (bool use_front_camera = false, int seconds = -1);
	}
}
