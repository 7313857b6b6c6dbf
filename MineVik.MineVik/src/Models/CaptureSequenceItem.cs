using MineVik.MineVik.ViewModels;

namespace MineVik.MineVik.Models
{
    /// <summary>
    /// One page of the capture carousel ("Sequence" or "Images") with the capture view model.
    /// </summary>
    public class CaptureSequenceItem
    {
        public string PageTitle { get; set; }
        public PatientImageCaptureViewModel VM { get; set; }
    }
}
