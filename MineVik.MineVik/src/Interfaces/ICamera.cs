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
        /// The photo scaled and compressed by the given fractions, with a thumbnail of the given
        /// size (-1 for none); null when cancelled.
        /// </summary>
        System.Threading.Tasks.Task<MobileShared.Models.DeviceImage> TakePhotoAsync(float scale, float compression,
            int thumbnail_width, int thumbnail_height);
        /// <summary>
        /// Closes the capture screen if it is open, for example before navigating away.
        /// </summary>
        void DismissCameraIfShowing();
    }
}
