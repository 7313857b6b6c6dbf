/*
 * Contract for sharing a file by path or an image from bytes.
 */
namespace MineVik.MobileShared.Interfaces
{
	public interface IShare
	{
		void ShareFileFromPath(string path);
		void ShareImageFromBytes(byte[] data);
	}
}
