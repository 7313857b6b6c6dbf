/*
 * Static front for reading, writing, copying and deleting files. Each call is forwarded to the
 * IFileWrapper that DependencyService resolves at call time, so a platform implementation must be
 * registered first.
 */
using Xamarin.Forms;

namespace MineVik.Utility.IO
{
	public class File
	{
		public File ()
		{
		}

		public static void WriteAllBytes(string path, byte[] bytes)
		{
			DependencyService.Get<IFileWrapper> ().WriteAllBytes (path, bytes);
		}

		public static void WriteAllText(string path, string contents)
		{
			DependencyService.Get<IFileWrapper> ().WriteAllText (path, contents);
		}

		public static byte[] ReadAllBytes(string path)
		{
			return DependencyService.Get<IFileWrapper> ().ReadAllBytes (path);

		}

		public static string ReadAllText(string path)
		{
			return DependencyService.Get<IFileWrapper> ().ReadAllText (path);
		}

		public static bool Exists(string path)
		{
			return DependencyService.Get<IFileWrapper>().Exists (path);
		}

		public static void Delete(string path)
		{
			DependencyService.Get<IFileWrapper>().Delete (path);
		}

		/// <summary>
		/// The overwrite flag is passed through as given; what happens when the destination exists
		/// is up to the wrapper.
		/// </summary>
		public static void Copy(string sourceFileName, string destFileName, bool overwrite)
		{
			DependencyService.Get<IFileWrapper>().Copy (sourceFileName, destFileName, overwrite);
		}
	}
}
