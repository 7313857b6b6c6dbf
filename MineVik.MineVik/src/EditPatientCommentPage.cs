/*
 * Lets the user add or edit a patient comment held in a PatientCommentsViewModel, which is also
 * the page's binding context. A custom bar holds cancel, title, delete and save controls. Below
 * it, three drop-down buttons and an editor are bound to the view model's edit fields. Each
 * drop-down opens a BaseListPopup of RadioCell rows and passes the picked item's Id back to the
 * view model. Saving is left to the view model, and the page closes when the view model raises
 * SavedOrDeleted; cancel and delete close it directly.
 */
using System;

using Xamarin.Forms;

using MineVik.MobileShared.Popups;
using MineVik.MineVik.ViewModels;
using MineVik.MineVik.Resources;
using MineVik.MobileShared.Views;


namespace MineVik.MineVik
{
    public class EditPatientCommentPage : BaseContentPage
    {
        /// <summary>
        /// View model shared with the caller; the page stays subscribed to its SavedOrDeleted event
        /// until it closes.
        /// </summary>
        PatientCommentsViewModel vm;


        public EditPatientCommentPage(PatientCommentsViewModel vm)
        {
            this.vm = vm;

            BindingContext = this.vm;

            // NewComment picks the title, and that title in turn decides further down whether the
            // delete icon is shown.
            Title = vm.NewComment ? Strings.title_add_comment : Strings.title_edit_comment;

            vm.SavedOrDeleted += OnReturnToPatientComments;

            SetupLayout();
        }


        /// <summary>
        /// Runs for SavedOrDeleted and also after cancel or delete, which pass null arguments. The
        /// navigation is queued with BeginInvokeOnMainThread whatever thread raised the call.
        /// </summary>
        void OnReturnToPatientComments(object sender, EventArgs arg)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
				// Make sure to unsubscribe first
				vm.SavedOrDeleted -= OnReturnToPatientComments;

