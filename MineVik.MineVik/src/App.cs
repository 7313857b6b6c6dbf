/*
 * Acts as the Xamarin.Forms application root and login manager, swapping MainPage between the
 * start, login, passcode, setup, activation and home pages while tracking the signed-in flag in
 * Properties["IsLoggedIn"]. When a signed-in app sleeps, LockToPasscodeIfNeeded clears that flag,
 * stamps _LockedTime and pushes a hidden PasscodePage modally. OnResume then either dismisses the
 * lock page within the grace period or reveals it. DimissPasscodeAndLogin ends every passcode
 * route by calling UserLoggedIn, which opens or refreshes a share page when shared media files are
 * waiting. Static screen sizes reported by platform code, deep links, QR codes and camera/storage
 * permission flows are also handled here.
 */
using System;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;
using MineVik.Data.Security;
using MineVik.DataModel.Settings;
using MineVik.MineVik.Resources;
using MineVik.Utility;
using MineVik.MobileShared.Interfaces;
using MineVik.MineVik.Interfaces;
using MineVik.MobileShared;
using MineVik.MobileShared.Popups;

namespace MineVik.MineVik
{
	public class App : Xamarin.Forms.Application, ILoginManager
	{
		#region Variables

		/// <summary>
		/// Moment the app was locked on sleep, or DateTime.MinValue when it is not locked. OnResume
		/// subtracts it from DateTime.Now: locked 20 seconds before resuming gives TotalSeconds 20,
		/// which is then compared with the current grace period.
		/// </summary>
		private DateTime _LockedTime;

		/// <summary>
		/// Non-null only while the modal lock page pushed by ShowPasscodeLockPage is up;
		/// DimissPasscodeAndLogin nulls it. OnResume takes the lock path only when it is set. The
		/// root PasscodePage from ShowPasscodePageForLogin is never stored here.
		/// </summary>
		private PasscodePage _PasscodeLockPage;
		/// <summary>
		/// After SetScreenPoints these always hold the shorter side (width) and the longer side
		/// (height), whatever orientation the values were reported in.
		/// </summary>
		private static double portrait_width;
		private static double portrait_height;

	    /// <summary>
	    /// Raw values from SetScreenPixelDimensions, stored as given; they stay 0 until that method
	    /// is called.
	    /// </summary>
	    private static double phone_pixel_width = 0;
	    private static double phone_pixel_height = 0;

		/// <summary>
		/// Refreshed by PageSizeChanged and read by PageWidth and PageHeight to choose between the
		/// two stored portrait sides.
		/// </summary>
		private static global::MineVik.MobileShared.Interfaces.DeviceOrientations orientation;

		/// <summary>
		/// True between OnSleep and OnResume; the constructor starts it at false.
		/// </summary>
		public static bool Sleeping;
		/// <summary>
		/// Set to this instance in the constructor, so it is null until the App has been
		/// constructed.
		/// </summary>
		public static App Current;
		public static NavigationPage NavigationPage;
		public static Color NavBarColor;

		/// <summary>
		/// Culture taken from the platform localizer in the constructor; on iOS its short date
		/// pattern is then overwritten by region.
		/// </summary>
		public static CultureInfo Locale;

		/// <summary>
		/// Settable navigation that GetCurrentDisplayedPage inspects; nothing in this class assigns
		/// it, so that method returns null while it is unset.
		/// </summary>
		public INavigation Navigation { get; set; }
		public INavigation MainNavigation { get { return MainPage.Navigation; } }

		/// <summary>
		/// Used for getting the values of what the current page is since transitions have not completed when PushModalAsync has finished
		/// </summary>
		public BaseContentPage CurrentPage
		{
			// Resolves the visible page in two steps: the root BaseContentPage, or the current
			// page of the Detail NavigationPage under a MasterDetailPage, and then the top modal
			// if any. Any other MainPage type yields null.
			get
			{
				BaseContentPage page = null;
				if (MainPage is BaseContentPage)
				{
					page = (BaseContentPage)MainPage;
				}
				else if (MainPage is MasterDetailPage)
				{
					page = (BaseContentPage)((NavigationPage)((MasterDetailPage)MainPage).Detail).CurrentPage;
				}

                // A modal on top wins over the underlying page. Because of the as-cast, a top
                // modal that is not itself a BaseContentPage, such as a NavigationPage wrapper,
                // makes the result null.
                if (page != null && page.Navigation != null && page.Navigation.ModalStack != null && page.Navigation.ModalStack.Count > 0)
                {
                    page = page.Navigation.ModalStack.Last() as BaseContentPage;
                }

				return page;
			}
		}

		/// <summary>
		/// Any orientation other than Portrait counts as landscape and swaps the sides. With points
		/// 375 by 667, PageWidth is 375 in portrait and 667 otherwise.
		/// </summary>
		public static double PageWidth
		{
			get
			{
				if (App.orientation != DeviceOrientations.Portrait)
				{
					return App.portrait_height;
				}
				else
				{
					return App.portrait_width;
				}
			}
		}

