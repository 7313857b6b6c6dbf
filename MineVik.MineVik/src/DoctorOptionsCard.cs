/*
 * Builds a card of six option rows, each a caption beside a half-opacity 20 by 20 image, stacked
 * vertically with separator lines between them. Each row carries its own tap recognizer that calls
 * BaseContentPage.NavigateToPage with this view's Navigation, a page type and an argument array
 * built from the view model's EntityID. The Documents, History and Contacts rows, plus two of the
 * separators, get their visibility from bindings on the inherited BindingContext. Those rows only
 * show or hide correctly once that context exposes DocumentsLicense and DocProfileEnhancements.
 */
using Xamarin.Forms;
namespace MineVik.MineVik
{
    /// <summary>
    /// Card listing the doctor's profile options; each row is tappable and opens a page for the
    /// doctor identified by the view model's EntityID.
    /// </summary>
    public class DoctorOptionsCard : ContentView
    {
		BaseContentPage _page;
		/// <summary>
		/// Source of the EntityID passed to every target page. Every tap lambda reads it.
		/// </summary>
		global::MineVik.MineVik.ViewModels.DoctorProfileViewModel _vm;

        public DoctorOptionsCard(global::MineVik.MineVik.ViewModels.DoctorProfileViewModel vm, BaseContentPage page)
        {
			_vm = vm;
			_page = page;
            // Builds the whole visual tree once per instance and ends by assigning Content.
            SetupLayout();
        }

