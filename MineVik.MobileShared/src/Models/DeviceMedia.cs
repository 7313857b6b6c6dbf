namespace MineVik.MobileShared.Models
{
	/// <summary>
	/// A file picked on the device: its content and its file name or path.
	/// </summary>
	public class DeviceMedia
	{
		public byte[] Data { get; set; }

		public string Path { get; set; }
	}
}
