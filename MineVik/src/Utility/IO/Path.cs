/*
 * Forwards each call unchanged to System.IO.Path.
 */
namespace MineVik.Utility.IO
{
	/// <summary>
	/// Path helpers for the shared code, passed through to System.IO.Path.
	/// </summary>
	public static class Path
	{
		/// <summary>
		/// A rooted later part discards the earlier ones, e.g. Combine("a", "/b") gives "/b".
		/// </summary>
		public static string Combine(params string[] paths)
		{
			return System.IO.Path.Combine(paths);
		}

		public static string GetExtension(string path)
		{
			return System.IO.Path.GetExtension(path);
		}

		public static string GetFileName(string path)
		{
			return System.IO.Path.GetFileName(path);
		}

		public static string GetFileNameWithoutExtension(string path)
		{
			return System.IO.Path.GetFileNameWithoutExtension(path);
		}

		/// <summary>
		/// Creates an empty file on disk and returns its full path.
		/// </summary>
		public static string GetTempFileName()
		{
			return System.IO.Path.GetTempFileName();
		}

		public static char[] GetInvalidFileNameChars()
		{
			return System.IO.Path.GetInvalidFileNameChars();
		}
	}
}
