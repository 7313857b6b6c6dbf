/*
 * A card-style popup for editing a questionnaire note. It opens with the given text in an editor
 * and, when OK is pressed, raises Closed with the editor's current text as the event content.
 * Closing the popup itself is left to whoever handles Closed.
 */
using System;
using MineVik.DataModel.Entities;
using MineVik.MobileShared;
using MineVik.MobileShared.Views;
using Xamarin.Forms;
using MineVik.DataModel.Core.Entities;

namespace MineVik.MineVik
{
	public class QuestionnaireNotePopup : Card
	{
		public event EventHandler<ContentEventArgs> Closed;

		public QuestionnaireNotePopup(string text)
		{
			WidthRequest = Numbers.popup_width_size;
			// Device.OnPlatform takes iOS, Android and Windows Phone values in that order: 550 on
			// iOS and Android, 0 on the third.
			HeightRequest = Device.OnPlatform<int>(550, 550, 0);

			var title_label = new Label
			{
				Text = MineVik.Resources.Strings.pu_title_note,
				FontSize = 18,
				FontAttributes = FontAttributes.Bold,
				TextColor = Color.Black
			};

			var note_entry = new BorderedEditor ();
			note_entry.Text = text;
			note_entry.VerticalOptions = LayoutOptions.FillAndExpand;

			var ok = new ExtendedButton
			{
				Text = MineVik.Resources.Strings.okay_confirm,
				FontSize = 18,
				TextColor = Color.Black,
				BackgroundColor = Color.Transparent,
				BorderColor = Color.Transparent,
				HorizontalOptions = LayoutOptions.EndAndExpand,
			};

			// The text is read at click time, so the event carries the user's edits rather than
			// the starting text.
			ok.Clicked += (sender, e) => { OnClosed(note_entry.Text); };

			var layout = new StackLayout
			{
				Padding = new Thickness(20, 20, 20, 10),
				Children = { title_label, note_entry, ok }
			};

			this.Content = new ScrollView
			{
				Content = layout
			};
		}

		/// <summary>
		/// If nobody is subscribed, nothing happens and the popup stays on screen.
		/// </summary>
		protected virtual void OnClosed(object note)
		{
			if (Closed != null)
				Closed(this, new ContentEventArgs { Content = note });
		}
	}
}
