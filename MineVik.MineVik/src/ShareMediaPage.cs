using MineVik.DataModel.Settings;
using MineVik.MineVik.ViewModels;
using Xamarin.Forms;

namespace MineVik.MineVik
{
    /// <summary>
    /// Opened when files are shared into the app away from a documents page: the user picks the
    /// patient, and the files go to the root folder of that patient's documents.
    /// </summary>
    public class ShareMediaPage : SearchPage
    {
        ShareMediaDocumentsPage documents_page;

        public ShareMediaPage() : base(new PatientSearchViewModel())
        {
            Title = MineVik.Resources.Strings.share_title;
            ((PatientSearchViewModel)BindingContext).ItemSelected += async (sender, e) =>
            {
                var patient = (RecentEntity)e.Content;
                // Once the files are sent, the documents page closes the modal this page is in.
                documents_page = new ShareMediaDocumentsPage(DataModel.Core.enumEntityType.Patient, patient.ID, string.Empty);
                await Navigation.PushAsync(documents_page);
            };
        }

        /// <summary>
        /// New files arrived while the page is open.
        /// </summary>
        public void RefreshDocuments()
        {
            if (documents_page != null)
                documents_page.RefreshDocuments();
        }
    }
}
