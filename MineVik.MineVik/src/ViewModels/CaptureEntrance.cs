/*
 * Ways a capture starts: normal, adding a timepoint, or timepoint selected.
 */
namespace MineVik.MineVik.ViewModels
{
    public enum CaptureEntrance
    {
        Normal,
        AddTimepoint,
        TimepointSelected
    }
}