		/// <summary>
		/// Mirror of PageWidth: the long side in portrait and the short side otherwise, so with 375
		/// by 667 it is 667 upright and 375 sideways.
		/// </summary>
		public static double PageHeight
		{
			get
			{
				if (App.orientation != DeviceOrientations.Portrait)
				{
					return App.portrait_width;
				}
				else
				{
					return App.portrait_height;
				}
			}
		}

	    /// <summary>
	    /// Stored pixel width as reported, with no orientation swap, unlike PageWidth.
	    /// </summary>
	    public static double PhonePixelWidth
	    {
	        get { return phone_pixel_width; }
	    }

	    public static double PhonePixelHeight
	    {
	        get { return phone_pixel_height; }
	    }

	    /// <summary>
	    /// Neither layout is assigned in this class. HandleQRCode, SendBadgeScanDataCallback and
	    /// DisplayPermissionDeniedPopup all use them, so they must be set before those run.
	    /// </summary>
	    public ToastWrapper ToastLayout;
		public PopupWrapper PopupLayout;

		#endregion

		#region ILoginManager

		/// <summary>
		/// Signal to the app to save our logged in state and update the app settings
		/// </summary>
		private async void UserLoggedIn()
		{
			// Marks the session signed in, clears the lock stamp and returns the grace period to
			// its default type, so the next lock measures from a fresh state.
			Properties["IsLoggedIn"] = true;
			_LockedTime = DateTime.MinValue;
            PasscodeGracePeriodController.Controller.CurrentGracePeriodType = PasscodeGracePeriodController.PasscodeGracePeriodType.Default;

            // A null or empty array skips all share handling, leaving login with no further
            // navigation.
            var shared_media_files = DependencyService.Get<ISharedMedia>().GetSharedListDirectoryContents();

            if (shared_media_files != null && shared_media_files.Length > 0)
            {
                // Found the same way as CurrentPage, but without stepping into the modal stack,
                // because the branches below inspect that stack themselves.
                INavigation navigation = null;

                if (MainPage is BaseContentPage)
                {
                    navigation = ((BaseContentPage)MainPage).Navigation;
                }
                else if (MainPage is MasterDetailPage)
                {
                    navigation = ((BaseContentPage)((NavigationPage)((MasterDetailPage)MainPage).Detail).CurrentPage).Navigation;
                }

                if (navigation != null)
                {
                    // Three cases. If the first modal is a NavigationPage already showing
                    // ShareMediaPage, it is only refreshed. If a DocumentsPage tops the stack,
                    // either its open ShareMediaDocumentsPage modal is refreshed or the page
                    // launches its own share flow. Otherwise a new share page is pushed.
                    if (navigation.ModalStack.Count > 0 && navigation.ModalStack[0] is NavigationPage && ((NavigationPage)navigation.ModalStack[0]).CurrentPage is ShareMediaPage)
                    {
                        ((ShareMediaPage)((NavigationPage)navigation.ModalStack[0]).CurrentPage).RefreshDocuments();
                    }
                    else if (navigation.NavigationStack.Count > 0 && navigation.NavigationStack.Last() is DocumentsPage)
                    {
                        if (navigation.ModalStack.Count > 0 && navigation.ModalStack.Last() is ShareMediaDocumentsPage)
                        {
                            ((ShareMediaDocumentsPage)navigation.ModalStack.Last()).RefreshDocuments();
                        }
                        else
                        {
                            ((DocumentsPage)navigation.NavigationStack.Last()).LaunchSharePage();
                        }
                    }
                    else if (navigation.NavigationStack.Count == 0 || (navigation.NavigationStack.Count > 0 && !(navigation.NavigationStack.Last() is DocumentsPage)))
                    {
                        // The condition above is exactly the negation of the DocumentsPage test,
                        // so this branch covers every remaining stack, including an empty one.
                        var shared_page = new ShareMediaPage();

                        // As an async void method, UserLoggedIn returns to DimissPasscodeAndLogin
                        // at this first await, so the 350 ms wait and the push happen after that
                        // caller has finished.
                        await System.Threading.Tasks.Task.Delay(350);

                        // Pushed on MainPage.Navigation rather than the navigation resolved above,
                        // wrapped in a NavigationPage, which is the shape the first branch looks
                        // for on a later login.
                        await MainPage.Navigation.PushModalAsyncSingle(
                            new NavigationPage(shared_page), true);
                    }
                }
            }
		}

		#endregion

		#region Lifecycle and Events

