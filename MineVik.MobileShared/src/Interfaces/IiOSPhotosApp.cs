
/*
 * Pairs Enabled and permission checks with a call taking an image URL and album name.
 */
namespace MineVik.MobileShared.Interfaces
{
	public interface IiOSPhotosApp
	{
		bool Enabled();
		bool RequestPermission ();
		void AddImageUrlToPhotosAlbum(string image_url, string album_name);
	}
}
