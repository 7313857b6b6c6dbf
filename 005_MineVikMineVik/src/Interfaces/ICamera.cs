using MineVik.Data.Core.Ocean;
using MineVik.DataModel.Core.Settings;
using System;

namespace MineVik.MineVik.Interfaces
{
    /// <summary>
    /// Device camera contract; the photo arrives through the callback as raw bytes.
    /// </summary>
    public interface ICamera
    {
        void TakePhotoAsync(OceanAsyncCallback<Byte[]> callback, eImageCaptureSize size,
            eImageCaptureQuality quality);
        /// <summary>
        /// Closes the capture screen if it is open, for example before navigating away.
        /// </summary>
        void DismissCameraIfShowing();
    }
}
