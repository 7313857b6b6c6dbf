/*
 * Builds a modal page that lists media files from a given path for one entity, lets the user tick
 * files in a list and uploads the selection. A ShareMediaViewModel holds the items and does the
 * work. The page binds its list to that view model and answers its events by showing popups
 * through PopupLayout, and every such handler posts its UI work with
 * Device.BeginInvokeOnMainThread. Sharing ends by raising DoneSharing and popping the modal page,
 * while closing or an upload error clears the shared directory before popping.
 * FilePathToFilenameConverter turns a bound path into its file name for display.
 */
using System;
using MineVik.DataModel.Core;
using MineVik.MineVik.Resources;
using MineVik.MineVik.ViewModels;
using MineVik.MobileShared;
using MineVik.MobileShared.Models;
using MineVik.MobileShared.Popups;
using MineVik.MobileShared.Views;
using Xamarin.Forms;
using Image = Xamarin.Forms.Image;

namespace MineVik.MineVik
{
	public class ShareMediaDocumentsPage : BaseContentPage
	{

		#region variables
        ShareMediaViewModel vm;
        Image send_icon;
        UploadingDocumentsPopup uploading_popup;
		#endregion

		#region Event Handlers
        public event EventHandler<EventArgs> DoneSharing;
		#endregion

		#region Constructors
		public ShareMediaDocumentsPage(enumEntityType entity_type, string entity_id, string path)
		{
			Title = string.Empty;

			//ViewModel
			vm = new ShareMediaViewModel(entity_type, entity_id, path);
            vm.ShowErrorUploadingMedia += delegate {
				Device.BeginInvokeOnMainThread(() =>
				{
					NotificationPopup popup = new NotificationPopup
					{
                        Title = Strings.confirm,
						Message = Strings.notification_upload_doc_error
					};

                    popup.Confirmed += async (s, args) => {
						vm.ClearSharedDirectory();
						await Navigation.PopModalAsync();
					};

					// Background taps are turned off so only the popup's button closes it. Nothing
					// on this page turns them back on, so later popups here keep them off.
					PopupLayout.EnableBackgroundGesture = false;
					PopupLayout.ShowPopup(popup);
				});
            };

             vm.ShowUploadingMedia += delegate(object sender, ContentEventArgs e) {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // The event's Content must hold a boxed int, the total handed to the uploading
                    // popup; any other type throws when unboxed.
                    int total = (int)e.Content;
                    uploading_popup = new UploadingDocumentsPopup(total);
                    uploading_popup.Cancelled += (s, args) => {
                        // Cancelling only tells the view model to stop; this handler does not
                        // close the popup.
                        vm.CancelUpload();
                    };
                    PopupLayout.EnableBackgroundGesture = false;
                    PopupLayout.ShowPopup(uploading_popup);
                });
            };

