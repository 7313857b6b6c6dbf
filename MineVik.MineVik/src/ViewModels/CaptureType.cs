/*
 * Whether a capture is a sequence or a single image.
 */
namespace MineVik.MineVik.ViewModels
{
    public enum CaptureType
    {
        Sequence,
        Image
    }
}
