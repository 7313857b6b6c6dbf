/*
 * Runs a patient sign-in screen built in code. The constructor creates a PatientSignInViewModel
 * and subscribes to its events. On the main thread, each event becomes a popup, toast, list scroll
 * or full-screen message. The constructor then binds the page to the model and builds the layout.
 * Patients sign in by typing a name and giving a birthday, by tapping an appointment row and
 * matching its birthday's month and day, by scanning a QR code, or by confirming a face match
 * within ten seconds. Two hidden four-tap zones, sharing one tap counter, lead to passcode pages.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using System.Threading.Tasks;
using System.Threading;
using System.Collections.Generic;
using Xamarin.Forms.Xaml;
using MineVik.MobileShared;
using MineVik.Utility;
using MineVik.MobileShared.Views;
using MineVik.MobileShared.Models;
using MineVik.MobileShared.Popups;
using MineVik.DataModel.Images;
using static MineVik.DataModel.RequestResponse2;
using MineVik.MineVik.Models;
using MineVik.MobileShared.Interfaces;
using MineVik.MineVik.ViewModels;
using MineVik.MineVik.Views.Popups;
using Color = Xamarin.Forms.Color;
using MineVik.MobileShared.Converters;

namespace MineVik.MineVik
{
	public class PatientSignInPage : BaseContentPage
	{
		/// <summary>
		/// Both hidden tap zones share these two fields. Taps on either zone count toward the same
		/// threshold, inside a one-second window that the first tap opens.
		/// </summary>
		bool count_started;
		int tap_count;

		ListView patient_list;
		BorderedEntry name_entry;
		AbsoluteLayout nested_page;
		CameraPreview face_detector;

		PatientSignInViewModel vm;

		/// <summary>
		/// Bounds how long a face-match confirm popup can stay open. It starts when that popup is
		/// shown and stops on confirm, on cancel or on its own expiry.
		/// </summary>
		MobileShared.Utils.Timer RecognizeTimeoutTimer;

		public PatientSignInPage ()
		{
			Title = "NOT VISIBLE";

			HideNavBar = true;

			// After 10 seconds, if a popup is still showing, it is dismissed and face detection
			// restarts, the same as a cancel. The timer then stops itself.
			RecognizeTimeoutTimer = new MobileShared.Utils.Timer (TimeSpan.FromSeconds(10), () => {
				if (PopupLayout.IsPopupActive) {
					PopupLayout.EnableBackgroundGesture = true;
					PopupLayout.DismissLayout ();
					vm.RestartFaceDetection ();

					RecognizeTimeoutTimer.Stop ();
				}
			});

			// The timer lambda reads the field vm when it fires, not when it is created, so
			// building the model after the timer still gives the callback this instance.
			vm = new PatientSignInViewModel ();

			vm.QAModelTrainedE += (sender, e) => {
				// Every model handler posts its view work through Device.BeginInvokeOnMainThread,
				// so it can touch views whichever thread raises the event.
				Device.BeginInvokeOnMainThread(() => {
					var algo = ((enumFaceRecognizer)e.Content).ToString();
					var t_toast = new TextToast("Successfully switched to "+algo);
					ToastLayout.ShowToast(t_toast, 2000, ToastWrapper.Position.Mid);
				});
			};

			// The event content is the recognised patient's name. Every exit path (confirm, cancel
			// or the timeout above) re-enables background gestures, dismisses the popup and stops
			// the timer. Confirm signs the patient in, while cancel restarts detection.
			vm.PromptRecognized += (sender, e) => {
				Device.BeginInvokeOnMainThread(() => {
					var name = (string)e.Content;
					var confirm = new ConfirmPopup { 
						Title = "Are you?",
						Message = name
					};

					confirm.Confirmed += (s, args) => {
						PopupLayout.EnableBackgroundGesture = true;
						PopupLayout.DismissLayout ();
						vm.ConfirmRecognizedPatient ();

						RecognizeTimeoutTimer.Stop ();
					};

					confirm.Cancelled += (s, args) => {
						PopupLayout.EnableBackgroundGesture = true;
						PopupLayout.DismissLayout ();
						vm.RestartFaceDetection ();

						RecognizeTimeoutTimer.Stop ();
					};

					PopupLayout.EnableBackgroundGesture = false;
					PopupLayout.ShowPopup (confirm);

					// The timer starts after the popup is shown, so the ten-second window counts
					// from when the patient can see it.
					RecognizeTimeoutTimer.Start ();
				});
			};

			vm.ScrollToTime += (sender, e) => {
				Device.BeginInvokeOnMainThread(() => {
					var patItem = (PatientSignInItem)e.Content;
					// Brings the model's chosen appointment to the top of the list, animated.
					patient_list.ScrollTo(patItem, ScrollToPosition.Start, true);
				});
			};

			vm.DisplayExitReminder += (sender, e) => {
				Device.BeginInvokeOnMainThread (() => {
					// Background gestures stay off until Confirmed, so the reminder closes only
					// through its button.
					var notif = new NotificationPopup {
						Title = MineVik.Resources.Strings.notification_reminder_title,
						Message = MineVik.Resources.Strings.notification_reminder_msg
					};

					notif.Confirmed += (s, args) => {
						PopupLayout.DismissLayout();
						PopupLayout.EnableBackgroundGesture = true;
					};

					PopupLayout.EnableBackgroundGesture = false;
					PopupLayout.ShowPopup (notif);
				});
			};

			vm.DisplayWarning += (sender, e) => {
				Device.BeginInvokeOnMainThread (() => {
					var notif = new NotificationPopup {
						Title = MineVik.Resources.Strings.notification_warning_title,
						Message = MineVik.Resources.Strings.notification_warning_msg
					};

					// Unlike the reminder, this popup leaves background gestures on. Confirming it
					// reloads the location list from the model.
					notif.Confirmed += (s, args) => {
						PopupLayout.DismissLayout();
						vm.LoadLocations();
					};

					PopupLayout.EnableBackgroundGesture = true;
					PopupLayout.ShowPopup (notif);
				});
			};

			vm.DisplayMessage += (sender, e) => {
				Device.BeginInvokeOnMainThread (() => {
					var message = (Message)e.Content;
					ShowMessage(message.MessageStr, message.FontSize);
				});
			};

			vm.PromptBirthday += (sender, e) => {
				Device.BeginInvokeOnMainThread(() => {
					// The model supplies the prompt text as the event content. This flow follows
					// the typed-name path, so the name still sits in name_entry.
					var patient_birthday = new PatientSignInPopup((string)e.Content);

					patient_birthday.Cancelled += (s, a) => {
						name_entry.Text = string.Empty;
						PopupLayout.DismissLayout ();
						PopupLayout.EnableBackgroundGesture = true;
					};

					patient_birthday.Confirmed += (s, a) => {
						// The selected value is passed as a DateTime. .Date drops its time part
						// before the two-argument SignInPatient call.
						var dateSelected = (DateTime)a.Content;
						// The name must be read here, before the next line clears the entry.
						vm.SignInPatient(name_entry.Text, dateSelected.Date);
						name_entry.Text = string.Empty;
						PopupLayout.DismissLayout ();
						PopupLayout.EnableBackgroundGesture = true;
					};

					PopupLayout.EnableBackgroundGesture = false;
					PopupLayout.ShowPopup (patient_birthday);
				});
			};

			vm.LocationsLoaded += (sender, e) => {
				Device.BeginInvokeOnMainThread (() => {
					// Lets the patient pick a location. The chosen Location goes to
					// vm.LocationSelected after the popup closes.
					var location = new ChooseLocationPopup (vm.LocationList);

					location.ItemSelected += (s, args) => {
						PopupLayout.DismissLayout();
						vm.LocationSelected ((global::MineVik.DataModel.Locations.Location)args.Content);
					};

					// Forwards the popup layout's size changes so the location list can re-lay
					// itself out.
					PopupLayout.SizeChanged += location.PageSizeChanged;

					PopupLayout.EnableBackgroundGesture = false;
					// Posts ShowPopup as a further main-thread item, so it runs after this
					// callback has returned.
					Device.BeginInvokeOnMainThread(() => {
						PopupLayout.ShowPopup(location);
					});
				});
			};

			vm.PromptCameraPermissionRequest += async (sender, e) => {
				// Only a granted permission is reported back to the model. A denial calls nothing.
				if (await App.Current.CheckCameraPermission())
					vm.CameraPermissionGranted();
			};

			// Every SetBinding path string in SetupLayout names a property on this model.
			BindingContext = vm;

			SetupLayout ();
		}

		/// <summary>
		/// Builds the page as layers in nested_page: the bound background image, the main column,
		/// the unsupported-device label and the hidden tap zone. ShowMessage later adds message
		/// overlays on top of these.
		/// </summary>
		void SetupLayout ()
		{
			StackLayout all_page = new StackLayout { };
			all_page.SetBinding (VisualElement.BackgroundColorProperty, "BackgroundColor");
			Label success_lbl = new Label { 
				Margin = new Thickness (0, 25, 0, 0),
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Start,
				FontAttributes = FontAttributes.Bold
			};
			success_lbl.SetBinding (Label.TextColorProperty, "TextColor");
			success_lbl.SetBinding (Label.TextProperty, "PracticeText");
			success_lbl.SetBinding (Label.FontSizeProperty, "PracticeTextSize");
			success_lbl.SetBinding (VisualElement.IsVisibleProperty, "PracticeTextVis");
		    all_page.Children.Add(success_lbl);

            // These headers use 1:2 star columns, so the name column takes a third of the width
            // and the appointment time column takes two thirds.
            Label patient_select_name = new Label { Text = MineVik.Resources.Strings.lbl_name, FontSize = 26, FontAttributes = FontAttributes.Bold, VerticalTextAlignment = TextAlignment.Center, LineBreakMode = LineBreakMode.WordWrap };
            Label patient_select_appt_time = new Label { Text = MineVik.Resources.Strings.lbl_appt_time, FontSize = 26, FontAttributes = FontAttributes.Bold, VerticalTextAlignment = TextAlignment.Center, LineBreakMode = LineBreakMode.WordWrap };
            Grid patient_select_headers = new Grid()
            {
                BackgroundColor = Color.FromHex("400b008b"),
                Padding = new Thickness(15,5,15,5),
                ColumnSpacing = 10,
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition{Height = GridLength.Auto},
                },
                ColumnDefinitions =
                 {
                    new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},
                    new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star)}
                },
            };
            patient_select_headers.Children.Add(patient_select_name, 0, 0);
            patient_select_headers.Children.Add(patient_select_appt_time, 1, 0);

            // add patient list
		    patient_list = new ListView { 
				Footer = "",
				ItemTemplate = new DataTemplate (typeof(PatientSignInCell)),
				VerticalOptions = LayoutOptions.FillAndExpand,
				SeparatorVisibility = SeparatorVisibility.None
			};

			patient_list.SetBinding (ListView.ItemsSourceProperty, "PatientListSource");
			// Clearing SelectedItem right away lets the same row be tapped again, since
			// ItemSelected does not fire when an already-selected item is chosen. Clearing it
			// raises this event once more with a null item, which the early return skips.
			patient_list.ItemSelected += (sender, e) => {
				// don't do anything if we deselect the item
				if (e.SelectedItem == null)
					return;

				var pat_selected = patient_list.SelectedItem as PatientSignInItem;
				patient_list.SelectedItem = null;

				// The item comes from the list's own SelectedItem read before it is cleared. The
				// birthday check then runs in PatientApptSelected.
				PatientApptSelected(pat_selected);
			};
            StackLayout patient_layout = new StackLayout { Spacing = 0 };
            patient_layout.Children.Add(patient_select_headers);
            patient_layout.Children.Add(patient_list);
		    var patient_card = new Card {
				Content = patient_layout,
				Opacity = .85f,
				Margin = new Thickness (15, 30, 15, 0)
			};
			patient_card.SetBinding (VisualElement.IsVisibleProperty, "PatientListVis");
			all_page.Children.Add (patient_card);

			Label sign_in_prompt = new Label {HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.End, VerticalOptions = LayoutOptions.EndAndExpand, FontAttributes = FontAttributes.Bold};
			sign_in_prompt.SetBinding (Label.TextColorProperty, "TextColor");
			sign_in_prompt.SetBinding (Label.TextProperty, "SignInPrompt");
			sign_in_prompt.SetBinding (Label.FontSizeProperty, "PracticeGreetingSize");
			sign_in_prompt.SetBinding (VisualElement.IsVisibleProperty, "SignInPromptVis");
			all_page.Children.Add (sign_in_prompt);

			name_entry = new BorderedEntry { Placeholder = MineVik.Resources.Strings.lbl_name, WidthRequest = 350, ReturnType = ReturnType.Next };
			// The one-argument SignInPatient is called without clearing the entry. The
			// PromptBirthday handler reads name_entry.Text again later and clears it there.
			name_entry.Completed += (s, e) => {
				name_entry.Unfocus ();

				vm.SignInPatient(name_entry.Text);
			};

			var fields = new StackLayout { Spacing = 0, Margin = 30 };
			fields.Children.Add (name_entry);

		    var fields_card = new Card
		    {
		        Content = fields,
		        Opacity = .85f,
		        VerticalOptions = LayoutOptions.StartAndExpand,
		        HorizontalOptions = LayoutOptions.CenterAndExpand
		    };
		    fields_card.SetBinding (VisualElement.IsVisibleProperty, "KeyboardVis");
			all_page.Children.Add (fields_card);

			// QR code prompt
			Image scanner_prompt = new Image
			{ 
				Source = "qrcode.png",
				WidthRequest = 55,
				MinimumWidthRequest = 55,
				HeightRequest = 55,
				MinimumHeightRequest = 55,
				Margin = new Thickness (0, 0, 0, 20),
				VerticalOptions = LayoutOptions.End,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				GestureRecognizers =
				{
					new TapGestureRecognizer
					{ 
						// The command checks camera permission, scans on a worker thread, and
						// treats a null or empty result as no scan. A non-empty code must be
						// Base64 that decodes to exactly 16 bytes. For example, a 24-character
						// Base64 string gives 16 bytes, which becomes a braced GUID string such as
						// {xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx}.
						Command = new Command(async () => 
							{
								try{
									if (await App.Current.CheckCameraPermission())
										{
											var code = await Task.Run(() => DependencyService.Get<IQrCodeScanningService>().ScanAsync(true, 15));

											// convert code into GUID
											if (!string.IsNullOrEmpty(code))
											{
												// Bad Base64 throws FormatException here, and a
												// length other than 16 bytes makes the Guid
												// constructor throw. Both land in the catch below.
												var guidBytes = Convert.FromBase64String(code);
												code = new Guid(guidBytes).ToString("B");
												vm.SignInPatientQRCode(code);
											}
										}
								}
								catch(Exception ex){
									// The error message is posted to the main thread because the
									// failure may surface after the worker-thread scan.
									Device.BeginInvokeOnMainThread(() => {
										ShowMessage(MineVik.Resources.Strings.error_incorrect_qrcode, 64);
									});

									Utility.ExceptionHandler.HandleException (ex, true);
								}
							})
					}
				}
			};
			scanner_prompt.SetBinding (VisualElement.IsVisibleProperty, "ScannerVis");
			all_page.Children.Add (scanner_prompt);

			Image background_prompt = new Image { Aspect = Aspect.Fill };
			background_prompt.SetBinding (Image.SourceProperty, "BackgroundImgData", 
				converter: new ByteToImageFieldConverter (null));
			background_prompt.SetBinding (VisualElement.IsVisibleProperty, "BackgroundImgVis");

			// if device isn't supported
			Label not_supported = new Label { Text = MineVik.Resources.Strings.error_input_device_psignin, FontSize = 44, Margin = new Thickness (0, 25, 0, 0), HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center, FontAttributes = FontAttributes.Bold };
			not_supported.SetBinding (Label.TextColorProperty, "TextColor");
			not_supported.SetBinding (VisualElement.IsVisibleProperty, "NonSupportVis");
			// This is a hidden exit on the unsupported-device label. The first tap opens a
			// one-second window, after which a background task resets the count. Only the fourth
			// tap inside that window acts, because the test is for equality: a fifth tap does
			// nothing until the reset. That tap pops the current modal page and pushes the
			// passcode page.
			not_supported.GestureRecognizers.Add (new TapGestureRecognizer{ 
				Command = new Command (() => {
					
					// start timer if we haven't started it yet
					if (!count_started)
					{
						count_started = true;
						// start async timer
						Task.Run (async() => 
							{
								await Task.Delay(1000);
								tap_count = 0;
								count_started = false;
							});
					}

					// count all taps
					tap_count++;

					// if we reach a certain threshold, show the passcode page
					if (tap_count == 4)
					{
						Device.BeginInvokeOnMainThread(() => {
							App.Current.Navigation.PopModalAsync(false);
							App.Current.Navigation.PushModalAsync(new PasscodePage());
						});
					}
				})
			});

			// add message box
			nested_page = new AbsoluteLayout();
			// Each child fills the whole layout through proportional bounds (0, 0, 1, 1). Children
			// added later draw on top of earlier ones, so the add order sets the stacking.
			nested_page.Children.Add (background_prompt, new Rectangle (0, 0, 1, 1), AbsoluteLayoutFlags.All);
			nested_page.Children.Add (all_page, new Rectangle (0, 0, 1, 1), AbsoluteLayoutFlags.All);
			nested_page.Children.Add (not_supported, new Rectangle (0, 0, 1, 1), AbsoluteLayoutFlags.All);

			// This zone is added last, above the other layers. It shares count_started and
			// tap_count with the label above, so taps on both zones add together.
			var algoTap = new ContentView 
			{
				MinimumHeightRequest = 120,
				HeightRequest = 120,
				MinimumWidthRequest = 120,
				WidthRequest = 120,
				HorizontalOptions = LayoutOptions.EndAndExpand,
				VerticalOptions = LayoutOptions.EndAndExpand,
				GestureRecognizers = 
				{
					new TapGestureRecognizer{
						Command = new Command (() => {

							// start timer if we haven't started it yet
							if (!count_started)
							{
								count_started = true;
								// start async timer
								Task.Run (async() => 
									{
										await Task.Delay(1000);
										tap_count = 0;
										count_started = false;
									});
							}

							// count all taps
							tap_count++;

							// if we reach a certain threshold, show the passcode page
							if (tap_count == 4)
							{
								Device.BeginInvokeOnMainThread(async () => {

									// The passcode page is built and pushed only after four taps.
									// Leaving the sign-in screen happens only through its Passed
									// event.
									var passcodepage = await BuildPage<QuestionnairePasscodePage>(true);
									passcodepage.Passed += (s,args) =>{
										// This is the only place in this file that turns
										// keep-screen-on back off. On Android, HomePage is
										// inserted under the current stack and everything above it
										// is popped. On iOS, the master-detail detail view gets a
										// new navigation root. Other platforms do nothing further
										// here.
										vm.ExitPatientSignIn();
										DependencyService.Get<IDeviceHelper>().KeepScreenOn(false);

										if(Device.RuntimePlatform == "Android"){
											Navigation.InsertPageBefore(new HomePage(), this.Navigation.NavigationStack.First());
											Navigation.PopToRootAsync(false);
										} else if(Device.RuntimePlatform == "iOS"){
											App.NavigationPage = new NavigationPage(new HomePage());
											HamburgerMenu.mdp.Detail = App.NavigationPage;
										}
									};

									Navigation.PushAsyncSingle(passcodepage, true);
								});
							}
						})
					}
				}
			};

			nested_page.Children.Add(algoTap, new Rectangle (0, 0, 1, 1), AbsoluteLayoutFlags.All);

			Content = nested_page;
		}

		public void PatientApptSelected(PatientSignInItem pat_appt_selected)
		{	
			// Builds the birthday prompt from the tapped appointment's Title and binds the popup
			// to the model.
			var patient_birthday = new PatientSignInPopup(string.Format(MineVik.Resources.Strings.lbl_prompt_birthday, pat_appt_selected.Title));
			patient_birthday.BindingContext = vm;

			patient_birthday.Cancelled += (s, a) => {
				PopupLayout.DismissLayout ();
				PopupLayout.EnableBackgroundGesture = true;
			};

			patient_birthday.Confirmed += (s, a) => {
				var dateSelected = (DateTime)a.Content;

				PopupLayout.DismissLayout ();
				PopupLayout.EnableBackgroundGesture = true;

				// make sure we tapped on the right patient
				if (pat_appt_selected.PatientBirthday.Month == dateSelected.Month)
				{
					if (pat_appt_selected.PatientBirthday.Day == dateSelected.Day)
					{
						vm.SignInPatient(pat_appt_selected);
					}
					else
					{
						// different patient
						ShowMessage(MineVik.Resources.Strings.error_incorrect_bday_psignin, 64);
					}
				} else {
					// different patient
					ShowMessage(MineVik.Resources.Strings.error_incorrect_bday_psignin, 64);
				}
			};

			PopupLayout.EnableBackgroundGesture = false;
			PopupLayout.ShowPopup (patient_birthday);
		}

		/// <summary>
		/// Shows a full-screen overlay with the page's background image and colours. It fades in
		/// over 250 ms, waits vm.DisplayDelay seconds, then fades out and removes itself. Being
		/// async void, callers continue at once, and the name entry is cleared only after the
		/// fade-in finishes.
		/// </summary>
		async void ShowMessage(string message, int font_size = 64)
		{
			var message_label = new Label { Text = message, FontSize = font_size, Margin = 15, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center, FontAttributes = FontAttributes.Bold };
			message_label.SetBinding (Label.TextColorProperty, "TextColor");
			var message_img = new Image { Aspect = Aspect.Fill };
			message_img.SetBinding (Image.SourceProperty, "BackgroundImgData",
			                 converter: new ByteToImageFieldConverter (null));

			// add message box
			var composite = new AbsoluteLayout { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };
			composite.Children.Add (message_img, new Rectangle (0, 0, 1, 1), AbsoluteLayoutFlags.All);
			composite.Children.Add (message_label, new Rectangle (0, 0, 1, 1), AbsoluteLayoutFlags.All);

			var message_page = new ContentView{ Content = composite, Opacity = 0, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand };
			message_page.SetBinding (VisualElement.BackgroundColorProperty, "BackgroundColor");

			// add to nested page
			nested_page.Children.Add(message_page, new Rectangle (0, 0, 1, 1), AbsoluteLayoutFlags.All);

			// wait for animation to finish
			await message_page.FadeTo(1, 250, Easing.BounceIn);

			// remove after the display delay
			Device.StartTimer (TimeSpan.FromSeconds (vm.DisplayDelay), () => 
				{
					// The fade-out and removal are posted back to the main thread because they
					// change the view tree.
					Task.Factory.StartNew(() => {
						Device.BeginInvokeOnMainThread(async () =>{
							// wait for animation to finish
							await message_page.FadeTo(0, 250, Easing.BounceOut);
							nested_page.Children.Remove (message_page);
						});
					});

					return false;
				});

			// clear code
			name_entry.Text = string.Empty;
		}

		protected override bool OnBackButtonPressed ()
		{
			// no back navigation allowed
			return true;
		}

		/// <summary>
		/// While the page is shown, the screen stays on and the hamburger menu's gesture is
		/// disabled. OnDisappearing turns the gesture back on but leaves the screen-on setting
		/// alone.
		/// </summary>
		protected override void OnAppearing ()
		{
			base.OnAppearing ();

			// keep screen on
			DependencyService.Get<IDeviceHelper>().KeepScreenOn(true);
			HamburgerMenu.mdp.IsGestureEnabled = false;
		}

		protected override void OnDisappearing ()
		{
			base.OnDisappearing ();

			HamburgerMenu.mdp.IsGestureEnabled = true;
		}

		#region supplemental functions
		/// <summary>
		/// Opens a radio list bound to the model's FaceAlgorithms. The chosen SelectableIdItem goes
		/// to vm.SelectedFaceAlgorithm before the popup closes, and background gestures are
		/// restored.
		/// </summary>
		void ChangeAlgorithm ()
		{
			// set animation
			var popup = new BaseListPopup{
				ItemTemplate = new DataTemplate (typeof(RadioCell))
			};
			popup.SetBinding (BaseListPopup.ItemsSourceProperty, "FaceAlgorithms");

			// hookup handlers
			popup.ItemSelected += (sender2, e2) =>
			{
				PopupLayout.EnableBackgroundGesture = true;
				vm.SelectedFaceAlgorithm((SelectableIdItem)e2.Content);
					
				PopupLayout.DismissLayout();
			};

			// open as popup
			PopupLayout.EnableBackgroundGesture = false;
			PopupLayout.ShowPopup(popup);
		}


		#endregion
	}
}
