/*
 * Abstract contract for platform code to read and set a file's last-write time by path.
 */
using System;
using MineVik.Utility;

namespace MineVik.Utility
{
  public abstract class FileManager
  {
    public abstract bool SetLastWriteTime(string path, DateTime dt);
    public abstract DateTime GetLastWriteTime(string path);
  }
}
