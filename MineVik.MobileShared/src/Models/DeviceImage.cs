namespace MineVik.MobileShared.Models
{
	/// <summary>
	/// An image taken or picked on the device: the encoded image, its file path and, when asked
	/// for, a smaller encoded copy.
	/// </summary>
	public class DeviceImage
	{
		public byte[] Data { get; set; }

		public string Path { get; set; }

		public byte[] ThumbnailData { get; set; }
	}
}
