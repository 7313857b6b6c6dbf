/*
 * A plain data holder that pairs a double confidence value with a byte array.
 */
using MineVik.MobileShared.Models;

namespace MineVik.MobileShared.Views
{
	public class CroppedFace
	{
		public double Confidence { get; set; }

		public byte[] FaceData { get; set; }
	}
}
