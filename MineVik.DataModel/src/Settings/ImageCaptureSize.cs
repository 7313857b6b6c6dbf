/*
 * Pairs a display title with an image capture size and maps each size to a scale factor. Instances
 * compare equal when both size and title match.
 */
namespace MineVik.DataModel.Settings
{
    public class ImageCaptureSize
    {
        public string Title { get; set; }

        public Core.Settings.eImageCaptureSize Size { get; set; }

        public static float ScaleForSize(Core.Settings.eImageCaptureSize size)
        {
            // Large gives 1.0, Medium 0.75, Small 0.5 and ExtraSmall 0.25; an unlisted value falls
            // back to 0.5, the same as Small.
            switch (size)
            {
                case MineVik.DataModel.Core.Settings.eImageCaptureSize.Large:
                    return 1.0f;
                case MineVik.DataModel.Core.Settings.eImageCaptureSize.Medium :
                    return 0.75f;
                case MineVik.DataModel.Core.Settings.eImageCaptureSize.Small :
                    return 0.5f;
                case MineVik.DataModel.Core.Settings.eImageCaptureSize.ExtraSmall:
                    return 0.25f;
                default:
                    return .50f;
            }
        }

        public override string ToString()
        {
            return string.Format(this.Title);
        }

        public override bool Equals(object obj)
        {
            // An exact type match is required, so derived instances are never equal to one of this
            // type.
            if (obj != null && obj.GetType() == typeof(ImageCaptureSize))
            {
                return (this.Size == ((ImageCaptureSize)obj).Size &&
                        this.Title == ((ImageCaptureSize)obj).Title);
            }
            else
            {
                return false;
            }
        }
    }
}
