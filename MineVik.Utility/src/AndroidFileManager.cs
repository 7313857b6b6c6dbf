/*
 * Android implementation of FileManager's timestamp access: the modified time is written through
 * the Java file API and read through .NET's File class. Failures go to ExceptionHandler instead of
 * propagating to the caller.
 */
using System;
using System.IO;

namespace MineVik.Utility
{
	public class AndroidFileManager : FileManager
	{
		public override bool SetLastWriteTime(string path, DateTime dt)
		{
			bool success = false;

			try
			{
				Java.IO.File f = new Java.IO.File(path);
				success = f.SetLastModified(DataHelpers.ToJavaDate(dt));
				f.Dispose();
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex);
			}

			// Also runs after a handled exception, since success is still false then.
			if (!success) ExceptionHandler.HandleException("Could not update date/time stamp of {0} on {1}", true, dt, path);
			return success;
		}

		public override DateTime GetLastWriteTime(string path)
		{
			DateTime dt = NullHelpers.NullDate();

			try
			{
				dt = File.GetLastWriteTime(path);
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex);
			}

			return dt;
		}
	}
}
