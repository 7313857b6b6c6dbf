/*
 * Picks one of two card layouts for each PatientImageCaptureItem in a list: an item with non-empty
 * PrevImageData gets the replace layout, and any other item gets the new layout. Both cells
 * inherit from BaseCaptureImageCell. Its constructor runs first and builds the shared title,
 * checkbox, tap wrapper and card. Each subclass then places its own leading view before those
 * shared pieces and sets the card as View.
 */
using Xamarin.Forms;
using MineVik.MineVik.Models;
using MineVik.MobileShared.Views;
using MineVik.MobileShared;
using CheckBox = MineVik.MobileShared.Views.CheckBox;

namespace MineVik.MineVik
{
	public class CaptureImageItemDataTemlateSelector : DataTemplateSelector
	{
		/// <summary>
		/// Each template is built once in the constructor and reused for every item.
		/// </summary>
		private readonly DataTemplate new_capture;
		private readonly DataTemplate replace_capture;

		public CaptureImageItemDataTemlateSelector ()
		{
			new_capture = new DataTemplate (typeof(NewCaptureImageCell));
			replace_capture = new DataTemplate (typeof(ReplaceCaptureImageCell));
		}

		protected override DataTemplate OnSelectTemplate (object item, BindableObject container)
		{
			// This is a hard cast, so any item that is not a PatientImageCaptureItem throws
			// InvalidCastException.
			var item_model = (PatientImageCaptureItem)item;

			// Both null and a zero-length array count as having no previous image, so either one
			// selects new_capture.
			if (item_model.PrevImageData != null && item_model.PrevImageData.Length > 0)
				return replace_capture;
			else
				return new_capture;
		}
	}

	public class BaseCaptureImageCell : ViewCell
	{
		protected Label title;
		protected CheckBox checkbox;
		protected Card card;
		protected ContentView checkbox_wrapper;

		public BaseCaptureImageCell ()
		{
			title = new Label {
				FontSize = 18,
				TextColor = Color.Black,
				FontAttributes = Xamarin.Forms.FontAttributes.Bold,
				VerticalOptions = LayoutOptions.FillAndExpand,
				VerticalTextAlignment = Xamarin.Forms.TextAlignment.Center
			};

			// The binding resolves against the cell's BindingContext, which is the list item.
			title.SetBinding (Label.TextProperty, "ImageName");

			checkbox = new CheckBox () {
				WidthRequest = 20,
				HeightRequest = 20,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand
			};

			// The binding is two-way, so a toggle, including one from the wrapper tap, is written
			// back to the item's IsSelected.
			checkbox.SetBinding (CheckBox.IsSelectedProperty, "IsSelected", BindingMode.TwoWay);

			// The 35x35 wrapper gives the 20x20 checkbox a larger tap target.
			checkbox_wrapper = new ContentView () {
				WidthRequest = 35,
				HeightRequest = 35,
				HorizontalOptions = LayoutOptions.EndAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Content = checkbox
			};

			var tap = new TapGestureRecognizer ();
			tap.Tapped += (s, e) => { checkbox.IsSelected = !checkbox.IsSelected; };
			checkbox_wrapper.GestureRecognizers.Add(tap);

			// The card is left empty here because each subclass assigns its Content.
			card = new Card () { Margin = new Thickness(10,5,10,5) };
		}
	}

	public class NewCaptureImageCell : BaseCaptureImageCell
	{
		public NewCaptureImageCell ()
		{
			var new_capture = new NewImageItemCell () {
				VerticalOptions = LayoutOptions.CenterAndExpand
			};
				
			// Children are laid out left to right: the capture view, then the title, then the
			// checkbox at the end.
			var card_content = new StackLayout () {
				Spacing = 10,
				Padding = 10,
				Orientation = StackOrientation.Horizontal,
				Children = { new_capture, title, checkbox_wrapper }
			};

			card.Content = card_content;
			View = card;
		}
	}

	public class ReplaceCaptureImageCell : BaseCaptureImageCell {
		public ReplaceCaptureImageCell ()
		{
			var replace_capture = new ReplaceImageItemCell () { 
				VerticalOptions = LayoutOptions.CenterAndExpand
			};

			var card_content = new StackLayout () {
				Spacing = 10,
				Padding = 10,
				Orientation = StackOrientation.Horizontal,
				Children = { replace_capture, title, checkbox_wrapper }
			};

			card.Content = card_content;
			View = card;
		}
	}
}
