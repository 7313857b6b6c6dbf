/*
 * Static front for directory operations used by shared code. Each method asks Xamarin.Forms
 * DependencyService for the platform's IDirectoryWrapper on every call and passes its arguments
 * and result through unchanged, so a platform implementation must be registered before any member
 * is used.
 */
using Xamarin.Forms;

namespace MineVik.Utility.IO
{
	public class Directory
	{
		/// <summary>
		/// Holds no state; every member is static, so an instance adds nothing.
		/// </summary>
		public Directory ()
		{
		}

		public static bool Exists(string dir)
		{
			return DependencyService.Get<IDirectoryWrapper>().Exists (dir);
		}

		public static void CreateDirectory(string dir)
		{
			DependencyService.Get<IDirectoryWrapper>().CreateDirectory (dir);
		}

		public static void Delete(string path)
		{
			DependencyService.Get<IDirectoryWrapper>().Delete (path);
		}

		/// <summary>
		/// Passes the recursive flag through; the one-argument Delete leaves that choice to the
		/// wrapper.
		/// </summary>
		public static void Delete(string path, bool recursive)
		{
			DependencyService.Get<IDirectoryWrapper>().Delete (path, recursive);
		}

		public static string[] GetFiles(string path)
		{
			return DependencyService.Get<IDirectoryWrapper> ().GetFiles (path);
		}
		public static string GetExternalCacheDir()
		{
			return DependencyService.Get<IDirectoryWrapper> ().GetExternalCacheDir ();
		}
		
		public static string GetCacheDir()
		{
			return DependencyService.Get<IDirectoryWrapper> ().GetCacheDir ();
		}
		
		public static void OpenFile(string path)
		{
			DependencyService.Get<IDirectoryWrapper> ().OpenFile (path);
		}

		public static void MoveFile(string sourcePath, string destPath)
		{
			DependencyService.Get<IDirectoryWrapper> ().MoveFile (sourcePath, destPath);
		}
	}
}
