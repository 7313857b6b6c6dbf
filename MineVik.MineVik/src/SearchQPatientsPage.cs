/*
 * Patient search page for the questionnaire feature, built on SearchPage with a
 * SuperQPatientSearchViewModel as its view model. When that view model raises NoQuestionnaires, a
 * not-supported popup is shown, and confirming it returns to HomePage. Selecting a result opens
 * QuestionnairePage for that patient. The title switches between two strings as the page appears
 * and disappears.
 */
using System.Linq;
using Xamarin.Forms;
using MineVik.MineVik.ViewModels;
using MineVik.MobileShared.Popups;

namespace MineVik.MineVik
{
	/// <summary>
	/// This is the Page for the Patient SuperQuestionnaire Search
	/// </summary>
	public class SearchQPatientsPage : SearchPage
	{
		public SearchQPatientsPage() : base(new SuperQPatientSearchViewModel())
		{
			Title = MineVik.Resources.Strings.title_search_patients;

			// The cast requires BindingContext to hold a SuperQPatientSearchViewModel.
			SuperQPatientSearchViewModel search_model = (SuperQPatientSearchViewModel)this.BindingContext;

			search_model.NoQuestionnaires += (sender, e) => {
				NotificationPopup notification = new NotificationPopup ();
				notification.Title = MineVik.Resources.Strings.not_supported;
				notification.Message = MineVik.Resources.Strings.superq_not_supported_message;

				notification.Confirmed += (s, args) => {
					Device.BeginInvokeOnMainThread (() => {
						// On iOS the detail page is replaced with a new navigation stack rooted at
						// HomePage. Elsewhere HomePage is inserted under the current root and the
						// stack is popped back to it.
						if (Device.OS == TargetPlatform.iOS)
							{
							App.NavigationPage = new NavigationPage (new HomePage ());
							HamburgerMenu.mdp.Detail = (Page)App.NavigationPage;
							}
						else 
							{
							Navigation.InsertPageBefore (new HomePage (), Navigation.NavigationStack.First ());
							Navigation.PopToRootAsync (true);
							}
					});
				};

				PopupLayout.EnableBackgroundGesture = false;

				Device.BeginInvokeOnMainThread(() => {
					PopupLayout.ShowPopup (notification);
				});
			};

			search_model.ItemSelected += (sender, e) => {
				var item = (DataModel.Settings.RecentEntity)e.Content;
				// QuestionnairePage receives the patient ID first, then IndexName.
				var parameters = new object[] {item.ID, item.IndexName};
				NavigateToPage(Navigation, typeof(QuestionnairePage), parameters);
			};
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			// Android shows the longer search-patients title while visible, and iOS shows the
			// shorter search title.
			if (Device.OS == TargetPlatform.Android) {
				Title = MineVik.Resources.Strings.title_search_patients;
			} else if (Device.OS == TargetPlatform.iOS) {
				Title = MineVik.Resources.Strings.title_search;
			}
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();

			if (Device.OS == TargetPlatform.Android) {
				Title = MineVik.Resources.Strings.title_search;
			}
		}
	}
}
