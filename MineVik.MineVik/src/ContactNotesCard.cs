/*
 * Builds a card whose single horizontal row shows a bold gray heading from the localized strings
 * next to the Notes text taken from the inherited binding context. The constructor only stores its
 * arguments and then builds the layout once.
 */
using Xamarin.Forms;
using MineVik.MineVik.Resources;
using MineVik.MineVik;
using MineVik.MobileShared.Views;

namespace MineVik.MineVik
{
	public class ContactNotesCard : ContentView
	{
		string _entity_id;
		BaseContentPage _page;

		public ContactNotesCard(string entity_id, BaseContentPage page)
		{
			_entity_id = entity_id;
			_page = page;
			SetupLayout();

		}
			
		void SetupLayout()
		{

			Label notesLabel = new Label
			{
				TextColor = Color.Black,
				FontAttributes = FontAttributes.Bold,
				FontSize = 14
			};

			notesLabel.SetBinding (Label.TextProperty, "Notes");

			Label detailsLabel = new Label
			{
				Text = Strings.doctor_notes,
				FontSize = 16,
				TextColor = Color.Gray,
				FontAttributes=FontAttributes.Bold,
				BackgroundColor = Color.Transparent
			};

			StackLayout sl = new StackLayout
			{
				Padding = new Thickness (10,10,15, Device.OnPlatform (10, 20, 0)),
				Spacing = 5,
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Children = { detailsLabel, notesLabel }
			};

			Content = new Card { CornerRadius = 0, Content = sl };
	

		}	



	}
}
