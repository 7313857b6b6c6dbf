/*
 * Chooses which aquarium page to build for each AquariumPageItem by comparing its PageTitle with
 * localized tab names. Each item also carries a popup wrapper and a view model for its page.
 */
using MineVik.MineVik.Resources;
using MineVik.MineVik.ViewModels;
using Xamarin.Forms;

namespace MineVik.MineVik
{
    public class AquariumTemplateSelector : DataTemplateSelector
    {
        private readonly DataTemplate media;
        private readonly DataTemplate playlist;
        private readonly DataTemplate patient;

        public AquariumTemplateSelector() : base()
        {
            this.media = new DataTemplate(typeof(AquariumFilterPage));
            this.playlist = new DataTemplate(typeof(AquariumPlaylistPage));
            this.patient = new DataTemplate(typeof(AquariumPatientPage));
        }

        /// <summary>
        /// PageTitle is checked against the main tab string first and then the playlist tab string.
        /// Any other title, null included, gets the patient page template. All three templates are
        /// built once in the constructor and shared by every item.
        /// </summary>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var pgItem = item as AquariumPageItem;

            if (pgItem.PageTitle == Strings.aq_main_tab)
            {
                return media;
            }
            else if (pgItem.PageTitle == Strings.aq_playlist_tab)
            {
                return playlist;
            }
            else
            {
                return patient;
            }
        }
    }

    public class AquariumPageItem
    {
        public string PageTitle { get; set; }
        public PopupWrapper PopupLayout { get; set; }
        public AquariumViewModel VM { get; set; }
    }

}
