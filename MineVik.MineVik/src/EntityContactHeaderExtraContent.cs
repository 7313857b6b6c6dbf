/*
 * Builds a centred header with a bold contact-type label above a small transparent list whose rows
 * come from the EntityContactType property of the inherited binding context.
 */
using Xamarin.Forms;
using MineVik.MineVik.Resources;

namespace MineVik.MineVik
{
	public class EntityContactHeaderExtraContent : ContentView
	{
		public EntityContactHeaderExtraContent()
		{
			SetupLayout();
		}

		void SetupLayout()
		{
			var label_contact_type = new Label
			{
				Text = Strings.lbl_contact_type,
				FontSize = 18,
				HorizontalOptions = LayoutOptions.Center,
				FontAttributes=FontAttributes.Bold
			};

			var list = new ListView()
			{
				RowHeight = 25,
				HeightRequest = 80,
				WidthRequest = 150,
				BackgroundColor = Color.Transparent,
				SeparatorVisibility = SeparatorVisibility.None,
				HorizontalOptions = LayoutOptions.Center,
				Margin = new Thickness(0, 15, 0, 0)
			};
			list.SetBinding(Xamarin.Forms.ListView.ItemsSourceProperty, "EntityContactType");
			// The selection is cleared at once so a tapped row never stays highlighted. The second
			// ItemSelected event this raises only sets null again, so it doesn't loop.
			list.ItemSelected += (sender, e) =>
			{
				list.SelectedItem = null;
			};

			var slrels = new StackLayout
			{
				Spacing = 5,
				Children = { label_contact_type, list }
			};

			Content = slrels;
		}
	}
}