		public App()
		{
            // Turns on the experimental CarouselView and IndicatorView flags as the first step,
            // before any page is built in this class.
            Xamarin.Forms.Device.SetFlags(new string[] { "CarouselView_Experimental", "IndicatorView_Experimental" });

			Current = this;
			Sleeping = false;

			// Colors.primary is parsed as a hex string into the static navigation bar color.
			NavBarColor = Color.FromHex(Colors.primary);

            //locale (for some reason using the 'get' as oppose to field for DependencyService is more stable on phones).
            DependencyService.Get<ILocalize>().SetLocale();
            // Read after SetLocale so the culture returned reflects the locale just applied.
            Locale = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();

			if (Device.RuntimePlatform == Device.iOS)
			{
				// Only the region code "US" (compared upper-cased) gets month-first dates; every
				// other region gets day-first. Day 3 of month 2 shows as 2/3/yyyy for US and
				// 3/2/yyyy elsewhere.
				string country_code = DependencyService.Get<ILocalize>().GetRegionString().ToUpper();
				
				switch (country_code)
				{
					case "US":
						Locale.DateTimeFormat.ShortDatePattern = "M/d/yyyy";
						break;
					default:
						Locale.DateTimeFormat.ShortDatePattern = "d/M/yyyy";
						break;
				}
			}

            // Startup begins from cleared program data, the same reset Logout and
            // ShowPasscodePageForLogin perform.
            ClearData();

			ExceptionHandler.Tag = "DoMo";

			// Handle when your app starts
			this.Properties["IsLoggedIn"] = false;

			// Every route into a signed-out state (startup, Logout and locking on sleep) turns
			// DirectConnectWebApi off on the active server and writes the server back.
			var server = Program.GetActiveServer();
			if (server != null)
			{
				server.DirectConnectWebApi = false;
				Program.SetActiveServer(server);
			}

			// Starts unlocked, so OnResume has no stale lock time to compare.
			_LockedTime = DateTime.MinValue;
		}

        /// <summary>
        /// Replaces the whole MainPage rather than pushing a modal, so _PasscodeLockPage stays
        /// untouched and DimissPasscodeAndLogin later sees a root PasscodePage and goes to the home
        /// page.
        /// </summary>
        public void ShowPasscodePageForLogin()
        {
            ClearData();

            MainPage = new PasscodePage();
            Properties["IsLoggedIn"] = false;
            _LockedTime = DateTime.MinValue;
        }

		/// <summary>
		/// Pushes the lock page modally over whatever is showing, with its content hidden and
		/// without the expiration prompt; OnResume makes the content visible when the grace period
		/// has run out. The push is not awaited by LockToPasscodeIfNeeded because this method is
		/// async void.
		/// </summary>
		public async void ShowPasscodeLockPage()
		{
			_PasscodeLockPage = new PasscodePage();
			_PasscodeLockPage.PromptExpiration = false;
			_PasscodeLockPage.Content.IsVisible = false;
			await MainPage.Navigation.PushModalAsync(_PasscodeLockPage);
		}

		/// <summary>
		/// Home is a HamburgerMenu root; HandleUrl acts only while this is MainPage.
		/// </summary>
		public void ShowHomePage()
		{
			MainPage = new HamburgerMenu();
		}

		public void ShowPasscodeSetupPage()
		{
			MainPage = new PasscodeSetupPage();
		}

		public void ShowActivationPage()
		{
			MainPage = new ActivationPage();
		}

		public void ShowStartPage()
		{
			try
			{
				MainPage = new StartPage();
			}
			catch (Exception exc)
			{
				ExceptionHandler.HandleException(exc, true);
			}
		}

		/// <summary>
		/// Handles both passcode routes. A root PasscodePage is replaced by the home page. A lock
		/// modal is popped, its field cleared and the page underneath told to resume. Either route
		/// ends in UserLoggedIn.
		/// </summary>
		public void DimissPasscodeAndLogin()
		{
			if (MainPage.GetType() == typeof(PasscodePage))
			{
				ShowHomePage();
			}
			else
			{
				// The pop is not awaited, so the resume call and UserLoggedIn start while the
				// modal is still animating away.
				MainPage.Navigation.PopModalAsync();
				_PasscodeLockPage = null;

				if (MainPage is BaseContentPage)
				{
					((BaseContentPage)MainPage).OnResume();
				}
				else if (MainPage is MasterDetailPage)
				{
					((BaseContentPage)((NavigationPage)((MasterDetailPage)MainPage).Detail).CurrentPage).OnResume();
				}
			}

			// To support the shared media file savings so we can work without a connection.
			UserLoggedIn();
		}

		/// <summary>
		/// Resets program data, the signed-in flag and the stored credentials, turns off the
		/// server's direct connection, and finally shows a LoginPage given this App as its login
		/// manager.
		/// </summary>
		public void Logout()
		{
			ClearData();

			Properties["IsLoggedIn"] = false;
			// Credentials are set to empty strings rather than null.
			DataFactory.AuthenticatedUsername = String.Empty;
			DataFactory.AuthenticatedPassword = String.Empty;
			DataFactory.IsAuthenticated = false;

			var server = Program.GetActiveServer();
			if (server != null)
			{
				server.DirectConnectWebApi = false;
				Program.SetActiveServer(server);
			}

			MainPage = new LoginPage(this);
		}

		private void ClearData()
		{
			Program.ClearData();
		}

		/// <summary>
		/// Only Android forwards the color to the platform status bar service; on other platforms
		/// the call does nothing.
		/// </summary>
		public void SetStatusbarColor(Color status_color)
		{
			if (Device.RuntimePlatform == Device.Android)
			{
				DependencyService.Get<IStatusBar>().SetStatusColor(status_color);
			}
		}

