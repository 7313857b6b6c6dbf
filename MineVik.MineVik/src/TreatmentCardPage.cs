/*
 * Shows the treatment card for one entity: the entity name, a layout picker, add-comment and
 * top-ten buttons, and a TreatmentCardTable. All of these bind to a TreatmentCardViewModel created
 * from the entity id. The constructor builds the layout first and only then creates the view model
 * and sets it as BindingContext, so the bindings resolve once it is assigned. The view model's
 * Refresh event redraws the table, and each appearance asks it to refresh the layout. The settings
 * bar item and the comment page both receive the same view model instance.
 */
using System;
using Xamarin.Forms;
using MineVik.MineVik.ViewModels;
using MineVik.MineVik.Resources;
using MineVik.DataModel.Core.TreatmentCard;
using MineVik.MobileShared.Interfaces;
using MineVik.MobileShared;
using MineVik.MobileShared.Views;

namespace MineVik.MineVik
{
	public class TreatmentCardPage: BaseContentPage
	{
		TreatmentCardTable treatment_table;
		TreatmentCardViewModel vm;
		bool adding_comment;

		public TreatmentCardPage(string entity_id, string entity_name)
		{
			Title = Strings.title_treamtmentcard;

			Image SettingsButton = new Image { Source = "ic_settings_white.png", HeightRequest = 25, WidthRequest = 25 };
			SetNavBarItem(SettingsButton);

			// The handler reads vm when tapped, after the constructor has assigned it.
			NavBarItemClicked += (sender, e) =>
			{
				// Taps are ignored while the view model reports busy content.
				if (vm.IsContentBusy)
					return;

				NavigateToPage(Navigation, typeof(TreatmentCardSettingsPage), vm);
			};

			SetupLayout(entity_name);

			vm = new TreatmentCardViewModel(entity_id);
			BindingContext = vm;
			// The redraw is marshalled onto the main thread because it touches UI, so the view
			// model can raise Refresh from any thread.
			vm.Refresh += (sender, e) =>
			{
				Device.BeginInvokeOnMainThread(() =>
					{
						treatment_table.RefreshTable();
					});
			};
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			vm.RefreshLayout();
		}

		public override void OnResume()
		{
			base.OnResume();
			// Android only: hides the soft keyboard through the platform IKeyboard service
			// resolved from DependencyService.
			if (Device.OS == TargetPlatform.Android)
			{
				IKeyboard keyboard = DependencyService.Get<IKeyboard>();
				keyboard.HideKeyboard();
			}
		}

