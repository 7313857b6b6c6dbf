using MineVik.DataModel.Core.Images;
using MineVik.MineVik.ViewModels;
using MineVik.Utility;
using System.Collections.Generic;
using Xamarin.Forms;

namespace MineVik.MineVik
{
    /// <summary>
    /// Page for a patient's image gallery; holds the shown image and the list it belongs to.
    /// </summary>
    public class PatientImageGalleryPage : BaseContentPage
    {
        public IPatientTimepointImage image { get; protected set; }
        public List<IPatientTimepointImage> images { get; protected set; }
        /// <summary>
        /// The cache key of this gallery's captured images, less the image type: the viewer shows a
        /// capture kept under it (CacheScope.Server) instead of downloading the image. Nothing sets
        /// it, so the viewer downloads.
        /// </summary>
        public string base_cache_str { get; set; }

        public PatientImageGalleryPage (IPatientTimepointImage image, List<IPatientTimepointImage> images)
	    {
            // The nav bar is hidden, so this title is not shown.
            Title = "Not Visible";

            this.image = image;
            this.images = images;

            HideNavBar = true;
        }

        public async void Finish()
        {
            await Navigation.PopAsync();
        }

        public async void NavigateTo(Page page)
        {
            await this.Navigation.PushAsyncSingle(page, true);
        }
    }
}