		/// <summary>
		/// Legacy settings are converted before the start page is built. ShowStartPage catches its
		/// own exceptions, so this outer handler is what catches a failing conversion.
		/// </summary>
		protected override void OnStart()
		{
			try
			{
				// Handle when your app starts
				Program.ConvertLegacySettingsIfNeeded();

				ShowStartPage();
			}
			catch (Exception exc)
			{
				ExceptionHandler.HandleException(exc, true);
			}
		}

		/// <summary>
		/// Locks only a signed-in session whose root is not already the PasscodePage.
		/// </summary>
		private void LockToPasscodeIfNeeded()
		{
			// A missing IsLoggedIn key counts as signed out.
			if (Properties.ContainsKey("IsLoggedIn") ? (Boolean)Properties["IsLoggedIn"] : false)
			{
				// Since the flag is cleared below, a second OnSleep while the lock modal is up
				// finds the session signed out and pushes no second lock page.
				if (MainPage.GetType() != typeof(PasscodePage))
				{
					// user was logged and we're leaving the applcation, so show the 
					DependencyService.Get<ICamera>().DismissCameraIfShowing();

					// Dismiss movie playback page if it's showing because movies can run in background
					// and audio of movie will still be playing even after passcode screen is placed
					if (Device.RuntimePlatform == Device.iOS
						&& ((BaseContentPage)((NavigationPage)((MasterDetailPage)MainPage).Detail).CurrentPage).GetType() == typeof(AquariumPlayerPage))
					{
						((AquariumPlayerPage)((NavigationPage)((MasterDetailPage)MainPage).Detail).CurrentPage).Navigation.PopAsync(false);
					}

					// Clearing the flag here is what makes repeated sleeps idempotent;
					// UserLoggedIn sets it back once the passcode is accepted.
					Properties["IsLoggedIn"] = false;
					DataFactory.IsAuthenticated = false;

					// The server reset and the LastServerID save happen only when an active server
					// exists; without one the lock still proceeds.
					var server = Program.GetActiveServer();
					if (server != null)
					{
						// to support background to foreground sequences, this must be reset
						server.DirectConnectWebApi = false;

                        // Saves the server's ID as LastServerID in the app settings before
                        // locking.
                        var settings = Program.GetAppSettings();
                        settings.LastServerID = server != null ? server.ServerID : "";
                        Program.SaveAppSettings(settings);
					}
						
					// Stamped just before the lock page is shown; OnResume measures the grace
					// period from this moment.
					_LockedTime = DateTime.Now;

					ShowPasscodeLockPage();
				}
			}
		}

		/// <summary>
		/// Flags the app as sleeping first, then locks a signed-in session.
		/// </summary>
		protected override void OnSleep()
		{
			Sleeping = true;
			LockToPasscodeIfNeeded();
		}

		/// <summary>
		/// Without an active server, resuming does nothing beyond clearing Sleeping. Otherwise it
		/// either handles the lock page or forwards resume to the visible page. With a grace period
		/// of 30 seconds, a resume 12 seconds after locking skips the passcode, while one after 45
		/// seconds shows it.
		/// </summary>
		protected override void OnResume()
		{
			Sleeping = false;

			// Check to see if we already have a loaded account
			if (Program.GetActiveServer() != null)
			{
				// _PasscodeLockPage being set means the app was locked on the last sleep.
				if (_PasscodeLockPage != null)
				{
					// User has the application open behind the passcode page
					if (DateTime.Now.Subtract(_LockedTime).TotalSeconds < PasscodeGracePeriodController.Controller.CurrentGracePeriod)
					{
						// Lock page was still active, we can skip it and go straight into the app.
						DimissPasscodeAndLogin();
					}
					else
					{
						// The content is hidden only after the first lock, so the reveal and the
						// fingerprint check run once. A later resume with the page already visible
						// does nothing here.
						if (_PasscodeLockPage.Content.IsVisible == false)
						{
							// Need to show the page (it was hidden in animating modal)
							_PasscodeLockPage.Content.IsVisible = true;

							// Move this here because on iPhone 5/5s, OnAppearing is NOT executed when 
							// page is appearing after app has been in background for 90 seconds
							_PasscodeLockPage.CheckForFingerprint();
						}
					}
				}
				else
				{
					// Unlocked resume: the root page, or the Detail's current page, gets its own
					// OnResume.
					if (MainPage is BaseContentPage)
					{
						((BaseContentPage)MainPage).OnResume();
					}
					else if (MainPage is MasterDetailPage)
					{
						((BaseContentPage)((NavigationPage)((MasterDetailPage)MainPage).Detail).CurrentPage).OnResume();
					}
				}
			}

		}

		/// <summary>
		/// Asks the platform orientation service for the current orientation, which PageWidth and
		/// PageHeight depend on.
		/// </summary>
		public void PageSizeChanged(object sender, EventArgs e)
		{
			App.orientation = DependencyService.Get<IDeviceOrientation>().GetOrientation();
		}

		/// <summary>
		/// Normalizes to portrait, so (667, 375) and (375, 667) both store width 375 and height
		/// 667. Equal sides take the else branch and store the same value twice.
		/// </summary>
		public void SetScreenPoints(double width, double height)
		{
			if (width < height)
			{
				App.portrait_width = width;
				App.portrait_height = height;
			}
			else
			{
				App.portrait_width = height;
				App.portrait_height = width;
			}
		}