                // Removing the handler before popping keeps a later SavedOrDeleted from reaching a
                // page that is no longer shown. The edit state is reset only after the modal page
                // has been removed.
                await Navigation.PopModalAsync();
				vm.ResetEditPage();
            });
        }
	

        void SetupLayout()
        {
            // Fixed 55-unit bar in the primary color that stands in for a navigation bar and holds
            // the page's own controls.
            AbsoluteLayout navAbsolute = new AbsoluteLayout()
            {
				HeightRequest = 55,
				MinimumHeightRequest = 55,
                BackgroundColor = Color.FromHex(global::MineVik.MineVik.Resources.Colors.primary),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
            };

            // The cancel control is a circle of 40 units on iOS and 50 on Android, drawn with a
            // white cross.
            var cancelButton = new ViewButton
            {
                ShapeType = ShapeType.Circle,
                BackgroundColor = Color.FromHex(global::MineVik.MineVik.Resources.Colors.primary),
				StrokeWidth = 0f,
                WidthRequest = Device.OnPlatform(40, 50, 0),
				MinimumWidthRequest = Device.OnPlatform(40, 50, 0),
                HeightRequest = Device.OnPlatform(40, 50, 0),
				MinimumHeightRequest = Device.OnPlatform(40, 50, 0),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(10, 0, 0, 0), 
                View = new CrossIcon()
				{
					LineWidth = 3,
					LineHeight = 24,
					IconColor = Color.White,
				}
            };
            cancelButton.Clicked += (sender, e) =>
            {
				// Dirty decides whether closing needs confirmation; with no edits the page resets
				// and closes at once.
				if (vm.Dirty)
				{
					var confirmPopup = new ConfirmPopup()
					{
						Title = Strings.confirm,
						Message = Strings.msg_close_pat_comment
					};
					confirmPopup.Confirmed += (sender2, e2) =>
					{
						vm.ResetEditPage();
						OnReturnToPatientComments(null, null);
					};
					confirmPopup.Cancelled += (sender2, e2) =>
					{
						// Declining only removes the popup, leaving the page and its edits as they
						// were.
						PopupLayout.DismissLayout();
					};
					PopupLayout.ShowPopup(confirmPopup);
				}
				else
				{
					vm.ResetEditPage();
                	OnReturnToPatientComments(null, null);
				}
            };

            Label titleLabel = new Label
            {
                Text = vm.NewComment ? Strings.title_add_comment : Strings.title_edit_comment,
                FontSize = 20,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(55, 0, 0, 0),
            };

            // Delete is shown only when editing, which is found by comparing the page title with
            // the edit title string set in the constructor.
            var deleteButton = new Image()
            {
                Source = "delete_icon.png",
				WidthRequest = 30,
				MinimumWidthRequest = 30,
				HeightRequest = 30,
				MinimumHeightRequest = 30,
                Margin = new Thickness(0, 0, 55, 0),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                IsVisible = Title == Strings.title_edit_comment
            };

			var saveButton = new Image()
			{
				Source = "save_icon_new.png",
				WidthRequest = 35,
				MinimumWidthRequest = 35,
				HeightRequest = 35,
				MinimumHeightRequest = 35,
				HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 0, 15, 0)
			};

			deleteButton.GestureRecognizers.Add(new TapGestureRecognizer()
			{
				Command = new Command(() =>
				{
					// Deletion is confirmed first; after DeletePatientComment the page closes
					// directly rather than waiting for SavedOrDeleted.
					var confirmPopup = new ConfirmPopup()
					{
						Title = Strings.confirm,
						Message = Strings.confirm_delete_pat_comment
					};
					confirmPopup.Confirmed += (sender, e) =>
					{
						vm.DeletePatientComment();
                        OnReturnToPatientComments(null, null);

					};
					confirmPopup.Cancelled += (sender, e) =>
					{
						PopupLayout.DismissLayout();
					};
					PopupLayout.ShowPopup(confirmPopup);
				})
			});

			saveButton.GestureRecognizers.Add(new TapGestureRecognizer()
			{
				Command = new Command(() =>
				{
					// A type field that still shows the select-one prompt means no type was
					// chosen, so a toast asks for one for 2000 and nothing is saved.
					if (vm.EditTypeSelection == Strings.drop_down_select_one)
					{
						ToastLayout.ShowToast(new TextToast(Strings.tm_pat_comment_type_req),
											  2000,
											  ToastWrapper.Position.Mid);
						return;
					}
					// The page is not closed here; OnReturnToPatientComments runs once the view
					// model raises SavedOrDeleted.
					vm.SavePatientComment();
				})
			});

            // Each child gets proportional bounds covering the whole bar, so all four share the
            // same area. The title's 55-unit left margin and the icons' right margins keep them
            // apart.
            navAbsolute.Children.Add(cancelButton, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            navAbsolute.Children.Add(titleLabel, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            navAbsolute.Children.Add(deleteButton, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            navAbsolute.Children.Add(saveButton, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

			var typeDrop = new DropDownButton()
			{
				FontSize = 16,
				FontAttributes = FontAttributes.Bold,
				HeightRequest = 30,
				TextColor = Color.White,
				BorderRadius = 5,
				BackgroundColor = Color.FromHex(global::MineVik.MineVik.Resources.Colors.primary),
				HorizontalOptions = LayoutOptions.Fill
			};
			// Each drop-down's text is bound to the view model's current selection text for that
			// field.
			typeDrop.SetBinding(DropDownButton.TextProperty, "EditTypeSelection");
			typeDrop.Clicked += type_drop_Clicked;

			var bpInsDrop = new DropDownButton()
			{
				FontSize = 16,
				FontAttributes = FontAttributes.Bold,
				HeightRequest = 30,
				TextColor = Color.White,
				BorderRadius = 5,
				BackgroundColor = Color.FromHex(global::MineVik.MineVik.Resources.Colors.primary),
				HorizontalOptions = LayoutOptions.Fill
			};
			bpInsDrop.SetBinding(DropDownButton.TextProperty, "EditBpInsSelection");
			bpInsDrop.Clicked += bp_ins_Clicked; 
            
			var patSpecialtyDrop = new DropDownButton()
			{
				FontSize = 16,
				FontAttributes = FontAttributes.Bold,
				HeightRequest = 30,
				TextColor = Color.White,
				BorderRadius = 5,
				BackgroundColor = Color.FromHex(global::MineVik.MineVik.Resources.Colors.primary),
				HorizontalOptions = LayoutOptions.Fill
			};
			patSpecialtyDrop.SetBinding(DropDownButton.TextProperty, "EditPatSpecialtySelection");
			// The specialty drop-down is shown only while MultiSpecVisible is true.
			patSpecialtyDrop.SetBinding(DropDownButton.IsVisibleProperty, "MultiSpecVisible");
			patSpecialtyDrop.Clicked += pat_specialty_Clicked;

			var inputEntry = new BorderedEditor
			{
				FontSize = 14,
				TextColor = Color.Black,
                HeightRequest = 250,
                Placeholder = Strings.ph_add_comment,
				VerticalOptions = LayoutOptions.FillAndExpand,
			};
			// Two-way, so typing writes the comment text back into the view model.
			inputEntry.SetBinding(Editor.TextProperty, "Comment", BindingMode.TwoWay);


			var mainLayout = new StackLayout()
			{
				Padding = new Thickness(15, 10, 15, 10),
				VerticalOptions = LayoutOptions.FillAndExpand,
				Children = 
				{ 
					typeDrop, 
					bpInsDrop, 
                    patSpecialtyDrop,
					inputEntry
				}
			};

            var bodyStackLayout = new StackLayout
            {
                Padding = 0,
                Spacing = 0, 
                Children =
                {
                    navAbsolute,
					mainLayout
                }
            };

            // The body is wrapped in the inherited ActivityIndicator container, and that container
            // becomes the page content.
            ActivityIndicator.Content = bodyStackLayout;

			ActivityIndicator.IsClippedToBounds = true;

            Content = ActivityIndicator;
        }


        void type_drop_Clicked(object sender, EventArgs e)
		{
			// Lists comment types with one radio row per item; the chosen item's Id goes to the
			// view model and the popup closes.
			var listPopup = new BaseListPopup()
            {
				ItemTemplate = new DataTemplate(typeof(RadioCell))

			};

			// The path has no explicit source, so it resolves against the popup's binding context.
			listPopup.SetBinding(BaseListPopup.ItemsSourceProperty, "CommentTypes");
			listPopup.ItemSelected += (sender2, e2) =>
			{
				// Content is cast to SelectableIdItem, so every item in CommentTypes must be one.
				vm.SelectedEditCommentType(((global::MineVik.MobileShared.Models.SelectableIdItem)(e2.Content)).Id);
				PopupLayout.DismissLayout();
			};
			PopupLayout.ShowPopup(listPopup);
        }


        void bp_ins_Clicked(object sender, EventArgs e)
        {
            var listPopup = new BaseListPopup()
            {
                ItemTemplate = new DataTemplate(typeof(RadioCell))
            };

            // Same flow as the type popup, fed from BpInsEditSource.
            listPopup.SetBinding(BaseListPopup.ItemsSourceProperty, "BpInsEditSource");
            listPopup.ItemSelected += (sender2, e2) =>
            {
                vm.SelectedEditBpInsPolicy(((global::MineVik.MobileShared.Models.SelectableIdItem)(e2.Content)).Id);
                PopupLayout.DismissLayout();
            };
            PopupLayout.ShowPopup(listPopup);
        }


        void pat_specialty_Clicked(object sender, EventArgs e)
        {
            var listPopup = new BaseListPopup()
            {
                ItemTemplate = new DataTemplate(typeof(RadioCell))
            };

            // Same flow again, fed from PatSpEditSource.
            listPopup.SetBinding(BaseListPopup.ItemsSourceProperty, "PatSpEditSource");
            listPopup.ItemSelected += (sender2, e2) =>
            {
                vm.SelectedEditPatSpecialty(((global::MineVik.MobileShared.Models.SelectableIdItem)(e2.Content)).Id);
                PopupLayout.DismissLayout();
            };
            PopupLayout.ShowPopup(listPopup);
        }

    }
}
