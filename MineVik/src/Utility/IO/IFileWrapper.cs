/*
 * Whole-file byte and text reads and writes, plus existence checks, deletion and copying, each
 * supplied by a platform implementation.
 */
namespace MineVik.Utility.IO
{
	/// <summary>
	/// Platform file service behind MineVik.Utility.IO.File.
	/// </summary>
	public interface IFileWrapper
	{
		void WriteAllBytes(string path, byte[] bytes);
		void WriteAllText(string path, string contents);
		byte[] ReadAllBytes(string path);
		string ReadAllText(string path);
		bool Exists(string path);
		void Delete(string path);
		void Copy(string sourceFileName, string destFileName, bool overwrite);
	}
}
