namespace MineVik.MineVik.Models
{
    /// <summary>
    /// A captured image as kept in the cache until upload: the raw image and its edit history (JSON),
    /// applied when the image is shown or uploaded.
    /// </summary>
    public class CaptureImageInfo
    {
        public byte[] ImageData { get; set; }
        public string EditHistory { get; set; }
    }
}
