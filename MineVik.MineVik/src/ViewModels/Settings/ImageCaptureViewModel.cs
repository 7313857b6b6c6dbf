/*
 * Lists the image size and quality choices as two fold-out lists. A down-arrow command opens or
 * closes one list. Picking an option stores it through Program and folds that list. Both commands
 * end by calling Changed, so the bound labels, list visibility and arrow images are read again.
 * The shown selections are not cached here but read back from the stored settings each time, so
 * they reflect the last save.
 */
using System.Collections.Generic;
using System.Windows.Input;
using MineVik.DataModel.Core.Settings;
using MineVik.DataModel.Settings;
using MineVik.MineVik.Resources;
using Xamarin.Forms;

namespace MineVik.MineVik.ViewModels.Settings
{
    /// <summary>
    /// The image capture size and quality settings as two fold-out option lists; a choice is saved
    /// at once and folds its list again.
    /// </summary>
    public class ImageCaptureViewModel : BaseViewModel
    {
        bool size_visible, quality_visible;

        public ImageCaptureViewModel()
        {
            SizeOptionList = new List<ImageCaptureSize>
            {
                new ImageCaptureSize { Title = Strings.op_image_size_small, Size = eImageCaptureSize.Small },
                new ImageCaptureSize { Title = Strings.op_image_size_medium, Size = eImageCaptureSize.Medium },
                new ImageCaptureSize { Title = Strings.op_image_size_large, Size = eImageCaptureSize.Large },
                new ImageCaptureSize { Title = Strings.op_image_size_actual, Size = eImageCaptureSize.Actual }
            };
            QualityOptionList = new List<ImageCaptureQuality>
            {
                new ImageCaptureQuality { Title = Strings.op_image_quality_good, Quality = eImageCaptureQuality.Good },
                new ImageCaptureQuality { Title = Strings.op_image_quality_better, Quality = eImageCaptureQuality.Better },
                new ImageCaptureQuality { Title = Strings.op_image_quality_best, Quality = eImageCaptureQuality.Best }
            };

            // Any type other than Size toggles the quality list, so each list opens and closes on
            // its own and both can be open at once.
            DownArrowClickedCommand = new Command<ImageCaptureSettingType>(type =>
            {
                if (type == ImageCaptureSettingType.Size)
                    size_visible = !size_visible;
                else
                    quality_visible = !quality_visible;
                Changed();
            });
            // The option's type decides which of its two values is saved: type_size for Size,
            // type_quality for any other type.
            ItemSelectedCommand = new Command<ImageCaptureSettingOption>(option =>
            {
                if (option.type == ImageCaptureSettingType.Size)
                {
                    Program.SetImageCaptureSizeSetting(option.type_size);
                    size_visible = false;
                }
                else
                {
                    Program.SetImageCaptureQualitySetting(option.type_quality);
                    quality_visible = false;
                }
                Changed();
            });
        }

        /// <summary>
        /// Raises all six bound names rather than only the changed ones, since either command can
        /// alter a label, a list and its arrow together.
        /// </summary>
        void Changed()
        {
            foreach (var name in new[] { "SizeSelectionString", "QualitySelectionString", "SizeListVisible", "QualityListVisible", "SizeArrowImage", "QualityArrowImage" })
                OnPropertyChanged(name);
        }

        public ICommand DownArrowClickedCommand { get; protected set; }
        public ICommand ItemSelectedCommand { get; protected set; }

        public List<ImageCaptureSize> SizeOptionList { get; protected set; }
        public List<ImageCaptureQuality> QualityOptionList { get; protected set; }
        public string SizeSelectionString { get { return Program.GetImageCaptureSizeSetting().Title; } }
        public string QualitySelectionString { get { return Program.GetImageCaptureQualitySetting().Title; } }
        public bool SizeListVisible { get { return size_visible; } }
        public bool QualityListVisible { get { return quality_visible; } }
        /// <summary>
        /// The arrow points up while the list is open and down while it is folded.
        /// </summary>
        public string SizeArrowImage { get { return size_visible ? "arrow_up.png" : "arrow_down.png"; } }
        public string QualityArrowImage { get { return quality_visible ? "arrow_up.png" : "arrow_down.png"; } }
    }
}