            vm.UpdateSharingCount += delegate {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Throws if no uploading popup has been created yet, so this event relies on
                    // ShowUploadingMedia being raised first.
                    uploading_popup.UpdateCount();
                });
            };

            vm.DoneSharingMedia += delegate {
                Device.BeginInvokeOnMainThread(async () => {
                    // The page leaves only when a modal page is on the stack. DoneSharing is
                    // raised before the awaited pop, so listeners run while this page is still
                    // shown.
                    if (Navigation.ModalStack != null && Navigation.ModalStack.Count > 0)
                    {
                        OnDoneSharing();
                        await Navigation.PopModalAsync();
                    }
                });
            };

			BindingContext = vm;
            SetupLayout();
		}
		#endregion

		#region Network Layout
		void SetupLayout()
		{
			var colorBarBackground = new BoxView
			{
				Color = Color.FromHex(Colors.primary),
				HeightRequest = 55,
				MinimumHeightRequest = 55,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
            
            var close_icon = new CrossIcon
            {
                IconColor = Color.White,
                LineHeight = 28,
                LineWidth = 3,
                Margin = new Thickness(20, 0, 0, 0),
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            var close_btn = new ContentView
            {
                Content = close_icon,
                HeightRequest = 55,
                WidthRequest = 55,
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.EndAndExpand,
            };

            close_btn.GestureRecognizers.Add(new TapGestureRecognizer
			{
                Command = new Command(() => {
                    // Closing asks for confirmation. Confirming clears the shared directory and
                    // pops this modal page without dismissing the popup first, while cancelling
                    // just removes the popup.
                    var popup = new ConfirmPopup
                    {
                        Title = Strings.confirm,
                        Message = Strings.confirm_reshare,
                        ConfirmBtnText = Strings.confirm.ToUpper(),
                        DenyBtnText = Strings.cancel.ToUpper()
                    };

                    popup.Confirmed += async (s, args) => {
                        vm.ClearSharedDirectory();
                        await Navigation.PopModalAsync();
                    };
                    popup.Cancelled += (s, args) => {
                        PopupLayout.DismissLayout();
                    };

                    // EnableBackgroundGesture is not set here, so background taps close this popup
                    // only if no earlier popup on the page turned them off.
                    PopupLayout.ShowPopup(popup);


                })
			});

            var title = new Label
            {
                Text = Strings.share_title,
                FontSize = 20,
                Margin = new Thickness(60, 0, 0, 0),
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            send_icon = new Image
            {
                Source = "baseline_send.png",
                HeightRequest = 35,
                WidthRequest = 35,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };

            var send_btn = new ContentView
            {
                Content = send_icon,
                HeightRequest = 55,
                WidthRequest = 55,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(0, 0, 20, 0),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };

            send_btn.GestureRecognizers.Add(new TapGestureRecognizer
			{
                Command = new Command(() => {
                    // With every item ticked and at least one present, the upload starts at once
                    // with no prompt. For example, 3 items with 3 selected upload directly, 3 with
                    // 2 selected ask first, and 3 with 0 show a toast.
                    if(vm.ShareItemCount > 0 && (vm.ShareItemCount == vm.ShareItemSelectedCount)){
                        vm.UploadDocumentFiles();   
                        return;
                    }

                    if (vm.ShareItemSelectedCount > 0)
                    {
                        var popup = new ConfirmPopup
                        {
                            Title = Strings.confirm,
                            Message = Strings.confirm_unchecked_upload,
                            ConfirmBtnText = Strings.confirm.ToUpper(),
                            DenyBtnText = Strings.cancel.ToUpper()
                        };

                        popup.Confirmed += (s, args) => {
                            vm.UploadDocumentFiles();
                            // Upload popups from the view model are posted to the main thread, so
                            // they show only after this dismiss has started; DismissLayout's check
                            // of the current popup then leaves the new one in place.
                            PopupLayout.DismissLayout();
                        };

                        popup.Cancelled += (s, args) => {
                            PopupLayout.DismissLayout();

                        };

                        PopupLayout.ShowPopup(popup);
                    }
                    else
                        ToastLayout.ShowToast(new TextToast(Strings.label_select_documents_share), 2000, ToastWrapper.Position.Mid);
                })
			});
            var headerBar = new AbsoluteLayout
            {
                HeightRequest = 55,
                MinimumHeightRequest = 55,
                BackgroundColor = Color.FromHex(Colors.primary),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // With Y and height proportional, the X and width values are device units (the send
            // button's X is proportional too): a 55-wide, full-height slot at the left or right edge.
            headerBar.Children.Add(colorBarBackground, new Rectangle(0, 0, 55, 1), AbsoluteLayoutFlags.YProportional | AbsoluteLayoutFlags.HeightProportional);
            headerBar.Children.Add(title, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            headerBar.Children.Add(send_btn, new Rectangle(1, 0, 55, 1), AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.YProportional | AbsoluteLayoutFlags.HeightProportional);
            // The close button is added last, so it is drawn above the full-width title at the
            // left edge.
            headerBar.Children.Add(close_btn, new Rectangle(0, 0, 55, 1), AbsoluteLayoutFlags.YProportional | AbsoluteLayoutFlags.HeightProportional);

			var media_list = new ListView
			{
				Footer = "",
                HasUnevenRows = true,
				BackgroundColor = Color.Transparent,
                ItemTemplate = new DataTemplate(typeof(ShareMediaViewCell))
			};

			media_list.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "MediaItemSource");

			media_list.ItemSelected += (sender, e) =>
			{
				// Clearing SelectedItem below raises ItemSelected again with null, which this
				// check ignores; clearing also lets the same row be tapped again.
				if (e.SelectedItem == null)
					return;
                
                vm.MediaTapped((SelectableItem)media_list.SelectedItem);
				media_list.SelectedItem = null;

			};
            
            var main_sl = new StackLayout
            {
                Spacing = 0,
                Children =
                {
                    headerBar,
                    media_list
                }
            };

			Content = main_sl;
		}

		#endregion

        void OnDoneSharing() {
            if (DoneSharing != null)
                DoneSharing(this, EventArgs.Empty);
        }

        public void RefreshDocuments() {
            vm.RefreshDocuments();
        }

	}

    /// <summary>
    /// One-way converter for bindings: null becomes an empty string, and a path such as
    /// "docs/report.pdf" becomes "report.pdf"; a non-string value throws on the cast, and
    /// ConvertBack always throws NotSupportedException.
    /// </summary>
    public class FilePathToFilenameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string filename = string.Empty;
            if (value != null){
                filename = System.IO.Path.GetFileName((string)value);
            } 
            return filename;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