	    /// <summary>
	    /// Stored as given, with no portrait normalization, unlike SetScreenPoints.
	    /// </summary>
	    public void SetScreenPixelDimensions(double width, double height)
	    {
            phone_pixel_width = width;
	        phone_pixel_height = height;
	    }

		/// <summary>
		/// Runs on the main thread so the permission flow can show UI. The scan is started through
		/// Task.Run, and its result is passed to HandleQRCode, which turns a null or empty code
		/// into the invalid-scan toast. Without camera permission nothing is scanned.
		/// </summary>
		public void ScanQRCode()
		{
			Device.BeginInvokeOnMainThread(async () =>
			{
                bool has_permission = await CheckCameraPermission();
                if (has_permission)
                {
                    string code = await System.Threading.Tasks.Task.Run<string>(() => DependencyService.Get<IQrCodeScanningService>().ScanAsync(false, -1));
                    HandleQRCode(code);
                }
      		});
		}

        /// <summary>
        /// Opens, on the signed-in home stack, the page a push's deep link (the query
        /// DeepLinkUtils.Build makes) points to, behind the same feature checks as the page's own
        /// entry. Links to what this app has no page for from the link alone (news, media,
        /// questionnaires, which need the patient's name) open nothing.
        /// </summary>
        public void HandleUrl(string url)
        {
            // Links are acted on only once the signed-in home menu is MainPage; otherwise the URL
            // is dropped.
            var menu = MainPage as HamburgerMenu;
            if (menu == null || string.IsNullOrEmpty(url))
                return;

            // Splits the query into key/value pairs without URL-decoding.
            // "?cmd=dl&pageid=appts&pid=42&x" gives cmd "dl", pageid "appts" and pid "42"; "x" has
            // no '=' and is dropped. Splitting at the first '=' keeps "path=a=b" as "a=b", and on
            // duplicate keys the first one wins.
            var args = url.TrimStart('?').Split('&').Select(p => p.Split(new[] { '=' }, 2)).Where(p => p.Length == 2).GroupBy(p => p[0]).ToDictionary(g => g.Key, g => g.First()[1]);
            // TryGetValue leaves any absent key as null.
            string cmd, page_id, pid, path;
            args.TryGetValue("cmd", out cmd);
            args.TryGetValue("pageid", out page_id);
            args.TryGetValue("pid", out pid);
            args.TryGetValue("path", out path);
            // Only the "dl" command is handled; any other or missing cmd ends here.
            if (cmd != "dl")
                return;

            // Pages are pushed on the Detail's navigation, inside the home menu.
            INavigation navigation = menu.Detail.Navigation;
            // Each page id opens only when its feature check passes; an unknown id or a failed
            // check opens nothing. "fopen" has no feature check and passes path instead of pid.
            if (page_id == "appts" && Program.FeatureSupported(enumAppFeature.DMBase))
                BaseContentPage.NavigateToPage(navigation, typeof(AppointmentsPage), pid);
            else if (page_id == "sedocs" && (Program.FeatureSupported(enumAppFeature.DMBase) || Program.FeatureSupported(enumAppFeature.DIDocumentOrganizer)))
                BaseContentPage.NavigateToPage(navigation, typeof(DocumentsPage), pid, global::MineVik.DataModel.Core.enumEntityType.Patient);
            else if (page_id == "aquarium" && Program.FeatureSupported(enumAppFeature.Aquarium))
                BaseContentPage.NavigateToPage(navigation, typeof(AquariumPage), pid);
            else if (page_id == "chat" && Program.FeatureSupported(enumAppFeature.SecureMessage))
            {
                // The thread with the person the link names (rid, rtype); the chat fills in the name.
                var chat = new ViewModels.SecureMessageViewModel();
                // Unlike the other keys, rid and rtype are read with the dictionary indexer, so
                // this branch needs both present and rid must parse as a Guid.
                chat.MessagingCenterEntityInit(Guid.Parse(args["rid"]), args["rtype"], string.Empty);
                // The modal push is not awaited.
                navigation.PushModalAsync(new SecureMessageChatPage(chat, true));
            }
            else if (page_id == "fopen")
                BaseContentPage.NavigateToPage(navigation, typeof(FilePreviewerPage), path);
        }

		/// <summary>
		/// A non-empty code is sent to the server along with the current ocean, and the callback
		/// reports the outcome. A null or empty code shows the invalid-scan toast for 2000 ms
		/// mid-screen.
		/// </summary>
		public void HandleQRCode(string code)
		{
			try
			{
				if (!string.IsNullOrEmpty(code))
				{
					DataFactory.SendBadgeScanDataAsync(Program.GetOcean(), code, this.SendBadgeScanDataCallback);
				}
				else
				{
					var qr_scan_error = new TextToast(global::MineVik.MineVik.Resources.Strings.qr_scan_invalid);
					ToastLayout.ShowToast(qr_scan_error, 2000, ToastWrapper.Position.Mid);
				}
			}
			catch (Exception exc)
			{
				ExceptionHandler.HandleException (exc, true);
			}
		}

