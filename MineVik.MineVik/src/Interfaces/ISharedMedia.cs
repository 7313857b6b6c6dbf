/*
 * Lists, reads by path, and clears files in a shared directory.
 */
using System;

namespace MineVik.MineVik.Interfaces
{
	public interface ISharedMedia
	{
		String[] 	GetSharedListDirectoryContents();
		Byte[] 		GetSharedFile(String file_path);
		void		ClearSharedDirectory();

	}
}
