/*
 * Shows the treatment notes as a modal page: a custom bar with the title and a close button above
 * a scrollable label. The label's text and text type are bound to the view model's TxNotesTxt and
 * LblTextType, so the view model decides whether notes render as HTML or plain text. The
 * constructor sets the binding context and calls EnteredTxNotes before building the layout.
 */
using System;
using MineVik.MineVik.ViewModels;
using MineVik.MobileShared.Views;
using Xamarin.Forms;
using Strings = MineVik.MineVik.Resources.Strings;
using Colors = MineVik.MineVik.Resources.Colors;

namespace MineVik.MineVik
{
	public class TreatmentCardNotesPage : BaseContentPage
	{
		TreatmentCardViewModel vm;

		public TreatmentCardNotesPage(TreatmentCardViewModel m)
		{
			Title = Strings.title_tx_notes;
			vm = m;
			BindingContext = vm;

			vm.EnteredTxNotes();

			SetupLayout();

		}

		void SetupLayout()
		{
			var nav_bar = BuildNavBar();

			Label tx_notes_label = new Label()
			{
				Padding = new Thickness(15, 10, 15, 10),
				FontSize = 16,
				TextColor = Color.Black,
				TextType = TextType.Html
			};

			tx_notes_label.SetBinding(Label.TextProperty, "TxNotesTxt");
			// Once bound, this replaces the Html text type set in the initializer above.
			tx_notes_label.SetBinding(Label.TextTypeProperty, "LblTextType");

			ScrollView notes_view = new ScrollView()
			{
				Content = tx_notes_label
			};

			var layout = new StackLayout()
			{

				Spacing = 0

			};

			layout.Children.Add(nav_bar);
			layout.Children.Add(notes_view);

			BackgroundColor = Color.White;
			Content = layout;



		}

		View BuildNavBar()
		{
			var absolute = new AbsoluteLayout()
			{
				HeightRequest = 55,
				MinimumHeightRequest = 55,
				BackgroundColor = Color.FromHex(Colors.primary),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start
			};

			var titleview = new Label()
			{
				Text = Title,
				TextColor = Color.White,
				FontSize = 18,
				Margin = new Thickness(65, 0, 0, 0),
				FontAttributes = FontAttributes.Bold,
				LineBreakMode = LineBreakMode.TailTruncation,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.StartAndExpand
			};

			absolute.Children.Add(titleview, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);


			var x = new CrossIcon()
			{
				LineWidth = 3,
				LineHeight = 24,
				IconColor = Color.White
			};

			var cancel = new ViewButton()
			{
				ShapeType = ShapeType.Rectangle,
				BackgroundColor = BackgroundColor = Color.Transparent,
				StrokeWidth = 0,
				WidthRequest = Device.OnPlatform(40, 50, 0),
				MinimumWidthRequest = Device.OnPlatform(40, 50, 0),
				HeightRequest = Device.OnPlatform(40, 50, 0),
				MinimumHeightRequest = Device.OnPlatform(40, 50, 0),
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Margin = new Thickness(10, 0, 0, 0),
				View = x
			};


			cancel.Clicked += (sender, e) => {

				Device.BeginInvokeOnMainThread(async () =>
				{
					await Navigation.PopModalAsync();
				});

			};

			// X and Y are proportional at 0, pinning the button top-left; width is 55 absolute
			// units while height spans the bar.
			absolute.Children.Add(cancel, new Rectangle(0, 0, 55, 1), AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.YProportional | AbsoluteLayoutFlags.HeightProportional);

			return absolute;
		}


	}
}
