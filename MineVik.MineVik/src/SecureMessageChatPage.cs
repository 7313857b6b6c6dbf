/*
 * Builds a chat screen for one conversation whose state lives in a SecureMessageViewModel, which
 * is used as the binding context for nearly every control. The constructor first connects the view
 * model's events and several MessagingCenter messages to UI reactions such as toasts, popups,
 * modal pages and animations, and then calls SetupLayout to create the controls. The attachment
 * panel is one animated state shared by five views: when it opens, the plus icon turns to 135
 * degrees, the list, gradient and input bar move up 180 units, and attach_layout moves from 180 to
 * 0. Several handlers run the reverse animation to close it. On iOS, keyboard messages and editor
 * height changes resize the message list. OnExit calls the view model's OnExit and removes the
 * MessagingCenter subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Xamarin.Essentials;
using Xamarin.Forms;

using MineVik.DataModel.Core;
using MineVik.MobileShared;
using MineVik.MobileShared.Converters;
using MineVik.MobileShared.Popups;
using MineVik.MobileShared.SecureMessage;
using MineVik.MobileShared.ViewTemplates;
using MineVik.MobileShared.Models;
using MineVik.MobileShared.Views;

using MineVik.MineVik.ViewModels;
using MineVik.MineVik.Models;

using ImageCircle.Forms.Plugin.Abstractions;
using NControl.Controls;

namespace MineVik.MineVik
{
	/// <summary>
	/// Page whose controls are created in code; the fields below hold the views that event handlers
	/// animate or resize after SetupLayout has built them.
	/// </summary>
	public class SecureMessageChatPage : BaseContentPage
	{
		/// <summary>
		/// Tracks the lock button state. The lock button handler flips it together with
		/// vm.SecureMessagingMode, which keeps the two in step. Set to true in the constructor.
		/// </summary>
		bool lock_on;
		/// <summary>
		/// Supplies the data for every binding on the page and receives all user actions; the
		/// constructor sets it as BindingContext.
		/// </summary>
		SecureMessageViewModel vm;

		/// <summary>
		/// Rounded frame around the editor and send icon; it is the right-hand child of
		/// add_message_layout.
		/// </summary>
		Frame text_frame;
		/// <summary>
		/// Its Rotation is the open/closed flag for the attachment panel: 0 means closed and 135
		/// means open. add_btn, SecureMessageModeUpdated and the editor focus handler all read or
		/// reset it.
		/// </summary>
		PlusIcon plus_icon;
		/// <summary>
		/// Overlay whose StartColor is transparent and EndColor is the page background. It moves
		/// with the list when the attachment panel opens.
		/// </summary>
		GradientView gradient;
		/// <summary>
		/// Input bar holding the buttons and the text frame. Its Height and TranslationY also
		/// decide where the recent_ai spinner is placed.
		/// </summary>
		StackLayout add_message_layout;
		/// <summary>
		/// Background-coloured box placed under the attachment panel; it is added to the page only
		/// on iOS.
		/// </summary>
		BoxView attach_cover;
		/// <summary>
		/// Attachment panel with the gallery preview and the file button. It starts at TranslationY
		/// 180, which keeps it out of view until add_btn moves it to 0.
		/// </summary>
		StackLayout attach_layout;

		ScrollView sub_scroll;
		/// <summary>
		/// Message list. Its height is managed by hand on iOS, and its TranslationY shows whether
		/// the attachment panel is open.
		/// </summary>
		ChatStream list_view;
		/// <summary>
		/// Row of attachments for the message being written; it is bound to NewMessage.Attachments.
		/// </summary>
		SecureMessageNewAttachmentList attachment_list;
		BaseEditor editor;

		/// <summary>
		/// Root layout of the page. The content stack and the overlays all share the full-page
		/// rectangle, so a child added later is drawn above earlier ones.
		/// </summary>
		AbsoluteLayout page_content;
		/// <summary>
		/// Vertical stack of header, list and input bar. UpdateChatListHeight reads its height to
		/// compute the list height.
		/// </summary>
		StackLayout page_content_stack;
		/// <summary>
		/// Holds the nav bar and the collapsible info section; its height is subtracted when sizing
		/// the list.
		/// </summary>
		StackLayout page_content_header_stack;

		/// <summary>
		/// Round spinner shown while newer messages load after the list is scrolled past its
		/// bottom.
		/// </summary>
		ViewButton recent_ai;

		/// <summary>
		/// Plus button that opens and closes the attachment panel. It is disabled and half
		/// transparent while secure messaging mode is off.
		/// </summary>
		ViewButton add_btn;

		/// <summary>
		/// Starts false, so the first ScrollPastBottom is ignored and only sets this flag. Every
		/// later one, while no fetch is running, loads recent messages.
		/// </summary>
		bool blocked_first_scroll;
		bool send_enabled;
		bool is_modal;

		public event EventHandler DidCompleteInitialLoad;
		public event EventHandler DidInsertNextPage;
		public event EventHandler WillInsertNextPage;

		/// <summary>
		/// Last keyboard height received from OnShowKeyboard on iOS. UpdateChatListHeight adds it
		/// to the list height.
		/// </summary>
		double keyboard_height;

		/// <summary>
		/// Handlers registered here use controls that SetupLayout only creates at the end of this
		/// constructor, so they need the view model to wait until construction finishes before
		/// raising these events.
		/// </summary>
		public SecureMessageChatPage(SecureMessageViewModel m, bool modal = false)
		{
			Title = MineVik.Resources.Strings.title_chat;

            // The page draws its own nav bar in BuildNavBar, so the shared navigation bar is
            // hidden.
            HideNavBar = true;

            vm = m;
			is_modal = modal;
			BindingContext = vm;
			lock_on = true;

			keyboard_height = 0;

			//////////////////////////////////////////////////////
			// event handlers
			//////////////////////////////////////////////////////

			vm.DoneGettingLatestMessages += async (sender, e) =>
			{
				// Moves the spinner back to its resting place and fades it out. The target Y is
				// TranslationY minus Height of the input bar plus half the spinner height. With a
				// bar at 0 and 60 tall and a spinner 50 tall, that is 0 - 60 + 25 = -35, which is
				// 100 units below the -135 used while loading.
				await Task.WhenAll
				(
					recent_ai.TranslateTo(0, add_message_layout.TranslationY - add_message_layout.Height + recent_ai.Height / 2),
					recent_ai.FadeTo(0)
				);
			};

			vm.AttachmentLimitReached += (sender, e) =>
			{
				// UI changes are posted to the main thread because the view model can raise this
				// event from any thread.
				Device.BeginInvokeOnMainThread(() =>
				{
					var popup = new TextToast(MineVik.Resources.Strings.lbl_attach_limit_reach);
                    ToastLayout.ShowToast(popup, ToastWrapper.Position.Mid);
				});
			};
			vm.ShowPreviewPage += (sender, e) =>
			{
				Device.BeginInvokeOnMainThread(async () =>
				{
					// The preview page shares this view model. Next and previous only change
					// view-model state, and the preview shows the change through its bindings.
					var sip = new SecureImagesPreviewPage();
					sip.BindingContext = vm;
					sip.NextImage += (s, args) =>
					{
						vm.NextPreviewImage();
					};
					sip.PreviousImage += (s, args) =>
					{
						vm.PreviousPreviewImage();
					};
					sip.SaveImage += (s, args) =>
					{
						vm.ImageDownload();
					};
					await Navigation.PushModalAsyncSingle(sip);
				});
			};
			vm.ScrollToItem += (sender, e) =>
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					// Jumps to the item without animating; MakeVisible scrolls only as far as
					// needed to bring the item into view.
					list_view.ScrollTo(e.Content as SecureMessageItem, ScrollToPosition.MakeVisible, false);
				});
			};
			vm.ShowDownloadConfirmation += (sender, e) =>
			{
				// Reads the attachment before posting to the main thread; the confirm handler then
				// downloads exactly this item.
				var attachment = e.Content as SecureMessageAttachmentItem;

				Device.BeginInvokeOnMainThread(() =>
				{
					// Asks the user before saving. Only Confirmed starts vm.DocumentDownload, and
					// both buttons dismiss the popup layout.
					var popup = new ConfirmPopup()
					{
						Message = MineVik.Resources.Strings.lbl_save_attach_downloads,
						DenyBtnText = MineVik.Resources.Strings.btn_cancel,
						ConfirmBtnText = MineVik.Resources.Strings.btn_save
					};
					popup.Confirmed += (s, args) => {
						vm.DocumentDownload(attachment);
						PopupLayout.DismissLayout();
					};
					popup.Cancelled += (s, args) => {
						PopupLayout.DismissLayout();
					};
					PopupLayout.ShowPopup(popup);
				});
			};
			vm.SecureMessageModeUpdated += (sender, e) =>
			{
				Device.BeginInvokeOnMainThread(async () =>
				{
					// Enables the attachment button only in secure messaging mode. When the mode
					// is turned off, an open panel is also closed so attachments cannot stay
					// reachable.
					if (vm.SecureMessagingMode)
					{
						add_btn.IsEnabled = true;
						add_btn.Opacity = 1;
					}
					else
					{
						add_btn.IsEnabled = false;
						add_btn.Opacity = 0.5;
						// A non-zero rotation means the panel is open. These five animations are
						// the same close sequence used by add_btn, send and back.
						if (plus_icon.Rotation != 0)
						{
							await Task.WhenAll(
								plus_icon.RotateTo(0),
								list_view.TranslateTo(0,0),
								gradient.TranslateTo(0, 0),
								add_message_layout.TranslateTo(0,0),
								attach_layout.TranslateTo(0,180)
							);
						}
					}
				});
			};
			vm.MessagingNotPossible += (sender, e) => {
				Device.BeginInvokeOnMainThread(async () =>
				{
					// Tells the user that messaging is not possible and leaves the conversation
					// once they confirm.
					var popup = new NotificationPopup()
					{
						Title = MineVik.Resources.Strings.popup_no_sms_num_title,
						Message = MineVik.Resources.Strings.popup_no_sms_num_msg
					};
					popup.Confirmed += async (s, args) =>
					{
						// Turns the background gesture back on, because it is switched off below
						// while this popup is shown.
						PopupLayout.EnableBackgroundGesture = true;
						// In modal use the page is simply popped. Otherwise messaging is
						// initialised again and the menu's Detail is replaced with a group page
						// built on the same view model.
						if (is_modal)
						{
							await Navigation.PopModalAsync();
						}
						else
						{
							vm.MessagingCenterInit();
							
							HamburgerMenu.mdp.Detail = new SecureMessageGroupPage(vm, false);
						}
						PopupLayout.DismissLayout();
					};
					// Turned off while this popup is visible and restored in the Confirmed handler
					// above.
					PopupLayout.EnableBackgroundGesture = false;
					PopupLayout.ShowPopup(popup);
				});
			};

			//////////////////////////////////////////////////////
			// event subscriptions
			//////////////////////////////////////////////////////
			MessagingCenter.Subscribe<SecureMessageItem>(this, "IncomingMessageLongPress", smi =>
			{
				// Does nothing while another popup is open. Otherwise it builds a menu for the
				// long-pressed incoming message.
				Device.BeginInvokeOnMainThread(async () => {
					if (!PopupLayout.IsPopupActive)
					{
						var options = new List<SelectableIdItem>();
						// The menu offers the opposite of the message's current unread state, so
						// exactly one of the two read options appears.
						if (vm.IsMessageMarkedAsUnread(smi.MessageId))
						{
							options.Add(new SelectableIdItem() { Title = MineVik.Resources.Strings.lbl_mark_as_read });
						}
						else
						{
							options.Add(new SelectableIdItem() { Title = MineVik.Resources.Strings.lbl_mark_as_unread });
						}
						// The copy option is left out of the menu when the program setting turns
						// the clipboard off.
						if (!Program.GetDisableClipboard())
						{
							options.Add(new SelectableIdItem() { Title = MineVik.Resources.Strings.lbl_copy_to_clipboard });
						}
						var popup = new BaseListPopup()
						{
							ItemsSource = options,
							ItemTemplate = new DataTemplate(typeof(TextOnlyCell))
						};
						popup.ItemSelected += async (sender, e) =>
						{
							// The choice is matched by comparing its Title with the resource
							// strings, so each option's title must stay unique.
							var selection = e.Content as SelectableIdItem;
							if (selection.Title == MineVik.Resources.Strings.lbl_mark_as_read)
							{
								vm.RemoveMessageFromUnreadList(smi.MessageId);
							}
							if (selection.Title == MineVik.Resources.Strings.lbl_mark_as_unread)
							{
								vm.AddMessageToUnreadList(smi.MessageId);
							}
							else if (selection.Title == MineVik.Resources.Strings.lbl_copy_to_clipboard)
							{
								// Copying is skipped while a toast is already showing, so two copy
								// toasts never overlap.
								if (!ToastLayout.IsToastActive)
								{
									Vibration.Vibrate();
									await Clipboard.SetTextAsync(smi.Message);
									var toast = new TextToast(MineVik.Resources.Strings.copied_to_clipboard);
									ToastLayout.ShowToast(toast, ToastWrapper.Position.Bot);
								}
							}
							// Every choice ends by turning off the background gesture again and
							// closing the popup.
							PopupLayout.EnableBackgroundGesture = false;
							PopupLayout.DismissLayout();
						};
						// The background gesture is enabled while the options menu is shown and
						// turned off again when a choice is made.
						PopupLayout.EnableBackgroundGesture = true;
						PopupLayout.ShowPopup(popup);
					}
				});
			}, null);
			MessagingCenter.Subscribe<SecureMessageItem>(this, "OutgoingMessageLongPress", smi =>
			{
				// A long press on an outgoing message always vibrates and shows a toast, unless a
				// toast is already active. When the clipboard is disabled, the text is not copied
				// and a different toast message is shown instead.
				Device.BeginInvokeOnMainThread(async () => {
					if (!ToastLayout.IsToastActive)
					{
                        var toast_msg = MineVik.Resources.Strings.copied_to_clipboard;
                        Vibration.Vibrate();
                        if (Program.GetDisableClipboard() == true)
                        {
                            toast_msg = MineVik.Resources.Strings.copied_to_clipboard_disabled;
                        }
                        else
						{
							await Clipboard.SetTextAsync(smi.Message);
						}
						var popup = new TextToast(toast_msg);
						ToastLayout.ShowToast(popup, ToastWrapper.Position.Bot);
					}
				});
			}, null);
			// Resend requests arrive from elsewhere in the app and are passed to the view model.
			MessagingCenter.Subscribe<string, SecureMessageItem>(this, "ResendMessage", (sender, item) =>
			{
				vm.ResendMessage(item);
			}, null);
			// When the app resumes, messages are fetched again and the camera roll thumbnails are
			// refreshed.
			MessagingCenter.Subscribe<string, string>(this, "OnResume", (sender, args) =>
			{
				vm.GetMessages();
				vm.RefreshCameraRoll();
			}, null);
			// Keyboard messages are handled only on iOS; there the list height is set by hand
			// instead of by layout.
			if (Device.RuntimePlatform == "iOS")
			{
				MessagingCenter.Subscribe<string, double>(this, "OnShowKeyboard", (sender, args) =>
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						// Stores the reported height first, because UpdateChatListHeight reads the
						// field.
						keyboard_height = args;
						UpdateChatListHeight();
					});
				}, null);
				MessagingCenter.Subscribe<string>(this, "OnHideKeyboard", (sender) =>
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						// Hiding the keyboard returns the list to its flexible default size.
						ResetChatListHeight();
					});
				}, null);
			}
			SetupLayout();
		}
		protected override void OnAppearing()
		{
			base.OnAppearing();
			// On iOS the list is reset each time the page appears, so a height left over from an
			// earlier keyboard does not remain.
			if(Device.RuntimePlatform == Device.iOS)
			{
				ResetChatListHeight();
			}
			// Gallery thumbnails are refreshed every time the page appears.
			vm.RefreshCameraRoll();
		}
		void UpdateChatListHeight()
		{
			// List height is the content stack minus the header and the input bar, plus the stored
			// keyboard height. Example: 800 - 95 - 60 + 300 = 945. With no keyboard, where
			// keyboard_height is 0, the result is 645.
			list_view.HeightRequest = (page_content_stack.Height - page_content_header_stack.Height - add_message_layout.Height) + keyboard_height;
			list_view.MinimumHeightRequest = list_view.HeightRequest;
			// Start makes layout use the fixed height request instead of stretching the list.
			list_view.VerticalOptions = LayoutOptions.Start;
		}
		void ResetChatListHeight()
		{
			// Returns to the same 200 minimum that SetupLayout sets on iOS, and lets FillAndExpand
			// size the list again.
			list_view.HeightRequest = 200;
			list_view.MinimumHeightRequest = 200;
			list_view.VerticalOptions = LayoutOptions.FillAndExpand;
		}
		/// <summary>
		/// Stops the page reacting to messages once it is left. Each Unsubscribe uses the same type
		/// arguments as its Subscribe call, because MessagingCenter matches subscriptions on those
		/// types.
		/// </summary>
		public override void OnExit()
		{
			base.OnExit();
			vm.OnExit();
			//resetting subscriptions
			MessagingCenter.Unsubscribe<string, SecureMessageItem>(this, "ResendMessage");
			MessagingCenter.Unsubscribe<string, string>(this, "OnResume");
			MessagingCenter.Unsubscribe<SecureMessageItem>(this, "IncomingMessageLongPress");
			MessagingCenter.Unsubscribe<SecureMessageItem>(this, "OutgoingMessageLongPress");
			MessagingCenter.Unsubscribe<string, double>(this, "OnShowKeyboard");
			MessagingCenter.Unsubscribe<string>(this, "OnHideKeyboard");
		}
		/// <summary>
		/// Creates every control, connects it to the view model, and builds the control tree. The
		/// spinner, attachment panel, iOS cover, empty label and busy indicator are added over the
		/// content stack in that order, so each one is drawn above the earlier ones.
		/// </summary>
		void SetupLayout()
		{
			var bg_color = Color.FromHex("#D3D3D3");
			// Starts invisible and disabled; only ScrollPastBottom fades it in.
			recent_ai = new ViewButton
			{
				ShapeType = ShapeType.Oval,
				Color = Color.White,
				StrokeWidth = 0.5f,
				StrokeColor = Color.Gray,
				WidthRequest = 50,
				MinimumWidthRequest = 50,
				HeightRequest = 50,
				MinimumHeightRequest = 50,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.End,
				Opacity = 0,
				IsEnabled = false,
				View = new ActivityIndicator()
				{
					IsRunning = true,
					InputTransparent = true,
					WidthRequest = 30,
					MinimumWidthRequest = 30,
					HeightRequest = 30,
					MinimumHeightRequest = 30,
					Color = Color.FromHex(MineVik.Resources.Colors.aquarium_primary),
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.Center
				}
			};
			recent_ai.RemoveGesture();

			// RecycleElement reuses cell views while scrolling, so each cell gets its content
			// through bindings from the template selector.
			list_view = new ChatStream(ListViewCachingStrategy.RecycleElement)
			{
				BackgroundColor = bg_color,
				ItemTemplate = new SecureMessageTemplateSelector()
			};
			list_view.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "Messages");
			list_view.SetBinding(ListView.IsPullToRefreshEnabledProperty, "PullEnabled");
			// Turns on the Android fast-scroll thumb; other platforms ignore this setting.
			Xamarin.Forms.PlatformConfiguration.AndroidSpecific.ListView.SetIsFastScrollEnabled(list_view.On<Xamarin.Forms.PlatformConfiguration.Android>(), true);
			// Pull-to-refresh, enabled through PullEnabled, fetches messages again.
			list_view.Refreshing += (s, e) =>
			{
				vm.GetMessages();
			};
			// Item visibility is reported to the view model, which receives each item as it enters
			// or leaves the screen.
			list_view.ItemAppearing += (s, e) =>
			{
				vm.ItemAppearing(e.Item as SecureMessageItem);
			};
			list_view.ItemDisappearing += (s, e) =>
			{
				vm.ItemDisappearing(e.Item as SecureMessageItem);
			};
			list_view.ScrollPastBottom += async (s, e) =>
			{
				// Runs only when no fetch of latest messages is in progress. The first qualifying
				// event just sets blocked_first_scroll, and later ones fetch and show the spinner
				// 100 units above its rest position.
				if(!vm.GettingLatestMessages())
				{
					if(blocked_first_scroll)
					{
						vm.GetRecentMessages();
						await Task.WhenAll
						(
							recent_ai.TranslateTo(0, add_message_layout.TranslationY - add_message_layout.Height + recent_ai.Height / 2 - 100),
							recent_ai.FadeTo(1)
						);
					}
					else
					{
						blocked_first_scroll = true;
					}
				}
			};

			// iOS starts with a small fixed height. UpdateChatListHeight and ResetChatListHeight
			// change it from then on.
			if (Device.RuntimePlatform == "iOS")
			{
				list_view.HeightRequest = 200;
				list_view.MinimumHeightRequest = 200;
			}
			gradient = new GradientView
			{
				StartColor = Color.Transparent,
				EndColor = bg_color,
				InputTransparent = true,
				HeightRequest = Device.OnPlatform<int>(20, 50, 0),
				MinimumHeightRequest = Device.OnPlatform<int>(20, 50, 0),
				VerticalOptions = LayoutOptions.End,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};

			var text = new SvgImage
			{
				SvgAssemblyType = typeof(Resources.SVG.ResourceLoader),
				SvgResource = typeof(Resources.SVG.ResourceLoader).Namespace + ".text_snippet.svg",
				ColorMapping = "#000000=#FFFFFF",
				VerticalOptions = LayoutOptions.Center,
				HeightRequest = 20,
				WidthRequest = 20
			};
			var template_btn = new ViewButton
			{
				Padding = 0,
				Margin = new Thickness(0, 0, 0, 3),
				ShapeType = ShapeType.Oval,
				Color = Color.FromHex(MineVik.Resources.Colors.primary),
				StrokeWidth = 0,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				WidthRequest = Device.OnPlatform<int>(30, 40, 0),
				MinimumWidthRequest = Device.OnPlatform<int>(30, 40, 0),
				HeightRequest = Device.OnPlatform<int>(30, 40, 0),
				MinimumHeightRequest = Device.OnPlatform<int>(30, 40, 0),
				DisableClickAnimation = true,
				View = text
			};
			// Opens the template page as a modal page on the same view model.
			template_btn.Clicked += async (object sender, EventArgs e) =>
			{
				await Navigation.PushModalAsyncSingle(new SecureMessageTemplatePage(vm));
			};

			var loc_icon = new Image()
			{
				Source = "lock_white.png",
				HeightRequest = 20,
				WidthRequest = 20,
				VerticalOptions = LayoutOptions.Center
			};
			var loc_btn = new ViewButton
			{
				Padding = 0,
				Margin = new Thickness(0, 0, 0, 3),
				ShapeType = ShapeType.Oval,
				Color = Color.FromHex(MineVik.Resources.Colors.primary),
				StrokeWidth = 0,
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.End,
				WidthRequest = Device.OnPlatform<int>(30, 40, 0),
				MinimumWidthRequest = Device.OnPlatform<int>(30, 40, 0),
				HeightRequest = Device.OnPlatform<int>(30, 40, 0),
				MinimumHeightRequest = Device.OnPlatform<int>(30, 40, 0),
				DisableClickAnimation = true,
				View = loc_icon
			};
			// Flips the icon and secure messaging mode together. Setting vm.SecureMessagingMode is
			// what leads to SecureMessageModeUpdated enabling or disabling add_btn.
			loc_btn.Clicked += async (object sender, EventArgs e) =>
			{
				if (lock_on)
				{
					loc_icon.Source = "lock_open_white.png";
					vm.SecureMessagingMode = false;
					lock_on = false;
				}
				else
				{
					loc_icon.Source = "lock_white.png";
					vm.SecureMessagingMode = true;
					lock_on = true;
				}
			};

			plus_icon = new PlusIcon
			{
				IconColor = Color.White
			};
			add_btn = new ViewButton
			{
				Padding = 0,
				Margin = new Thickness(0, 0, 0, 3),
				ShapeType = ShapeType.Oval,
				Color = Color.FromHex(MineVik.Resources.Colors.primary),
				StrokeWidth = 0,
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.End,
				WidthRequest = Device.OnPlatform<int>(30, 40, 0),
				MinimumWidthRequest = Device.OnPlatform<int>(30, 40, 0),
				HeightRequest = Device.OnPlatform<int>(30, 40, 0),
				MinimumHeightRequest = Device.OnPlatform<int>(30, 40, 0),
				DisableClickAnimation = true,
				View = plus_icon
			};
			// Reads plus_icon.Rotation as the panel state. Opening moves list, gradient and bar up
			// 180 units while attach_layout moves from 180 to 0, so the panel slides in beneath
			// the bar; closing reverses every value.
			add_btn.Clicked += async (object sender, EventArgs e) =>
			{
				if (plus_icon.Rotation == 0)
				{
					await Task.WhenAll(
						plus_icon.RotateTo(135),
						list_view.TranslateTo(0, -180),
						gradient.TranslateTo(0, -180),
						add_message_layout.TranslateTo(0, -180),
						attach_layout.TranslateTo(0, 0)
					);
				}
				else
				{
					await Task.WhenAll(
						plus_icon.RotateTo(0),
						list_view.TranslateTo(0, 0),
						gradient.TranslateTo(0, 0),
						add_message_layout.TranslateTo(0, 0),
						attach_layout.TranslateTo(0, 180)
					);
				}
			};
			// Fixed 80-unit strip that is visible only while the new message has attachments.
			attachment_list = new SecureMessageNewAttachmentList()
			{
				HeightRequest = 80,
				MinimumHeightRequest = 80,
				DeleteColor = Color.FromHex(MineVik.Resources.Colors.aquarium_primary),
				VerticalOptions = LayoutOptions.End,
			};
			attachment_list.SetBinding(VisualElement.IsVisibleProperty, "HasNewAttachments");
			attachment_list.SetBinding(SecureMessageNewAttachmentList.AttachmentsProperty, "NewMessage.Attachments");
			attachment_list.AttachmentSelected += (sender, e) =>
			{
				vm.NewSelectedAttachment(e.Content as SecureMessageAttachmentItem);
			};
			attachment_list.AttachmentDeleted += (sender, e) =>
			{
				vm.DeleteNewAttachment(e.Content as SecureMessageAttachmentItem);
			};
			// The editor grows with its text. The new height reaches the list sizing through the
			// PropertyChanged handler below.
			editor = new BaseEditor
			{
				AutoSize = EditorAutoSizeOption.TextChanges,
				Keyboard = Keyboard.Text,
				VerticalOptions = LayoutOptions.End,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			// Two-way, so text typed here is the TextMessage that the view model sends.
			editor.SetBinding(Editor.TextProperty, "TextMessage", BindingMode.TwoWay);
			editor.SetBinding(Editor.PlaceholderProperty, "Placeholder");
			editor.Focused += (async (sender, e) => {
				// On Android, focusing the editor closes the attachment panel at once with 1 ms
				// animations that are not awaited.
				if (Device.RuntimePlatform == "Android")
                {
                    plus_icon.RotateTo(0, 1);
                    list_view.TranslateTo(0, 0, 1);
                    gradient.TranslateTo(0, 0, 1);
                    add_message_layout.TranslateTo(0, 0, 1);
                    attach_layout.TranslateTo(0, 180, 1);
                }
		    });
			editor.Unfocused += (async (sender, e) => {
		    });
		    editor.PropertyChanged += (sender, e) =>
		    {

                // On iOS the editor's auto-size changes the input bar height, so the list height
                // is computed again.
                if (Device.RuntimePlatform == "iOS" && e.PropertyName == "Height")
                {
                    UpdateChatListHeight();
                }
            };

			// Invisible tap target for the send icon, sized in device units. Its right and bottom
			// padding keep the icon off the frame edge.
			var send_click = new ContentView
			{
				InputTransparent = false,
				BackgroundColor = Color.Transparent,
				MinimumHeightRequest = Size.DeviceDimensionSize(30),
				HeightRequest = Size.DeviceDimensionSize(30),
				MinimumWidthRequest = Size.DeviceDimensionSize(30),
				WidthRequest = Size.DeviceDimensionSize(30),
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.End,
				Padding = new Thickness(0, 0, 10, 3),
				Content = new SvgImage
				{
					BackgroundColor= Color.Transparent,
					SvgAssemblyType = typeof(Resources.SVG.ResourceLoader),
					SvgResource = typeof(Resources.SVG.ResourceLoader).Namespace + ".send.svg",
					ColorMapping = "#231F20=#D32F2F",
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.Center
				}
			};

			// send icon gesture
			send_click.GestureRecognizers.Add(new TapGestureRecognizer
			{
				Command = new Command(() =>
				{
					// Sends first, then closes the attachment panel almost instantly and forces a
					// layout pass on page_content so the resized views are measured again.
					vm.SendMessage();
					Device.BeginInvokeOnMainThread(async () =>
					{
						await Task.WhenAll(
							plus_icon.RotateTo(0, 1),
							list_view.TranslateTo(0, 0, 1),
							gradient.TranslateTo(0, 0, 1),
							add_message_layout.TranslateTo(0, 0, 1),
							attach_layout.TranslateTo(0, 180, 1)
						);
						page_content.ForceLayout();
					});
				})
			});

			var sub_layout = new StackLayout
			{
				Spacing = 10,
				VerticalOptions = LayoutOptions.End,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Children = { attachment_list, editor }
			};

			// Two columns: the editor stack takes the remaining width with a star column, and the
			// send icon gets a fixed 40 units.
			var sub_grid = new Grid
			{
				ColumnSpacing = 5
			};
			sub_grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
			sub_grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
			sub_grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(40) });
			sub_grid.Children.Add(sub_layout, 0, 0);
			sub_grid.Children.Add(send_click, 1, 0);

			text_frame = new Frame
			{
				Padding = 0,
				CornerRadius = 5,
				IsClippedToBounds = true,
				VerticalOptions = LayoutOptions.End,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Content = sub_grid
			};
			text_frame.SizeChanged += (sender, e) =>
			{
				Device.BeginInvokeOnMainThread(() =>
				{
				});
			};

			var secure_stack = new StackLayout
			{
				Margin = new Thickness(0,0,0,-5),
				Orientation = StackOrientation.Horizontal,
				Children = { loc_btn, add_btn }
			};
			// The lock and plus buttons are shown only when IsSecureEnabled is true.
			secure_stack.SetBinding(VisualElement.IsVisibleProperty, "IsSecureEnabled");

			var button_stack = new StackLayout
			{
				Spacing = 0,
				Margin = new Thickness(0),
				VerticalOptions = LayoutOptions.EndAndExpand,
				Children = {
					template_btn,
					secure_stack
				}
			};
			add_message_layout = new StackLayout
			{
				Margin = 10,
				Spacing = 10,
				BackgroundColor = bg_color,
				Orientation = StackOrientation.Horizontal,
				Children = {
					button_stack,
					text_frame
				}
			};
			// The whole input bar is hidden when sending messages is not enabled.
			add_message_layout.SetBinding(VisualElement.IsVisibleProperty, "SendMessagesEnabled");
			add_message_layout.PropertyChanged += (sender, e) =>
			{
				// Keeps the spinner tied to the bar, using the same formula as the view-model
				// handler. When the panel opens and the bar's TranslationY drops by 180, the
				// spinner rises by the same amount.
				if (e.PropertyName == HeightProperty.PropertyName || e.PropertyName == TranslationYProperty.PropertyName)
				{
					recent_ai.TranslationY = add_message_layout.TranslationY - add_message_layout.Height + recent_ai.Height / 2;
				}
			};

			var attachment_gallery_view = new SecureGalleryPreview
			{
				BackgroundColor = Color.White,
				HeightRequest = 100,
				MinimumHeightRequest = 100
			};
			attachment_gallery_view.SetBinding(SecureGalleryPreview.PreviewThumbnailsProperty, "GalleryPreviewThumbnails");
			// Camera, picker and thumbnail taps from the gallery strip are each passed to the view
			// model.
			attachment_gallery_view.TakePicture += (sender, e) =>
			{
				vm.TakePicture();
			};
			attachment_gallery_view.PicturePicker += (sender, e) =>
			{
				vm.PicturePicker();
			};
			attachment_gallery_view.SelectedImage += (sender, e) =>
			{
				vm.PreviewSelectedImage(e.Content as GalleryPreviewItem);
			};

			// Starts 100 units down; it is added to the page only on iOS.
			attach_cover = new BoxView
			{
				BackgroundColor = bg_color,
				VerticalOptions = LayoutOptions.End,
				HeightRequest = 100,
				MinimumHeightRequest = 100,
				TranslationY = 100
			};

		    var attach_img = new SvgImage
			{
				SvgAssemblyType = typeof(Resources.SVG.ResourceLoader),
				SvgResource = typeof(Resources.SVG.ResourceLoader).Namespace + ".attach_file.svg",
				VerticalOptions = LayoutOptions.Center,
				HeightRequest = 30,
				WidthRequest = 30
			};

			var attach_lbl = new Label
			{
				Text = MineVik.Resources.Strings.lbl_attach_a_file,
				FontSize = 18,
				TextColor = Color.Black,
				VerticalTextAlignment = TextAlignment.Center,
				FontAttributes = FontAttributes.Bold
			};
			var ai = new StackLayout
			{
				Spacing = 0,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Orientation = StackOrientation.Horizontal,
				Children = { attach_img, attach_lbl }
			};

			var ai_btnF = new Frame
			{
				HasShadow = false,
				CornerRadius = 5,
				HeightRequest = 20,
				MinimumHeightRequest = 20,
				Content = ai
			};
			// A single tap on the "attach a file" box opens the document picker.
			ai_btnF.GestureRecognizers.Add(new TapGestureRecognizer
			{
				NumberOfTapsRequired = 1,
				Command = new Command(() =>
				{
					vm.DocumentPicker();
				})
			});

			var left_listF = new Frame
			{
				Margin = new Thickness(10, 5, 10, 10),
				Padding = 1,
				HasShadow = false,
				CornerRadius = 5,
				BackgroundColor = Color.Black.MultiplyAlpha(0.3),
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Content = ai_btnF
			};
			// The 180 starting offset matches the value that every close animation returns it to.
			attach_layout = new StackLayout
			{
				Spacing = 0,
				BackgroundColor = Color.White,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				TranslationY = 180,
				VerticalOptions = LayoutOptions.End,
				Children = {attachment_gallery_view, left_listF}
			};
			var no_messages_lbl = new Label
			{
				Text = MineVik.Resources.Strings.lbl_no_messages,
				FontSize = Size.DeviceFontSize(24),
				Opacity = 0.5,
				InputTransparent = true,
				FontAttributes = FontAttributes.Bold,
				HorizontalTextAlignment = TextAlignment.Center,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalTextAlignment = TextAlignment.Center,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			// The empty-list label shows when HasMessages is false, and it is input transparent so
			// touches reach the list below.
			no_messages_lbl.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasMessages", BindingMode.Default, new NegateBooleanConverter()));
			var btnProgress = new ViewButton
			{
				ShapeType = ShapeType.Oval,
				Color = Color.White,
				StrokeWidth = 0.5f,
				StrokeColor = Color.Gray,
				WidthRequest = 50,
				MinimumWidthRequest = 50,
				HeightRequest = 50,
				MinimumHeightRequest = 50,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center,
				IsEnabled = false,
				View = new ActivityIndicator()
				{
					IsRunning = true,
					InputTransparent = true,
					WidthRequest = 30,
					MinimumWidthRequest = 30,
					HeightRequest = 30,
					MinimumHeightRequest = 30,
					Color = Color.FromHex(MineVik.Resources.Colors.aquarium_primary),
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.Center
				}
			};
			// Shown while IsContentBusy is true; it sits on top of all other children, in the page
			// centre.
			btnProgress.SetBinding(VisualElement.IsVisibleProperty, "IsContentBusy");
			btnProgress.RemoveGesture();

			page_content = new AbsoluteLayout
			{
				Margin = new Thickness(0, 0, 0, 0),
				BackgroundColor = bg_color,
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};

			page_content_header_stack = new StackLayout
			{
				Spacing = 0,
				Margin = 0,
				Padding = 0,
				BackgroundColor = bg_color,
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.FillAndExpand,
			};
			var page_content_header = BuildNavBar();
			page_content_header_stack.Children.Add(page_content_header);

			var info_section = BuildInfoSection();
			info_section.SetBinding(VisualElement.IsVisibleProperty, "ShowAdditionalInfo");
			page_content_header_stack.Children.Add(info_section);


			// The two branches differ only in VerticalOptions. On iOS the stack fills the page,
			// which UpdateChatListHeight's measurements rely on; elsewhere it starts at the top.
			if (Device.RuntimePlatform == Device.iOS)
			{
				page_content_stack = new StackLayout
				{
					Spacing = 0,
					Margin = 0,
					Padding = 0,
					BackgroundColor = bg_color,
					VerticalOptions = LayoutOptions.FillAndExpand,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					Children = {
						page_content_header_stack,
						list_view,
						add_message_layout
					}
				};

				page_content.Children.Add(page_content_stack, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
			}
			else
			{
				page_content_stack = new StackLayout
				{
					Spacing = 0,
					Margin = 0,
					Padding = 0,
					BackgroundColor = bg_color,
					VerticalOptions = LayoutOptions.Start,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					Children = {
						page_content_header_stack,
						list_view,
						add_message_layout
					}
				};

				page_content.Children.Add(page_content_stack, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
			}

			page_content.Children.Add(recent_ai, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
			page_content.Children.Add(attach_layout, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
			if (Device.RuntimePlatform == Device.iOS)
			{
				page_content.Children.Add(attach_cover, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
			}
			page_content.Children.Add(no_messages_lbl, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
			page_content.Children.Add(btnProgress, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

			// The page background matches the list and bar colour, so the gaps between them do not
			// show.
			BackgroundColor = bg_color;

			Content = page_content;
		}
		/// <summary>
		/// Builds the collapsible patient header. A 40-unit bar holds an arrow, a specialty
		/// dropdown or a status label, and a tap on it shows or hides a 120-unit panel with age,
		/// provider, location, appointment, phone and recall.
		/// </summary>
		View BuildInfoSection()
		{
			var age = new Label
			{
				FontSize = 14,
				TextColor = Color.White,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalTextAlignment = TextAlignment.Center,
				FontAttributes = FontAttributes.Bold,
				LineBreakMode = LineBreakMode.TailTruncation
			};
			age.SetBinding(Label.TextProperty, "AgeLabel");
			var provider = new Label
			{
				FontSize = 14,
				TextColor = Color.White,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalTextAlignment = TextAlignment.Center,
				FontAttributes = FontAttributes.Bold,
				LineBreakMode = LineBreakMode.TailTruncation
			};
			provider.SetBinding(Label.TextProperty, "ProviderLabel");
			var location = new Label
			{
				FontSize = 14,
				TextColor = Color.White,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalTextAlignment = TextAlignment.Center,
				FontAttributes = FontAttributes.Bold,
				LineBreakMode = LineBreakMode.TailTruncation
			};
			location.SetBinding(Label.TextProperty, "LocationLabel");
			var next_appt = new Label
			{
				FontSize = 14,
				TextColor = Color.White,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalTextAlignment = TextAlignment.Center,
				FontAttributes = FontAttributes.Bold,
				LineBreakMode = LineBreakMode.TailTruncation
			};
			next_appt.SetBinding(Label.TextProperty, "NextAppointmentLabel");
			var left_area = new StackLayout
			{
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Margin = new Thickness(10, 0, 0, 0),
				Children = {
					age,
					provider,
					location,
					next_appt
				}
			};
			var phone_label = new Label
			{
				Text = $"{MineVik.Resources.Strings.lbl_phone}:",
				FontSize = 14,
				TextColor = Color.White,
				VerticalTextAlignment = TextAlignment.Center,
				FontAttributes = FontAttributes.Bold,
			};
			var phone = new Span
			{
				FontSize = 14,
				FontAttributes = FontAttributes.Bold
			};
			phone.SetBinding(Span.TextProperty, "PhoneSelection");
			// With more than one number, the phone is chosen from a dropdown; the selection is
			// passed to the view model and the popup closes.
			var phone_drop = new DropDownButton()
			{
				FontSize = 14,
				FontAttributes = FontAttributes.Bold,
				HeightRequest = 60,
				TextColor = Color.White,
				TextLineBreakMode = LineBreakMode.CharacterWrap,
				BorderRadius = 5,
				Margin = new Thickness(5, 0, 0, 0),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Color.FromHex(MineVik.Resources.Colors.primary_dark),
				FormattedText = new FormattedString
				{
					Spans = { phone }
				}
			};
			phone_drop.SetBinding(VisualElement.IsVisibleProperty, "MoreThanOnePNumber");
			phone_drop.Clicked += (sender, e) =>
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					var popup = new BaseListPopup
					{
						Padding = new Thickness(0, 20, 0, 20),
						ItemTemplate = new DataTemplate(typeof(SelectableTitleSubTitleCell)),
					};
					// The popup inherits this page's binding context, so PhoneNumbers resolves
					// against the same view model.
					popup.SetBinding(BaseListPopup.ItemsSourceProperty, "PhoneNumbers");
					popup.ItemSelected += (sender2, e2) =>
					{
						vm.SelectedPhoneNumber(e2.Content as SelectableIdSubTitleItem);
						PopupLayout.DismissLayout();
					};
					PopupLayout.ShowPopup(popup);
				});
			};
			var phone_single = new Span
			{
				FontSize = 14,
				FontAttributes = FontAttributes.Bold,
				TextColor = Color.White
			};
			phone_single.SetBinding(Span.TextProperty, "PhoneSelection");
			var single = new Label
			{
				TextColor = Color.White,
				FormattedText = new FormattedString
				{
					Spans = { phone }
				}
			};
			// Shown only when there is a single number, the inverse of phone_drop's visibility.
			single.SetBinding(VisualElement.IsVisibleProperty, new Binding("MoreThanOnePNumber", BindingMode.Default, new InverseBooleanConverter()));
			var recall = new Label
			{
				FontSize = 14,
				TextColor = Color.White,
				VerticalTextAlignment = TextAlignment.Center,
				FontAttributes = FontAttributes.Bold,
				LineBreakMode = LineBreakMode.TailTruncation
			};
			recall.SetBinding(Label.TextProperty, "RecallLabel");
			var phone_stack = new StackLayout
			{
				Margin = new Thickness(0, 0, 10, 0),
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Children =
				{
					phone_label,
					phone_drop,
					single,
					recall
				}
			};

			var labels_stack = new StackLayout
			{
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Orientation = StackOrientation.Horizontal,
				Children =
				{
					left_area,
					phone_stack
				}
			};
			var info_additional = new ContentView
			{
				HeightRequest = 120,
				BackgroundColor = Color.FromHex(MineVik.Resources.Colors.primary),
				IsVisible = false,
				Content = labels_stack
			};

			var info_more = new StackLayout
			{
				Spacing = 0,
				Margin = new Thickness(10, 0, 10, 0),
				Orientation = StackOrientation.Horizontal,
			};
			var arrow_down = new SvgImage
			{
				SvgAssemblyType = typeof(Resources.SVG.ResourceLoader),
				SvgResource = typeof(Resources.SVG.ResourceLoader).Namespace + ".keyboard_arrow_down.svg",
				ColorMapping = "#000000=#FFFFFF",
				HeightRequest = 45,
				WidthRequest = 45,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center
			};
			var info = new ContentView
			{
				HeightRequest = 40,
				MinimumHeightRequest = 40,
				BackgroundColor = Color.FromHex(MineVik.Resources.Colors.primary),
				Content = info_more
			};
			// Visibility of info_additional is toggled by the tap, and the arrow's rotation
			// follows it: 0 turns to -180, and anything else returns to 0.
			info.GestureRecognizers.Add(new TapGestureRecognizer
			{
				NumberOfTapsRequired = 1,
				Command = new Command(() =>
				{
					info_additional.IsVisible = !info_additional.IsVisible;
					//up down icon
					if (arrow_down.Rotation == 0) arrow_down.RotateTo(-180);
					else arrow_down.RotateTo(0);
				})
			});

			var day = new DropDownButton()
			{
				FontSize = 16,
				FontAttributes = FontAttributes.Bold,
				TextColor = Color.White,
				TextBGColor = Color.Purple,
				IsClippedToBounds = true,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start,
				BorderRadius = 5,
				BackgroundColor = Color.FromHex(MineVik.Resources.Colors.primary_dark)
			};
			// day and status_label bind opposite values of PatientStatusVis, so exactly one of
			// them is visible.
			day.SetBinding(VisualElement.IsVisibleProperty, new Binding("PatientStatusVis", BindingMode.OneWay, new NegateBooleanConverter()));
			day.SetBinding(DropDownButton.TextProperty, "PatientDDSelection");
			day.SetBinding(DropDownButton.TextColorProperty, "PatientSpecialtyTextColor");
			day.SetBinding(DropDownButton.TextBGColorProperty, "PatientSpecialtyBGColor");
			day.Clicked += (sender, e) =>
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					var popup = new BaseListPopup
					{
						Padding = new Thickness(0, 20, 0, 20),
						ItemTemplate = new DataTemplate(typeof(RadioColorCell)),
					};
					// Specialty choices come from SpecialtyEntities, and the chosen item goes to
					// vm.SelectedSpecialtyEntity.
					popup.SetBinding(BaseListPopup.ItemsSourceProperty, "SpecialtyEntities");
					popup.ItemSelected += (sender2, e2) =>
					{
						vm.SelectedSpecialtyEntity(e2.Content as SelectableIdTextColorItem);
						PopupLayout.DismissLayout();
					};
					PopupLayout.ShowPopup(popup);
				});
			};

			var status_label = new Label
			{
				FontSize = 16,
				VerticalTextAlignment = TextAlignment.Center,
				FontAttributes = FontAttributes.Bold,
				Margin = new Thickness(0, 5, 0, 5)
			};
			status_label.SetBinding(VisualElement.IsVisibleProperty, "PatientStatusVis");
			status_label.SetBinding(Label.TextProperty, "PatientStatusLabel");
			status_label.SetBinding(Label.TextColorProperty, "PatientSpecialtyTextColor");
			status_label.SetBinding(BackgroundColorProperty, "PatientSpecialtyBGColor");

			info_more.Children.Add(arrow_down);
			info_more.Children.Add(day);
			info_more.Children.Add(status_label);

			var scroller_stack = new StackLayout
			{
				Spacing = 0,
				Children = { info, info_additional }
			};

			return scroller_stack;
		}
		/// <summary>
		/// Builds the 55-unit header with avatar and name. A modal page gets a close cross on the
		/// left; otherwise it gets a hamburger icon with a 55 by 55 tap area that opens the side
		/// menu.
		/// </summary>
		View BuildNavBar()
		{
			var nav_bar = new AbsoluteLayout
			{
				HeightRequest = 55,
				MinimumHeightRequest = 55,
				BackgroundColor = Color.FromHex(MineVik.Resources.Colors.primary),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start
			};
			// The header colour follows the patient status and overrides the primary colour set
			// above.
			nav_bar.SetBinding(BackgroundColorProperty, "PatientStatusBGColor");

			var userImage = new CircleImage
			{
				WidthRequest = 48,
				HeightRequest = 48,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Aspect = Aspect.AspectFill,
				BorderColor = Color.FromHex(MineVik.Resources.Colors.prof_image_border_color),
				FillColor = Color.White,
				BorderThickness = 1
			};
			// The avatar comes from EntityThumbImage through the converter, which is given
			// profile_default.png as its fallback.
			userImage.SetBinding(Image.SourceProperty, new Binding("EntityThumbImage", BindingMode.Default, new ByteToImageFieldConverter("profile_default.png")));
			userImage.GestureRecognizers.Add(new TapGestureRecognizer
			{
				NumberOfTapsRequired = 1,
				Command = new Command(() =>
				{
					// Entities of type phone, and any modal page, do not open a profile. The type
					// is compared in lower case, and a type that is not pat, bill, doc or emp does
					// nothing.
					if (vm.EntityTypeStr.ToLower() != "phone" && !is_modal)
					{
						var myEntities = new List<DataModel.EntityListItem>();
						var disp_name = vm.EntityName;
						// Keeps the text before the first hyphen, then swaps a "Last, First" pair.
						// "Doe, Jane - 7" becomes "Doe, Jane" and then " Jane" + " " + "Doe",
						// keeping the space that followed the comma.
						if (disp_name.Contains('-')) disp_name = disp_name.Split('-')[0].Trim();
						var namearray = disp_name.Split(',');
						if (namearray.Length > 1) disp_name = namearray[1] + " " + namearray[0];
						myEntities.Add(new DataModel.EntityListItem() { ID = vm.EntityIDStr, Name = disp_name });
						if (vm.EntityTypeStr.ToLower() == "pat") ProfileNavigator.NavigateToEntity(Navigation, myEntities, 0, enumEntityType.PATIENT, null);
						else if (vm.EntityTypeStr.ToLower() == "bill") ProfileNavigator.NavigateToEntity(Navigation, myEntities, 0, enumEntityType.BILLING_UNIT, null);
						else if (vm.EntityTypeStr.ToLower() == "doc") ProfileNavigator.NavigateToEntity(Navigation, myEntities, 0, enumEntityType.DOCTOR, null);
						else if (vm.EntityTypeStr.ToLower() == "emp") ProfileNavigator.NavigateToEntity(Navigation, myEntities, 0, enumEntityType.EMPLOYEE, null);
					}
				})
			});

			var name_label = new Label
			{
				TextColor = Color.White,
				FontSize = 18,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				FontAttributes = FontAttributes.Bold,
				LineBreakMode = LineBreakMode.TailTruncation
			};
			name_label.SetBinding(Label.TextProperty, "EntityName");
			name_label.SetBinding(Label.TextColorProperty, "PatientStatusTextColor");

			var title_stack = new StackLayout
			{
				Spacing = 10,
				Orientation = StackOrientation.Horizontal,
				Margin = new Thickness(65, 0, 0, 0),
				Children = {
					userImage,
					name_label,
				}
			};
			// The title stack covers the whole bar, and its 65-unit left margin leaves room for
			// the 55-unit button area added next.
			nav_bar.Children.Add(title_stack, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

			if (is_modal)
			{
				var left_cancel = new CrossIcon
				{
					LineWidth = 3,
					LineHeight = 24
				};
				left_cancel.SetBinding(CrossIcon.IconColorProperty, "PatientSpecialtyTextColor");
				var left_cancel_btn = new ViewButton
				{
					ShapeType = ShapeType.Oval,
					BackgroundColor = BackgroundColor = Color.Transparent,
					StrokeWidth = 0,
					WidthRequest = Device.OnPlatform<int>(40, 50, 0),
					MinimumWidthRequest = Device.OnPlatform<int>(40, 50, 0),
					HeightRequest = Device.OnPlatform<int>(40, 50, 0),
					MinimumHeightRequest = Device.OnPlatform<int>(40, 50, 0),
					HorizontalOptions = LayoutOptions.Start,
					VerticalOptions = LayoutOptions.CenterAndExpand,
					Margin = new Thickness(10, 0, 0, 0),
					View = left_cancel
				};
				left_cancel_btn.Clicked += (sender, e) =>
				{
					Device.BeginInvokeOnMainThread(async () => await Navigation.PopModalAsync());
				};
				// PositionProportional with X and Y of 0 pins the button to the top-left corner.
				// The width is a fixed 55, and HeightProportional with 1 gives it the full bar
				// height.
				nav_bar.Children.Add(left_cancel_btn, new Rectangle(0, 0, 55, 1), AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.HeightProportional);
			}
			else
			{
				var hamburger = new Image()
				{
					Source = "hamburger_icon.png",
					WidthRequest = 20,
					HeightRequest = 20,
					Margin = new Thickness(0, 0, 0, 15),
					VerticalOptions=LayoutOptions.End
				};
				var hamburger_menu = new ContentView
				{
					HeightRequest = 55,
					WidthRequest = 55,
					VerticalOptions = LayoutOptions.EndAndExpand
				};
				hamburger_menu.GestureRecognizers.Add(new TapGestureRecognizer
				{
					Command = new Command(() =>
					{
						// Opens the menu of the app-wide HamburgerMenu.mdp page.
						HamburgerMenu.mdp.IsPresented = true;
					})
				});
				nav_bar.Children.Add(hamburger, new Rectangle(0, 0, 55, 1), AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.HeightProportional);
				nav_bar.Children.Add(hamburger_menu, new Rectangle(0, 0, 55, 1), AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.HeightProportional);
			}

			return nav_bar;
		}

		/// <summary>
		/// Always returns true, which tells the platform the press is handled, so back never leaves
		/// this page. A non-zero list TranslationY means the attachment panel is open, and the
		/// panel is closed.
		/// </summary>
		protected override bool OnBackButtonPressed()
		{
			if(list_view.TranslationY != 0)
			{
				Task.WhenAll(
					plus_icon.RotateTo(0),
					list_view.TranslateTo(0, 0),
					gradient.TranslateTo(0, 0),
					add_message_layout.TranslateTo(0, 0),
					attach_layout.TranslateTo(0, 180)
				);
			}
			return true;
		}
	}
}
