/*
 * Implements IFileWrapper by passing each call straight to System.IO.File, and registers itself
 * with the Xamarin.Forms dependency service.
 */
using MineVik.Utility.IO;

using File = System.IO.File;

[assembly: Xamarin.Forms.Dependency(typeof(MineVik.MineVik.Droid.FileWrapper))]
namespace MineVik.MineVik.Droid
{
    /// <summary>
    /// Android side of MineVik.Utility.IO.File: the app's files are plain files here.
    /// </summary>
    public class FileWrapper : IFileWrapper
    {
        public void WriteAllBytes(string path, byte[] bytes)
        {
            // Creates or replaces the whole file; its folder must already exist.
            File.WriteAllBytes(path, bytes);
        }

        public void WriteAllText(string path, string contents)
        {
            File.WriteAllText(path, contents);
        }

        public byte[] ReadAllBytes(string path)
        {
            return File.ReadAllBytes(path);
        }

        public string ReadAllText(string path)
        {
            return File.ReadAllText(path);
        }

        public bool Exists(string path)
        {
            return File.Exists(path);
        }

        public void Delete(string path)
        {
            // A missing file is no error here, but a missing folder throws.
            File.Delete(path);
        }

        public void Copy(string sourceFileName, string destFileName, bool overwrite)
        {
            // With overwrite false, an existing destination makes File.Copy throw.
            File.Copy(sourceFileName, destFileName, overwrite);
        }
    }
}
