/*
 * Pairs a display title with an image capture quality level and maps each level to a compression
 * factor. Instances compare equal only when both title and level match.
 */
namespace MineVik.DataModel.Settings
{
    public class ImageCaptureQuality
    {
        public string Title { get; set; }

        public Core.Settings.eImageCaptureQuality Quality { get; set; }

        public static float CompressionForQuality(Core.Settings.eImageCaptureQuality quality)
        {
            // High gives 0.8, Medium 0.5 and Low 0.2; any other value falls back to 0.5, the same
            // as Medium.
            switch (quality)
            {
                case Core.Settings.eImageCaptureQuality.High:
                    return 0.8f;
                case Core.Settings.eImageCaptureQuality.Medium:
                    return 0.5f;
                case Core.Settings.eImageCaptureQuality.Low:
                    return 0.2f;                
                default:
                    return 0.5f;
            }
        }

        public override string ToString()
        {
            return string.Format(this.Title);
        }

        public override bool Equals(object obj)
        {
            // Requires the exact type, so a subclass instance never equals one of this type; two
            // null Titles count as equal.
            if (obj != null && obj.GetType() == typeof(ImageCaptureQuality))
            {
                return (this.Quality == ((ImageCaptureQuality)obj).Quality &&
                        this.Title == ((ImageCaptureQuality)obj).Title);
            }
            else
            {
                return false;
            }
        }
    }
}