		/// <summary>
		/// Success needs a non-null result whose Result is true; a null result or false shows the
		/// same invalid-scan toast.
		/// </summary>
		private void SendBadgeScanDataCallback(global::MineVik.Data.Core.Ocean.IOceanAsyncResult<bool> result)
		{
			try
			{
				if (result != null && result.Result)
				{
					var qr_scan_success = new TextToast(global::MineVik.MineVik.Resources.Strings.scan_badge_success);
					ToastLayout.ShowToast(qr_scan_success, 2000, ToastWrapper.Position.Mid);
				}
				else
				{
					var qr_scan_error = new TextToast(global::MineVik.MineVik.Resources.Strings.qr_scan_invalid);
					ToastLayout.ShowToast(qr_scan_error, 2000, ToastWrapper.Position.Mid);
				}
			}
			catch (Exception exc)
			{
				ExceptionHandler.HandleException (exc, true);
			}
		}

        /// <summary>
        /// Unlike CurrentPage, this reads the Navigation property and prefers the top of the
        /// navigation stack over modals. The modal stack is consulted only when that top page is
        /// missing or not a BaseContentPage, and null comes back when neither fits.
        /// </summary>
        public BaseContentPage GetCurrentDisplayedPage()
        {
            BaseContentPage page = null;

            if (Navigation != null)
            {
                if (Navigation.NavigationStack.Count > 0 && Navigation.NavigationStack.Last() is BaseContentPage)
                {
                    page = Navigation.NavigationStack.Last() as BaseContentPage;
                }
                else if (Navigation.ModalStack.Count > 0 && Navigation.ModalStack.Last() is BaseContentPage)
                {
                    page = Navigation.ModalStack.Last() as BaseContentPage;
                }
            }

            return page;
        }

        /// <summary>
        /// Only reads the camera status and never prompts; true only for Granted.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> GetCameraPermissionStatus()
        {
            var status = await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Camera);
            return Plugin.Permissions.Abstractions.PermissionStatus.Granted == status;
        }