		void SetupLayout(string entity_name)
		{
			//entity name label
			var EntityNameLabel = new Label
			{ 
				Text = entity_name, 
				TextColor = Color.Black, 
				FontAttributes = FontAttributes.Bold, 
				HorizontalTextAlignment = TextAlignment.Center,
				LineBreakMode = LineBreakMode.TailTruncation
			};

			//layout name button
			var LayoutNameButton = new global::MineVik.MobileShared.Views.DropDownButton
				{ 
					TextColor = Color.White, 
					HeightRequest = 30, 
					BorderRadius = 5, 
					BackgroundColor = Color.FromHex(Colors.primary), 
					FontAttributes = FontAttributes.Bold, 
					HorizontalOptions = LayoutOptions.StartAndExpand 
				};
			LayoutNameButton.SetBinding(global::MineVik.MobileShared.Views.DropDownButton.TextProperty, "LayoutName");
			LayoutNameButton.Clicked += (sender, e) =>
			{
				// This local shadows the field. It reads the same instance back from
				// BindingContext.
				var vm = (TreatmentCardViewModel)BindingContext;

				var cm = new ChooseTreatmentLayout();
				cm.BindingContext = vm;
				cm.ItemSelected += (s, args) =>
				{
					// The chosen item must be an ITreatmentCardLayout; any other content type
					// throws on this cast.
					var layout = (ITreatmentCardLayout)args.Content;
					vm.ChangeLayoutCommand.Execute(layout);
					PopupLayout.DismissLayout();
				};

				PopupLayout.ShowPopup(cm);
			};

			//add comment button
			var AddCommentButton = new ExtendedButton { 
				Text = Strings.title_add_comment, 
				HeightRequest = 30, 
				WidthRequest = 150, 
				BorderRadius = Device.OnPlatform (5, 6, 0), 
				Padding = 0,
				TextColor = Color.White, 
				FontAttributes = FontAttributes.Bold, 
				BackgroundColor = Color.FromHex(Colors.primary), 
				HorizontalOptions = LayoutOptions.StartAndExpand 
			};
			AddCommentButton.SetBinding(ExtendedButton.IsVisibleProperty, "AddCommentLicense");
			AddCommentButton.Clicked += async (sender, e) =>
			{
				// Guards against a second tap pushing another modal while the first is still being
				// built. The flag is cleared only when the comment page raises Closed.
				if (adding_comment)
					return;

				adding_comment = true;
				var p = await BuildPage<CommentTreatmentCardPage>((TreatmentCardViewModel)BindingContext);
				p.Closed += (s, args) =>
				{
					adding_comment = false;
				};
				await Navigation.PushModalAsync(p);
			};

			//top 10 button
			var ShowTenButton = new ExtendedButton { 
				Text = Strings.btn_top_ten, 
				HeightRequest = 30, 
				WidthRequest = 110, 
				BorderRadius = Device.OnPlatform (5, 6, 0), 
				Padding = 0,
				TextColor = Color.White, 
				FontAttributes = FontAttributes.Bold, 
				BackgroundColor = Color.FromHex(Colors.primary), 
				HorizontalOptions = LayoutOptions.End 
			};
			// Once the binding context is set, the view model's ShowButton text replaces the
			// initial top-ten label.
			ShowTenButton.SetBinding(ExtendedButton.TextProperty, "ShowButton");
			ShowTenButton.Clicked += (sender, e) =>
			{
				// The click's event args are passed as the command parameter.
				this.vm.ShowButtonClickedCommand.Execute(e);
			};

			//buttons row
			var ButtonsRow = new Grid
			{
				ColumnSpacing = 10,
				RowDefinitions = {
					new RowDefinition { Height = GridLength.Auto }
				},
				ColumnDefinitions = {
					new ColumnDefinition { Width=new GridLength(1, GridUnitType.Star) },
					new ColumnDefinition { Width=new GridLength(1, GridUnitType.Star) }
				},
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			ButtonsRow.Children.Add(AddCommentButton, 0, 0);
			ButtonsRow.Children.Add(ShowTenButton, 1, 0);

			//treatment table
			treatment_table = new TreatmentCardTable();
			treatment_table.SetBinding(TreatmentCardTable.TreatmentCardLayoutProperty, "TreatmentCardLayout");
			treatment_table.SetBinding(TreatmentCardTable.TreatmentCardEntriesProperty, "TreatmentCardEntries");
			treatment_table.SetBinding(TreatmentCardTable.TreatmentCardColorsProperty, "TreatmentCardColors");
			treatment_table.SetBinding(TreatmentCardTable.ShowAllProperty, "ShowAll");
			treatment_table.ToothChartTapped += (sender, e) =>
			{
				// The table reports the storage uid as a string in e.Content, and that uid is
				// forwarded to ToothChartPage.
				var storage_uid = (string)e.Content;
				NavigateToPage(Navigation, typeof(ToothChartPage), storage_uid);
			};

			//table frame
			var TableFrame = new Frame {
				OutlineColor = Color.FromHex (Colors.primary),
				Padding = 0,
				HasShadow = false,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Content = treatment_table
			};

			var stacklayout = new StackLayout
			{
				Spacing = 10,
				Padding = 10,
				Children = {
					EntityNameLabel,
					LayoutNameButton,
					ButtonsRow,
					TableFrame
				}
			};

			// The base page's ActivityIndicator wraps the whole layout and becomes the page
			// content.
			ActivityIndicator.Content = stacklayout;
			Content = ActivityIndicator;
		}
	}
}
