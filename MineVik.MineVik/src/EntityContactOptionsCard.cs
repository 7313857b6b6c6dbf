/*
 * Builds a card with one tappable row, a documents label and a faded arrow icon, that opens the
 * documents page for the contact held by the view model. The entity id is read from the view model
 * when the row is tapped, not when the card is built, so the id used is the one current at tap
 * time.
 */
using Xamarin.Forms;
using MineVik.MineVik.Resources;
using MineVik.MobileShared.Views;

namespace MineVik.MineVik
{
	public class EntityContactOptionsCard : ContentView
	{
		BaseContentPage _page;
		EntityContactProfileViewModel _vm;

		public EntityContactOptionsCard(EntityContactProfileViewModel vm, BaseContentPage page)
		{
			_vm = vm;
			_page = page;
			SetupLayout();
		}

		void SetupLayout()
		{
			// One shared style sets the label's size, colour and alignment. StartAndExpand takes
			// the spare width, which pushes the arrow to the row's right end.
			var style = new Style (typeof(Label)) {
				Setters = {
					new Setter { Property = Label.FontSizeProperty, Value = 16 },
					new Setter { Property = Label.TextColorProperty , Value = Color.Black},
					new Setter { Property = Label.BackgroundColorProperty, Value = Color.Transparent },
					new Setter { Property = VerticalOptionsProperty, Value =  LayoutOptions.Center },
					new Setter { Property = HorizontalOptionsProperty, Value =  LayoutOptions.StartAndExpand}
				}
			};

			var patientsLabel = new Label {
				Text = Strings.op_documents,
				Style = style
			};

			var rightArrow = new Image {
				Source =  "profile_option.png",
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Center,
				Opacity = 0.5,
				WidthRequest = 20,
				HeightRequest = 20
			};


			var sl = new StackLayout {
				Orientation = StackOrientation.Horizontal,
				Children = { patientsLabel , rightArrow },
				GestureRecognizers = {
					new TapGestureRecognizer{
						Command = new Command (() => {
							// Navigation is this view's own INavigation. The page it opens gets
							// the contact's EntityID and the Contact entity type.
							BaseContentPage.NavigateToPage(Navigation, typeof(DocumentsPage), _vm.EntityID, DataModel.Core.enumEntityType.Contact);
						})
					}

				}
			};

			StackLayout sl1 = new StackLayout {
				Padding = new Thickness (15, 10, 15, Device.OnPlatform (10, 20, 0)),
				Spacing = 10,
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.Fill,
				Children = { sl }
			};

			Content = new Card { CornerRadius = 0, Content = sl1 };
		}
	}
}
