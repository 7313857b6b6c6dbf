/*
 * Drives a change-password screen: the command sends the old and new password entries for the
 * stored user name to the server, and on success logs in again with the new password and raises
 * PasswordChanged. A failed result is turned into a localized toast, chosen from the result's Code
 * and Message. An invalid client ID or an expired session instead starts a retry chain. It
 * restarts the session, registering a new client ID if the server asks for one, then reloads the
 * web service version and the licensing items, and finally calls ChangePassword again with the
 * same entries. The two result callbacks marshal onto the main thread; the session-restart
 * callbacks do not.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

using MineVik.Data;
using MineVik.Data.Security;
using MineVik.DataModel;
using MineVik.DataModel.Core;
using MineVik.Data.Ocean;
using MineVik.DataModel.Core.Licensing;
using MineVik.DataModel.Settings;
using MineVik.Data.Core.Ocean;
using MineVik.Utility;

using MineVik.MineVik.Resources;
using MineVik.MobileShared.Interfaces;
using WebServiceVersion = MineVik.Data.Ocean.WebServiceVersion;

namespace MineVik.MineVik.ViewModels
{
	public class ChangePasswordViewModel : BaseViewModel
	{
		/// <summary>
		/// User name sent with both the password-change call and the follow-up login; set by the
		/// constructor or the UserName property.
		/// </summary>
		private string _UserName;

		private string old_password_entry;

		private string new_password_entry;

		private string reenter_new_password_entry;

		public event EventHandler<EventArgs> PasswordChanged;

		public ICommand ChangePasswordCommand { get; protected set; }

		public ChangePasswordViewModel(string userName)
		{
			this._UserName = userName;

			// The command parameter is ignored; the password fields bound to this view model
			// supply the input.
			ChangePasswordCommand = new Xamarin.Forms.Command(parameter =>
			{
				ChangePassword();
			});
		}

		/// <summary>
		/// Also re-entered from DoliItemsLoaded once a restarted session is ready, so it must read
		/// only the current field values and not assume a fresh screen.
		/// </summary>
		private void ChangePassword()
		{
			IsPageBusy = true;
			PageIndicatorMessage = Strings.ai_signing_in;

			// Servers that support ChangeEmployeePasswordUnprotected get the unprotected call. Both calls
			// report to the same callback.
			if (Program.GetOcean().FeatureSupported(OceanFeature.ChangeEmployeePasswordUnprotected))
			{
				DataFactory.ChangeEmployeePasswordUnprotectedAsync(Program.GetOcean(), _UserName, old_password_entry, new_password_entry, ChangePasswordCallback);
			}
			else
			{
				DataFactory.ChangeEmployeePasswordAsync(Program.GetOcean(), _UserName, old_password_entry, new_password_entry, ChangePasswordCallback);
			}
		}

		/// <summary>
		/// The result's Code selects how Message is read. "enumPasswordPolicy" shows Message
		/// verbatim. "enumAuthenticationError" treats Message as a number of
		/// enumAuthenticationError or as the literal text "InvalidUserNameOrPassword". Example:
		/// Code "enumAuthenticationError" with Message "abc" parses to nothing and matches neither
		/// case, so ChangePasswordUnknownError is shown.
		/// </summary>
		private void ChangePasswordCallback(IOceanAsyncResult<Result> ar)
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				try
				{
					Result result = null;

					// A null result or null Result clears IsPageBusy and shows the unknown error.
					if (ar != null && ar.Result != null)
					{
						result = ar.Result;

						if (result.Success)
						{
							// IsPageBusy stays true here; LoginCallback clears it once the
							// re-login finishes.
							Login();
						}
						else
						{
							string MyMessage = Strings.ChangePasswordUnknownError;

							// When Message is empty or Code is blank, the else branch below shows
							// Message as it stands. Example: Message "Too short" with Code null
							// shows "Too short".
							if (!String.IsNullOrEmpty(result.Message) && !String.IsNullOrWhiteSpace(result.Code))
							{
								if (result.Code == "enumPasswordPolicy")
								{
									MyMessage = result.Message;
									IsPageBusy = false;
									OnToastMessage(MyMessage);
								}
								else if (result.Code == "enumAuthenticationError")
								{
									int iEnumMessage = -1;
									if (int.TryParse(result.Message, out iEnumMessage))
									{
										// These two codes start the session-restart chain instead
										// of showing a toast, and the busy indicator stays on
										// while that chain runs.
										if (iEnumMessage == (int)enumAuthenticationError.InvalidClientId || iEnumMessage == (int)enumAuthenticationError.SessionExpired)
										{
											RestartSession();
										}
										else
										{
											switch ((enumAuthenticationError)iEnumMessage)
											{
												case enumAuthenticationError.ClientIdNotActivated:
													MyMessage = Strings.LoginDeviceNotActivated;
													break;
												case enumAuthenticationError.ClientIdNotRecognized:
													MyMessage = Strings.LoginDeviceNotRecognized;
													break;
												case enumAuthenticationError.ClientIdNotSpecified:
													MyMessage = Strings.LoginDeviceNotSpecified;
													break;
												case enumAuthenticationError.InvalidSessionToken:
													MyMessage = Strings.LoginInvalidSessionToken;
													break;
												case enumAuthenticationError.InvalidUserNameOrPassword:
													MyMessage = Strings.LoginInvalidUserNameOrPassword;
													break;
												case enumAuthenticationError.UserNameNotSpecified:
													MyMessage = Strings.LoginUsernameMissing;
													break;
												default:
													MyMessage = Strings.LoginUnknownError;
													break;
											}

											IsPageBusy = false;
											OnToastMessage(MyMessage);
										}
									}
									else if (result.Message == "InvalidUserNameOrPassword")
									{
										MyMessage = Strings.LoginInvalidUserNameOrPassword;
										IsPageBusy = false;
										OnToastMessage(MyMessage);
									}
									else
									{
										IsPageBusy = false;
										OnToastMessage(MyMessage);
									}
								}
								else
								{
									// Any Code other than the two recognised ones falls back to
									// ChangePasswordUnknownError.
									IsPageBusy = false;
									OnToastMessage(MyMessage);
								}
							}
							else
							{
								MyMessage = result.Message;
								IsPageBusy = false;
								OnToastMessage(MyMessage);
							}
						}
					}
					else
					{
						IsPageBusy = false;
						OnToastMessage(Strings.ChangePasswordUnknownError);
					}
				}
				catch (Exception ex)
				{
					ExceptionHandler.HandleException(ex, true);
					IsPageBusy = false;
					OnToastMessage(Strings.ChangePasswordUnknownError);
				}
			});
		}

		/// <summary>
		/// Clears the old credentials before authenticating with the new password. A server session
		/// uses AuthenticateUser3Async; otherwise the ocean is cast to OceanWebApi to fetch an
		/// access token. Both paths report to LoginCallback.
		/// </summary>
		private void Login()
		{
			DataFactory.ClearAuthentication();

			if (Program.GetOcean().IsOceanServerSession())
			{
				DataFactory.AuthenticateUser3Async((OceanServerSession)Program.GetOcean(), _UserName, new_password_entry, LoginCallback);
			}
			else
			{
				((OceanWebApi)Program.GetOcean()).GetAccessTokenAsync(_UserName, new_password_entry, LoginCallback);
			}
		}

		/// <summary>
		/// Any failure ends in App.Current.Logout(): a result that is not authenticated, or an
		/// exception. A null ar also throws here and takes the catch path.
		/// </summary>
		private void LoginCallback(IOceanAsyncResult<AuthenticationResult> ar)
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				try
				{
					IsPageBusy = false;

					AuthenticationResult result = ar.Result;

					if (result != null && result.IsAuthenticated)
					{
						DataFactory.AuthenticatedEmpID = result.AuthenticatedEmpID;
						// The result is cast to AuthenticationResult2 to read the expiration date;
						// any other result type throws, and the catch logs the user out.
						DataFactory.AuthenticatedEmployeePasswordExpirationDate = ((AuthenticationResult2)result).PasswordExpirationDate;
						DataFactory.IsAuthenticated = true;
						Program.IsLoggingOut = false;

						//Persist the last employee who logged on to this device. (the device can be shared by multiple employees)
						Server server = Program.GetActiveServer();
						server.LastUserAuthenticated = DataFactory.AuthenticatedUsername;
						server.LastVersionRan = DependencyService.Get<IDeviceHelper>().Version();

						Program.SaveAppSettings();

						// Keeps the password stored with the passcode in step with the new
						// password.
						if (Program.PasscodeExists())
						{
							Program.UpdatePasswordStoredWithPasscodeIfNecessary();
						}

						// Raised only after the settings are saved and the passcode copy is
						// updated.
						OnPasswordChanged();
					}
					else
					{
						App.Current.Logout();
					}
				}
				catch (Exception ex)
				{
					ExceptionHandler.HandleException(ex, true);
					App.Current.Logout();
				}
			});
		}

		/// <summary>
		/// Assumes a server session; the cast throws for any other ocean type.
		/// </summary>
		private void RestartSession()
		{
			((OceanServerSession)Program.GetOcean()).BeginSessionAsync(BeginSessionCallback);
		}

		/// <summary>
		/// Complete moves on to reloading the web service version. SessionError_InvalidClientID
		/// requests a new client ID through a fresh OceanServerSession built from the active server
		/// and the program key. Any other result, or a null ar, clears IsPageBusy without a toast.
		/// </summary>
		private void BeginSessionCallback(IOceanAsyncResult<enumBeginSessionResult> ar)
		{
			if (ar == null || ar.Result != enumBeginSessionResult.Complete)
			{
				if (ar != null && ar.Result == enumBeginSessionResult.SessionError_InvalidClientID) //Session error, generate and register a new Client ID
				{
					DataFactory.GetNewClientIDAsync(new OceanServerSession(Program.GetActiveServer(), Program.KeyName, Program.Key), Program.GetAppSettings().DeviceName,
													DependencyService.Get<IDeviceHelper>().ClientDescription(), DependencyService.Get<IDeviceHelper>().ClientPlatform(),
													DependencyService.Get<IDeviceHelper>().DeviceID(), GetNewClientIDCallback);
				}
				else
				{
					IsPageBusy = false;
				}
				return;
			}

			Program.GetOcean().GetVersionAsync(WebServiceVersionLoaded, true, 30 * 1000); //If we have lost the session, get the web service to connect to, i.e. a possibly new session
		}

		/// <summary>
		/// Stores the returned ID on the active server. A null or empty ID ends the chain with busy
		/// cleared. Otherwise the settings are saved before BeginSessionAsync, so the new session
		/// can use the ID, and the reply goes back to BeginSessionCallback.
		/// </summary>
		private void GetNewClientIDCallback(IOceanAsyncResult<string> result)
		{
			try
			{
				Program.GetActiveServer().ClientID = result.Result;

				if (!String.IsNullOrEmpty(Program.GetActiveServer().ClientID))
				{
					Program.SaveAppSettings(); //Make sure the client id is saved in order to restart a new session

					//Restart the session
					if (Program.GetOcean().IsOceanServerSession())
					{
						((OceanServerSession)Program.GetOcean()).BeginSessionAsync(BeginSessionCallback);
					}
					else
					{
						this.IsPageBusy = false;
					}
				}
				else
				{
					IsPageBusy = false;
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, true);
			}
		}

		private void WebServiceVersionLoaded(IOceanAsyncResult<WebServiceVersion> result)
		{
			try
			{
				// Only server sessions on major version 10 or higher fetch the full enrollment
				// number before the licensing items.
				if (Program.GetOcean().IsOceanServerSession() && Program.GetOcean().Version.Major >= 10)
				{
					((OceanServerSession)Program.GetOcean()).GetFullEnrollmentNumberAsync(FullEnrollmentNumberCallback);
				}
				else
				{
					global::MineVik.Data.Licensing.DataFactory.GetDoliItemsAsync(Program.GetOcean(), DoliItemsLoaded);
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, true);
			}
		}
		
		/// <summary>
		/// The enrollment-number result is not read. The Version is copied across ResetOcean so
		/// that the new ocean instance keeps the version already loaded.
		/// </summary>
		private void FullEnrollmentNumberCallback(IOceanAsyncResult<string> result)
		{
			WebServiceVersion version = Program.GetOcean().Version;
			Program.ResetOcean();
			Program.GetOcean().Version = version;
			
			global::MineVik.Data.Licensing.DataFactory.GetDoliItemsAsync(Program.GetOcean(), DoliItemsLoaded);
		}

		/// <summary>
		/// Items are stored only when present. The device-info update is started with a null
		/// callback, so nothing waits for it. The chain then retries ChangePassword.
		/// </summary>
		private void DoliItemsLoaded(IOceanAsyncResult<System.Collections.Generic.Dictionary<string, IDoliItem>> result)
		{
			try
			{
				if (result != null && result.Result != null)
				{
					Program.SetDoliItems(result.Result);
				}

				//Ask the web service to update the device and client destription and version
				if (Program.FeatureSupported(enumAppFeature.UpdateDeviceInfo))
				{
					string clientPlatform = DependencyService.Get<IDeviceHelper>().ClientPlatform();
					string clientVersion = DependencyService.Get<IDeviceHelper>().ClientVersion();
					DataFactory.UpdateDeviceInfoAsync(Program.GetOcean(), clientPlatform, clientVersion, null);
				}

				ChangePassword();
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, true);
			}
		}

		/// <summary>
		/// Each property setter raises PropertyChanged only when the value actually changes.
		/// </summary>
		public string OldPasswordEntry
		{
			get { return old_password_entry; }
			set
			{
				if (old_password_entry != value)
				{
					old_password_entry = value;
					OnPropertyChanged("OldPasswordEntry");
				}
			}
		}

		public string NewPasswordEntry
		{
			get { return new_password_entry; }
			set
			{
				if (new_password_entry != value)
				{
					new_password_entry = value;
					OnPropertyChanged("NewPasswordEntry");
				}
			}
		}

		public string ReenterNewPasswordEntry
		{
			get { return reenter_new_password_entry; }
			set
			{
				if (reenter_new_password_entry != value)
				{
					reenter_new_password_entry = value;
					OnPropertyChanged("ReenterNewPasswordEntry");
				}
			}
		}

		public string UserName
		{
			get
			{
				return _UserName;
			}
			set
			{
				if (_UserName != value)
				{
					_UserName = value;
					OnPropertyChanged("UserName");
				}
			}
		}

		/// <summary>
		/// Copying the handler to a local keeps a subscriber removed between the null check and the
		/// call from causing a null dereference.
		/// </summary>
		private void OnPasswordChanged()
		{
			var handler = PasswordChanged;
			if (handler != null)
				handler(this, EventArgs.Empty);
		}
	}
}
