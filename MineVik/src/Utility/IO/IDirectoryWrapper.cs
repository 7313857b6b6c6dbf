/*
 * Directory checks, creation, deletion and listing, file opening and moving, and the cache and
 * downloads folder paths, each supplied by a platform implementation.
 */
namespace MineVik.Utility.IO
{
	/// <summary>
	/// Platform directory service behind MineVik.Utility.IO.Directory.
	/// </summary>
	public interface IDirectoryWrapper
	{
		bool Exists(string dir);
		void CreateDirectory(string dir);
		void Delete(string path);
		void Delete(string path, bool recursive);
		string[] GetFiles(string path);
		string GetExternalCacheDir();
		string GetCacheDir();
		string GetDownloadsDir();
		void OpenFile(string path);
		void MoveFile(string srcPath, string destPath);
	}
}
