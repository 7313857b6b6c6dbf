/*
 * File facts for an image: its name, whether it exists, its size, its created and modified times,
 * and a cropped flag.
 */
using System;

namespace MineVik.DataModel.Core.Images
{
    public interface IImageInfo
    {
        string FileName { get; set; }
        bool FileExists { get; set; }
        long FileSize { get; set; }
        DateTime DateLastModified { get; set; }
        DateTime DateCreated { get; set; }
        bool CroppedImage { get; set; }
    }
}
