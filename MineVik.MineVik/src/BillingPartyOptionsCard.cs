/*
 * Builds a one-row card labelled for documents, with an arrow at its right edge. Its visibility is
 * bound to DocumentsLicense on the inherited binding context. A tap opens the documents page for
 * the view model's entity as a billing entity.
 */
using Xamarin.Forms;
using MineVik.MobileShared.Views;

namespace MineVik.MineVik
{
    public class BillingPartyOptionsCard : ContentView
    {
		BaseContentPage _page;
        /// <summary>
        /// Kept so the entity id can be read at tap time.
        /// </summary>
        BillingPartyProfileViewModel _vm;

        public BillingPartyOptionsCard(BillingPartyProfileViewModel vm, BaseContentPage page)
        {
            _vm = vm;
			_page = page;
            SetupLayout();
        }

        void SetupLayout()
        {
            //Styles
            Style buttonStyle = new Style(typeof(Label))
            {
                Setters = {
                    new Setter { Property = Label.FontSizeProperty, Value = 16 },
                    new Setter { Property = Label.TextColorProperty, Value = Color.Black },
                    new Setter { Property = Label.BackgroundColorProperty, Value = Color.Transparent },
                    new Setter { Property = Label.VerticalOptionsProperty, Value = LayoutOptions.Center },
                    new Setter { Property = Label.HorizontalOptionsProperty, Value = LayoutOptions.StartAndExpand },
                }
            };
           
            //Documents Button
            Label lblDocs = new Label
            {
                Text = MineVik.Resources.Strings.op_documents,
                Style = buttonStyle,
            };
            Image arrow1 = new Image
            {
                Source = "profile_option.png",
                Opacity = 0.5,
                WidthRequest = 20,
                HeightRequest = 20,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center
            };
            // Uses the same per-platform bottom padding (10 on iOS, 20 on Android, 0 otherwise) as
            // the balance summary card.
            StackLayout outerStack1 = new StackLayout
            {
                Padding = new Thickness(15, 10, 15, Device.OnPlatform(10,20,0)),
                Orientation = StackOrientation.Horizontal,
                Children = {
                    lblDocs,
                    arrow1,
                }
            };
            // IsVisibleProperty is defined on VisualElement, so this binding hides the whole
            // tappable row, arrow included, whenever DocumentsLicense is false.
            outerStack1.SetBinding(Label.IsVisibleProperty, "DocumentsLicense");

            outerStack1.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(OpenDocumentsPage) });

            Content = new Card()
            {
                CornerRadius = 0,
                Content = outerStack1,
            };
        }

		/// <summary>
		/// Reads _vm.EntityID when the tap happens, then passes it with the Billing type in that
		/// order.
		/// </summary>
		void OpenDocumentsPage()
		{
			BaseContentPage.NavigateToPage(Navigation, typeof(DocumentsPage), new object[]{_vm.EntityID, DataModel.Core.enumEntityType.Billing});
		}
    }
}
