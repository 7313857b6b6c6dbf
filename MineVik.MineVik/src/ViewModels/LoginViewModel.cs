/*
 * Sign-in runs as a chain of async callbacks. The command clears earlier authentication and, if
 * needed, reads the server version. WebServiceVersionLoaded then either authenticates or first
 * fetches the enrollment number, and LoginCallback stores the signed-in employee in DataFactory's
 * static fields and on the active server. DoliItemsLoaded picks the last outcome. Every outcome
 * except LoggedIn goes through Finish. The callbacks read their state from Program.GetOcean() and
 * the entry properties rather than from their result arguments, so the command must set these up
 * before the chain starts.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using MineVik.Data.Core.Ocean;
using MineVik.Data.Ocean;
using MineVik.Data.Security;
using MineVik.DataModel;
using MineVik.DataModel.Core;
using MineVik.DataModel.Core.Licensing;
using MineVik.DataModel.Settings;
using MineVik.MineVik.Resources;
using MineVik.MobileShared;
using MineVik.MobileShared.Interfaces;
using MineVik.Utility;
using Xamarin.Forms;
using WebServiceVersion = MineVik.Data.Ocean.WebServiceVersion;

namespace MineVik.MineVik.ViewModels
{
	/// <summary>
	/// Signs in with user name and password the way PasscodeViewModel signs in with a passcode:
	/// server version, the full enrollment number for v10 session servers, authentication
	/// (AuthenticateUser3/2 or the web API token), then the licence items. Exactly one outcome
	/// event is raised; LoggedIn carries whether this user already has a passcode.
	/// </summary>
	public class LoginViewModel : BaseViewModel
	{
		/// <summary>
		/// Content is the bool from Program.PasscodeExists(), so a handler can choose the passcode
		/// step or the next page.
		/// </summary>
		public event EventHandler<ContentEventArgs> LoggedIn;
		public event EventHandler<EventArgs> Errored;
		public event EventHandler<EventArgs> PasswordExpired;
		public event EventHandler<EventArgs> PasswordExpiring;
		public event EventHandler<EventArgs> CatchAll;
		public event EventHandler<EventArgs> ServerConnectionIssue;

		string user_entry;
		string pass_entry;
		string server_selection;

		public ICommand CheckLoginCommand { get; protected set; }
		public ICommand ServerOptionSelectedCommand { get; protected set; }

		public LoginViewModel()
		{
			CheckLoginCommand = new Command(() =>
			{
				PageIndicatorMessage = Strings.ai_signing_in;
				IsPageBusy = true;

				DataFactory.ClearAuthentication();

				OceanBase ocean = Program.GetOcean();
				// The version is read once per ocean. When it is already known, the callback runs
				// at once with null, which it ignores because it reads ocean.Version itself.
				if (ocean.Version == null)
					ocean.GetVersionAsync(WebServiceVersionLoaded, true, 30000);
				else
					WebServiceVersionLoaded(null);
			});

			// Another server becomes active and the app starts over on it.
			ServerOptionSelectedCommand = new Command<Server>((Server parameter) =>
			{
				// The label changes even when the same server is picked again. Only a different
				// ServerID switches servers and restarts the app.
				ServerSelection = parameter.Name;
				if (Program.GetActiveServer().ServerID != parameter.ServerID)
				{
					Program.SetActiveServer(parameter);
					App.Current.ShowStartPage();
				}
			});

			// The active server must already be set, since its Name is read here without a null
			// check.
			SetServerSelection();
		}

		public string UserEntry
		{
			get { return user_entry; }
			set { if (user_entry != value) { user_entry = value; OnPropertyChanged("UserEntry"); } }
		}

		public string PassEntry
		{
			get { return pass_entry; }
			set { if (pass_entry != value) { pass_entry = value; OnPropertyChanged("PassEntry"); } }
		}

		public string ServerSelection
		{
			get { return server_selection; }
			// The setter is protected, so outside code refreshes the label through
			// SetServerSelection.
			protected set { if (server_selection != value) { server_selection = value; OnPropertyChanged("ServerSelection"); } }
		}

		public void SetServerSelection()
		{
			ServerSelection = Program.GetActiveServer().Name;
		}

		void WebServiceVersionLoaded(IOceanAsyncResult<WebServiceVersion> result)
		{
			try
			{
				OceanBase ocean = Program.GetOcean();
				// A version that is still null after the fetch means the server did not answer,
				// and that ends the sign-in as a connection issue.
				if (ocean.Version == null)
				{
					Finish(ServerConnectionIssue);
				}
				else if (ocean.IsOceanServerSession() && ocean.Version.Major >= 10 && !string.IsNullOrEmpty(Program.GetActiveServer().CustomerID))
				{
					((OceanServerSession)ocean).GetFullEnrollmentNumberAsync(FullEnrollmentNumberCallback);
				}
				else
				{
					Authenticate();
				}
			}
			catch (Exception ex)
			{
				// Exceptions go to ExceptionHandler, and this path raises none of the outcome
				// events.
				ExceptionHandler.HandleException(ex, true);
			}
		}

		void FullEnrollmentNumberCallback(IOceanAsyncResult<string> result)
		{
			// The new CustomerID takes a new session; the version read is kept.
			WebServiceVersion version = Program.GetOcean().Version;
			// Resetting builds a fresh ocean for the new CustomerID. Copying the version over
			// keeps the next steps from reading it again, and the enrollment result itself is not
			// read.
			Program.ResetOcean();
			Program.GetOcean().Version = version;

			Authenticate();
		}

		void Authenticate()
		{
			OceanBase ocean = Program.GetOcean();
			// Only session servers take the AuthenticateUser calls, while a web API ocean signs in
			// by access token. Of the two session calls, the ChangePassword feature picks
			// AuthenticateUser3.
			if (!ocean.IsOceanServerSession())
				((OceanWebApi)ocean).GetAccessTokenAsync(UserEntry, PassEntry, LoginCallback);
			else if (Program.FeatureSupported(enumAppFeature.ChangePassword))
				DataFactory.AuthenticateUser3Async((OceanServerSession)ocean, UserEntry, PassEntry, LoginCallback);
			else
				DataFactory.AuthenticateUser2Async((OceanServerSession)ocean, UserEntry, PassEntry, LoginCallback);
		}

		void LoginCallback(IOceanAsyncResult<AuthenticationResult> ar)
		{
			try
			{
				AuthenticationResult authenticated = ar != null ? ar.Result : null;
				if (authenticated == null)
				{
					Finish(Errored);
				}
				else if (authenticated.IsAuthenticated)
				{
					// Only an AuthenticationResult2 carries an expiry date; without one the
					// password never counts as expiring.
					var result2 = authenticated as AuthenticationResult2;
					// If ChangePassword is supported but the result's date is default(DateTime),
					// MaxValue is stored, so the seven-day check below can never trigger.
					DataFactory.AuthenticatedEmployeePasswordExpirationDate =
						Program.FeatureSupported(enumAppFeature.ChangePassword) && result2 != null && result2.PasswordExpirationDate != default(DateTime)
							? result2.PasswordExpirationDate : DateTime.MaxValue;
					DataFactory.AuthenticatedEmpID = authenticated.AuthenticatedEmpID;
					DataFactory.IsAuthenticated = true;
					Program.IsLoggingOut = false;

					// This user is the server's last one from now on (the passcode page offers them).
					Server server = Program.GetActiveServer();
					server.LastUserAuthenticated = DataFactory.AuthenticatedUsername;
					server.LastVersionRan = DependencyService.Get<IDeviceHelper>().Version();
					Program.SaveAppSettings();

					// Settings are saved before the licence items load, so the last user and
					// version persist even if that load fails.
					global::MineVik.Data.Licensing.DataFactory.GetDoliItemsAsync(Program.GetOcean(), DoliItemsLoaded);
				}
				else if (authenticated.AuthenticationError == enumAuthenticationError.PasswordExpired || authenticated.AuthenticationError == enumAuthenticationError.PasswordMustBeChanged)
				{
					Finish(PasswordExpired);
				}
				else if (authenticated.AuthenticationError == enumAuthenticationError.CatchAll)
				{
					Finish(CatchAll);
				}
				else if (authenticated.AuthenticationError == enumAuthenticationError.ServerUnavailable)
				{
					Finish(ServerConnectionIssue);
				}
				else
				{
					Finish(Errored);
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, true);
			}
		}

		/// <summary>
		/// A password that expires within 7 days is announced before the user goes on.
		/// </summary>
		void DoliItemsLoaded(IOceanAsyncResult<Dictionary<string, IDoliItem>> result)
		{
			// A failed or empty licence load keeps the items already held, and sign-in still goes
			// on.
			if (result != null && result.Result != null)
				Program.SetDoliItems(result.Result);

			// With an expiry five days away, today plus seven is past it, so PasswordExpiring is
			// raised. An expiry already passed triggers it too.
			if (Program.FeatureSupported(enumAppFeature.ChangePassword) && Program.DateNow.AddDays(7) > DataFactory.AuthenticatedEmployeePasswordExpirationDate)
			{
				Finish(PasswordExpiring);
			}
			else
			{
				IsPageBusy = false;
				// LoggedIn is raised here instead of through Finish because it carries content.
				LoggedIn?.Invoke(this, new ContentEventArgs { Content = Program.PasscodeExists() });
			}
		}

		void Finish(EventHandler<EventArgs> outcome)
		{
			// Busy is cleared before the handler runs, so a handler that opens a dialog or
			// navigates sees the page idle.
			IsPageBusy = false;
			outcome?.Invoke(this, EventArgs.Empty);
		}
	}
}