        /// <summary>
        /// Denied on iOS shows the settings popup without asking, so the result stays false. On
        /// Android a denial is asked again unless the app asked before and the system would show no
        /// rationale. Any other non-granted state on iOS gets a pre-prompt from the visible page,
        /// or a direct request without one. On other platforms a non-denied, non-granted status is
        /// returned as false without asking.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> CheckCameraPermission()
        {
            var status = await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Camera);
            if(status == Plugin.Permissions.Abstractions.PermissionStatus.Denied)
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    DisplayPermissionDeniedPopup(global::MineVik.MineVik.Resources.Strings.not_authorized, global::MineVik.MineVik.Resources.Strings.enable_permissions);
                }
                else if (Device.RuntimePlatform == Device.Android)
                {
                    var did_ask = DependencyService.Get<IAppSettings>().GetSetting<bool>("AskCameraPermission");
                    // On Android the rationale check is false both before the first ask and after
                    // "don't ask again", so a false value combined with the saved
                    // AskCameraPermission flag means the user cannot be asked again.
                    var do_not_ask_again = await Plugin.Permissions.CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Plugin.Permissions.Abstractions.Permission.Camera);
                    if (!do_not_ask_again && did_ask)
                    {
                        DisplayPermissionDeniedPopup(global::MineVik.MineVik.Resources.Strings.not_authorized, global::MineVik.MineVik.Resources.Strings.enable_permissions);
                        return false;
                    }
                    else
                    {
                        // The flag is saved before requesting, so the next denial can be told
                        // apart from a first-time one.
                        DependencyService.Get<IAppSettings>().SaveSetting(true, "AskCameraPermission");
                        var results = await Plugin.Permissions.CrossPermissions.Current.RequestPermissionsAsync(Plugin.Permissions.Abstractions.Permission.Camera);
                        status = results[Plugin.Permissions.Abstractions.Permission.Camera];
                    }
                }
            }
            else if(status != Plugin.Permissions.Abstractions.PermissionStatus.Granted && Device.RuntimePlatform == Device.iOS)
            {
                // If the user declines the pre-prompt, status keeps its old value and the method
                // returns false.
                var page = GetCurrentDisplayedPage();
                if (page != null)
                {
                    bool request_camera_permission = await page.PrePromptPermission(global::MineVik.MineVik.Resources.Strings.camera_preprompt_title_ios, global::MineVik.MineVik.Resources.Strings.camera_preprompt_message_ios, global::MineVik.MineVik.Resources.Strings.preprompt_give, global::MineVik.MineVik.Resources.Strings.preprompt_deny);
                    if (request_camera_permission)
                    {
                        var results = await Plugin.Permissions.CrossPermissions.Current.RequestPermissionsAsync(Plugin.Permissions.Abstractions.Permission.Camera);
                        status = results[Plugin.Permissions.Abstractions.Permission.Camera];
                    }
               }
                else
                {
                    var results = await Plugin.Permissions.CrossPermissions.Current.RequestPermissionsAsync(Plugin.Permissions.Abstractions.Permission.Camera);
                    status = results[Plugin.Permissions.Abstractions.Permission.Camera];
                }
            }

            return status == Plugin.Permissions.Abstractions.PermissionStatus.Granted;
        }

        /// <summary>
        /// Storage counterpart of CheckCameraPermission: asks once, and after a refusal with "do
        /// not ask again" only the settings popup is left.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> CheckStoragePermission()
        {
            // Not split by platform: any non-granted status is requested directly unless it is
            // Denied, the app asked before and no rationale would be shown.
            var status = await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Storage);
            if (status != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
            {
                var did_ask = DependencyService.Get<IAppSettings>().GetSetting<bool>("AskStoragePermission");
                var do_not_ask_again = await Plugin.Permissions.CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Plugin.Permissions.Abstractions.Permission.Storage);
                if (status == Plugin.Permissions.Abstractions.PermissionStatus.Denied && did_ask && !do_not_ask_again)
                {
                    DisplayPermissionDeniedPopup(global::MineVik.MineVik.Resources.Strings.not_authorized, global::MineVik.MineVik.Resources.Strings.enable_permissions);
                    return false;
                }
                DependencyService.Get<IAppSettings>().SaveSetting(true, "AskStoragePermission");
                var results = await Plugin.Permissions.CrossPermissions.Current.RequestPermissionsAsync(Plugin.Permissions.Abstractions.Permission.Storage);
                status = results[Plugin.Permissions.Abstractions.Permission.Storage];
            }
            return status == Plugin.Permissions.Abstractions.PermissionStatus.Granted;
        }

        /// <summary>
        /// Either permission Denied sends iOS straight to the settings popup. On Android it picks a
        /// request by the saved ask flags and the rationale checks. Otherwise missing permissions
        /// are pre-prompted through the visible page, or requested directly without one. True only
        /// when both end Granted.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> CheckCameraExternalStoragePermissions()
        {
            var camera_status = await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Camera);
            var storage_status = await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Storage);
            if (camera_status == Plugin.Permissions.Abstractions.PermissionStatus.Denied || storage_status == Plugin.Permissions.Abstractions.PermissionStatus.Denied)
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    DisplayPermissionDeniedPopup(global::MineVik.MineVik.Resources.Strings.not_authorized, global::MineVik.MineVik.Resources.Strings.enable_permissions);
                }
                else if (Device.RuntimePlatform == Device.Android)
                {
                    var did_ask_camera = DependencyService.Get<IAppSettings>().GetSetting<bool>("AskCameraPermission");
                    var did_ask_storage = DependencyService.Get<IAppSettings>().GetSetting<bool>("AskStoragePermission");
                    var do_not_ask_again_camera = await Plugin.Permissions.CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Plugin.Permissions.Abstractions.Permission.Camera);
                    var do_not_ask_again_storage = await Plugin.Permissions.CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Plugin.Permissions.Abstractions.Permission.Storage);
                    // First-time case: neither permission asked before and no rationale for
                    // either, so both are requested together and both flags are saved.
                    if (!did_ask_camera && !did_ask_storage && !do_not_ask_again_camera && !do_not_ask_again_storage)
                    {
                        DependencyService.Get<IAppSettings>().SaveSetting(true, "AskCameraPermission");
                        DependencyService.Get<IAppSettings>().SaveSetting(true, "AskStoragePermission");
                        var results = await Plugin.Permissions.CrossPermissions.Current.RequestPermissionsAsync(Plugin.Permissions.Abstractions.Permission.Camera, Plugin.Permissions.Abstractions.Permission.Storage);
                        camera_status = results[Plugin.Permissions.Abstractions.Permission.Camera];
                        storage_status = results[Plugin.Permissions.Abstractions.Permission.Storage];
                    }
                    else if (do_not_ask_again_camera && did_ask_camera && storage_status == Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                    {
                        var results = await Plugin.Permissions.CrossPermissions.Current.RequestPermissionsAsync(Plugin.Permissions.Abstractions.Permission.Camera);
                        camera_status = results[Plugin.Permissions.Abstractions.Permission.Camera];
                    }
                    else if (do_not_ask_again_storage && did_ask_storage && camera_status == Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                    {
                        var results = await Plugin.Permissions.CrossPermissions.Current.RequestPermissionsAsync(Plugin.Permissions.Abstractions.Permission.Storage);
                        storage_status = results[Plugin.Permissions.Abstractions.Permission.Storage];
                    }
                    else if (did_ask_camera && did_ask_storage && do_not_ask_again_camera && do_not_ask_again_storage)
                    {
                        var results = await Plugin.Permissions.CrossPermissions.Current.RequestPermissionsAsync(Plugin.Permissions.Abstractions.Permission.Camera, Plugin.Permissions.Abstractions.Permission.Storage);
                        camera_status = results[Plugin.Permissions.Abstractions.Permission.Camera];
                        storage_status = results[Plugin.Permissions.Abstractions.Permission.Storage];
                    }
                    else
                    {
                        DisplayPermissionDeniedPopup(global::MineVik.MineVik.Resources.Strings.not_authorized, global::MineVik.MineVik.Resources.Strings.enable_permissions);
                    }
                }
            }
            else if(camera_status != Plugin.Permissions.Abstractions.PermissionStatus.Granted && storage_status == Plugin.Permissions.Abstractions.PermissionStatus.Granted)
            {
                var page = GetCurrentDisplayedPage();
                if (page != null)
                {
                    bool request_camera_permission = await page.PrePromptPermission(global::MineVik.MineVik.Resources.Strings.camera_preprompt_title_ios, global::MineVik.MineVik.Resources.Strings.camera_preprompt_message_ios, global::MineVik.MineVik.Resources.Strings.preprompt_give, global::MineVik.MineVik.Resources.Strings.preprompt_deny);
                    if (request_camera_permission)
                    {
                        var results = await Plugin.Permissions.CrossPermissions.Current.RequestPermissionsAsync(Plugin.Permissions.Abstractions.Permission.Camera);
                        camera_status = results[Plugin.Permissions.Abstractions.Permission.Camera];
                    }
                }
                else
                {
                    var results = await Plugin.Permissions.CrossPermissions.Current.RequestPermissionsAsync(Plugin.Permissions.Abstractions.Permission.Camera);
                    camera_status = results[Plugin.Permissions.Abstractions.Permission.Camera];
                }
            }
            else if(camera_status == Plugin.Permissions.Abstractions.PermissionStatus.Granted && storage_status != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
            {
                var page = GetCurrentDisplayedPage();
                if (page != null)
                {
                    bool request_storage_permission = await page.PrePromptPermission(global::MineVik.MineVik.Resources.Strings.camera_preprompt_title_ios, global::MineVik.MineVik.Resources.Strings.camera_preprompt_message_ios, global::MineVik.MineVik.Resources.Strings.preprompt_give, global::MineVik.MineVik.Resources.Strings.preprompt_deny);
                    if (request_storage_permission)
                    {
                        var results = await Plugin.Permissions.CrossPermissions.Current.RequestPermissionsAsync(Plugin.Permissions.Abstractions.Permission.Storage);
                        storage_status = results[Plugin.Permissions.Abstractions.Permission.Storage];
                    }
                }
                else
                {
                    var results = await Plugin.Permissions.CrossPermissions.Current.RequestPermissionsAsync(Plugin.Permissions.Abstractions.Permission.Storage);
                    storage_status = results[Plugin.Permissions.Abstractions.Permission.Storage];
                }
            }
            else if (camera_status != Plugin.Permissions.Abstractions.PermissionStatus.Granted && storage_status != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
            {
                var page = GetCurrentDisplayedPage();
                if (page != null)
                {
                    bool request_camera_storage_permission = await page.PrePromptPermission(global::MineVik.MineVik.Resources.Strings.camera_preprompt_title_ios, global::MineVik.MineVik.Resources.Strings.camera_preprompt_message_ios, global::MineVik.MineVik.Resources.Strings.preprompt_give, global::MineVik.MineVik.Resources.Strings.preprompt_deny);
                    if (request_camera_storage_permission)
                    {
                        var results = await Plugin.Permissions.CrossPermissions.Current.RequestPermissionsAsync(Plugin.Permissions.Abstractions.Permission.Camera, Plugin.Permissions.Abstractions.Permission.Storage);
                        camera_status = results[Plugin.Permissions.Abstractions.Permission.Camera];
                        storage_status = results[Plugin.Permissions.Abstractions.Permission.Storage];
                    }
                }
                else
                {
                    var results = await Plugin.Permissions.CrossPermissions.Current.RequestPermissionsAsync(Plugin.Permissions.Abstractions.Permission.Camera, Plugin.Permissions.Abstractions.Permission.Storage);
                    camera_status = results[Plugin.Permissions.Abstractions.Permission.Camera];
                    storage_status = results[Plugin.Permissions.Abstractions.Permission.Storage];
                }
            }

            return (camera_status == Plugin.Permissions.Abstractions.PermissionStatus.Granted && storage_status == Plugin.Permissions.Abstractions.PermissionStatus.Granted);
        }

        /// <summary>
        /// Builds the popup on the main thread. OK simply closes it, while the second button opens
        /// the app's settings page and then closes it. The background gesture is disabled so only
        /// the buttons dismiss it. The try block covers scheduling only, since the lambda runs
        /// later.
        /// </summary>
        public void DisplayPermissionDeniedPopup(string title, string message)
        {
            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ConfirmPopup confirm = new ConfirmPopup
                    {
                        Title = title,
                        Message = message,
                        ConfirmBtnText = global::MineVik.MineVik.Resources.Strings.ok,
                        DenyBtnText = global::MineVik.MineVik.Resources.Strings.title_settings
                    };

                    confirm.Confirmed += (object s, ContentEventArgs args) =>
                    {
                        PopupLayout.DismissLayout();
                    };

                    confirm.Cancelled += (object s, ContentEventArgs args) =>
                    {
                        Plugin.Permissions.CrossPermissions.Current.OpenAppSettings();
                        PopupLayout.DismissLayout();
                    };

                    PopupLayout.EnableBackgroundGesture = false;

                    PopupLayout.ShowPopup(confirm);
                });
            }
            catch (Exception exc)
            {
                ExceptionHandler.HandleException(exc, true);
            }
        }

		#endregion
	}
}