        private void SetupLayout()
        {
			// One Style instance is shared by all six captions. StartAndExpand lets each caption
			// take the row's spare width, which pushes its image to the right end.
			Style labelStyle = new Style(typeof(Label))
			{
				Setters = {
					new Setter { Property = Label.FontSizeProperty, Value = 16 },
					new Setter { Property = Label.TextColorProperty, Value = Color.Black },
					new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent},
					new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center },
					new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.StartAndExpand}
				}
			};

			// Caption text comes from the resource strings here and for the next three rows.
			// History and Contacts set literal text instead.
			var lblReferredIn = new Label { Text = global::MineVik.MineVik.Resources.Strings.op_referred_in, Style = labelStyle };
            // Every row repeats these exact image settings. A change to the look has to be made in
            // all six places.
            var imgReferredIn = new Image { Source = "profile_option.png", HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center, Opacity = 0.5, WidthRequest = 20, HeightRequest = 20 };
			// The recognizer is attached to the row's StackLayout rather than to the label. A tap
			// on the caption or the image therefore triggers the same command.
			var stkReferredIn = new StackLayout {
				Orientation = StackOrientation.Horizontal,
				Children = {
					lblReferredIn,
					imgReferredIn
				}
			};
			// EntityID is read when tapped, not when the card is built, so navigation uses
			// whatever the view model holds at tap time.
			stkReferredIn.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => { BaseContentPage.NavigateToPage(this.Navigation, typeof(ReferredInPage), new object[] { _vm.EntityID }); }) });

            var lblReferredOut = new Label { Text = global::MineVik.MineVik.Resources.Strings.op_referred_out, Style = labelStyle };
            var imgReferredOut = new Image { Source = "profile_option.png", HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center, Opacity = 0.5, WidthRequest = 20, HeightRequest = 20 };
			var stkReferredOut = new StackLayout {
				Orientation = StackOrientation.Horizontal,
				Children = {
					lblReferredOut,
					imgReferredOut
				}
			};
			// Same pattern as Referred In, with ReferredOutPage as the target.
			stkReferredOut.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => { BaseContentPage.NavigateToPage(this.Navigation, typeof(ReferredOutPage), new object[] { _vm.EntityID }); }) });

			var lblRelationships = new Label { Text = global::MineVik.MineVik.Resources.Strings.op_relationships, Style = labelStyle };
			var imgRelationships = new Image { Source = "profile_option.png", HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center, Opacity = 0.5, WidthRequest = 20, HeightRequest = 20 };
			var stkRelationships = new StackLayout {
				Orientation = StackOrientation.Horizontal,
				Children = {
					lblRelationships,
					imgRelationships
				}
			};
			// The argument array has two elements here: EntityID first, then
			// enumEntityType.Doctor.
			stkRelationships.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() =>
            {
                // Relationships and Documents also pass an entity type, while Referred In/Out,
                // History and Contacts pass only the ID.
                BaseContentPage.NavigateToPage(this.Navigation, typeof(RelationshipsPage), new object[] { _vm.EntityID, global::MineVik.DataModel.Core.enumEntityType.Doctor });
            }) });

			var lblDocuments = new Label { Text = global::MineVik.MineVik.Resources.Strings.op_documents, Style = labelStyle };
			var imgDocuments = new Image { Source = "profile_option.png", HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center, Opacity = 0.5, WidthRequest = 20, HeightRequest = 20 };
			var stkDocuments = new StackLayout {
				Orientation = StackOrientation.Horizontal,
				Children = {
					lblDocuments,
					imgDocuments
				}
			};
			// Hidden unless the BindingContext's DocumentsLicense is true; the binding resolves
			// against the inherited BindingContext, not the _vm field.
			stkDocuments.SetBinding(StackLayout.IsVisibleProperty, "DocumentsLicense");
			stkDocuments.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() =>
            {
                // Uses the same two-element argument array as Relationships, with DocumentsPage as
                // the target.
                BaseContentPage.NavigateToPage(this.Navigation, typeof(DocumentsPage), new object[] { _vm.EntityID, global::MineVik.DataModel.Core.enumEntityType.Doctor });
            }) });

			var lblHistory = new Label { Text = "History", Style = labelStyle };
			var imgHistory = new Image { Source = "profile_option.png", HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center, Opacity = 0.5, WidthRequest = 20, HeightRequest = 20 };
			var stkHistory = new StackLayout {
				Orientation = StackOrientation.Horizontal,
				Children = {
					lblHistory,
					imgHistory
				}
			};
			// History, Contacts and the two separator lines above them share the
			// DocProfileEnhancements flag, so turning it off drops all four together and leaves no
			// dangling separator.
			stkHistory.SetBinding(StackLayout.IsVisibleProperty, "DocProfileEnhancements");
			// Passes a one-element array holding only EntityID, as the Referred rows do.
			stkHistory.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => { BaseContentPage.NavigateToPage(this.Navigation, typeof(HistoryPage), new object[] { _vm.EntityID }); }) });

			var lblContacts = new Label { Text = "Contacts", Style = labelStyle };
			var imgContacts = new Image { Source = "profile_option.png", HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center, Opacity = 0.5, WidthRequest = 20, HeightRequest = 20 };
			var stkContacts = new StackLayout {
				Orientation = StackOrientation.Horizontal,
				Children = {
					lblContacts,
					imgContacts
				}
			};
			stkContacts.SetBinding(StackLayout.IsVisibleProperty, "DocProfileEnhancements");
			// Contacts mirrors History: the same visibility flag and a single-ID argument array.
			stkContacts.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => { BaseContentPage.NavigateToPage(this.Navigation, typeof(ContactsPage), new object[] { _vm.EntityID }); }) });

			// Separators for History and Contacts are kept in variables so their visibility can be
			// bound; the other separators are always shown.
			var boxHistory = Utilities.Line();
			boxHistory.SetBinding(BoxView.IsVisibleProperty, "DocProfileEnhancements");

			var boxContacts = Utilities.Line();
			boxContacts.SetBinding(BoxView.IsVisibleProperty, "DocProfileEnhancements");

			// Padding is 15 left and right and 10 on top. The bottom value is chosen per platform:
			// 10 on iOS, 20 on Android, 0 on WinPhone. Spacing of 10 is added between every pair
			// of children, separators included. Each separator therefore sits 10 units from the
			// rows on either side.
			var stkTeam = new StackLayout
			{
				Padding = new Thickness(15, 10, 15, Device.OnPlatform<int>(iOS: 10, Android: 20, WinPhone: 0)),
				Spacing = 10,
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.Fill,
				Children = {
					stkReferredIn,
					Utilities.Line(),
					stkReferredOut,
					Utilities.Line(),
					stkRelationships,
					Utilities.Line(),
					stkDocuments,
					boxHistory,
					stkHistory,
					boxContacts,
					stkContacts
				}
			};

			// The card wraps the stack. CornerRadius 0 gives it square corners.
			var cardTeam = new global::MineVik.MobileShared.Views.Card
			{
				CornerRadius = 0,
				Content = stkTeam
			};

			// The card becomes this view's only content, so the card's padding and shape frame all
			// six rows.
			Content = cardTeam;
        }
    }
}
