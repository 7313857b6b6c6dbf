/*
 * Backs a page that adds a new server entry to the app settings or edits an existing one. The
 * constructor copies the loaded server into a separate working Server. Bindings edit only that
 * copy, and stored settings change only when a command acts. In edit mode, Save copies fields onto
 * the stored entries with the same ServerID. In add mode, Save first obtains a client id, and for
 * session servers a successful session, before appending the working server. Async Ocean calls
 * report back through callbacks that clear IsPageBusy, mostly on the main thread. Results reach
 * the page as toast messages or the Saved, Edited and Deactivated events.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Input;

using Xamarin.Forms;

using MineVik.Data.Security;
using MineVik.Data.Core.Ocean;
using MineVik.Data;
using MineVik.Data.Ocean;
using MineVik.Utility;
using MineVik.MineVik.Resources;
using MineVik.MobileShared;
using MineVik.MobileShared.Interfaces;
using MineVik.DataModel;
using MineVik.DataModel.Core;
using MineVik.DataModel.Core.Settings;
using WebServiceVersion = MineVik.Data.Ocean.WebServiceVersion;

namespace MineVik.MineVik.ViewModels
{
	public class ServerViewModel : BaseViewModel
	{

		#region Events

		public event EventHandler<EventArgs> Edited;
		public event EventHandler<ContentEventArgs> Saved;
		public event EventHandler<EventArgs> DeactivatedSuccess;
		public event EventHandler<EventArgs> DeactivatedFailure;

		#endregion

		#region Private Fields

		private ImageSource type_connection;
		/// <summary>
		/// Working copy that every binding reads and writes; _LoadedServer keeps the original
		/// instance so Delete and Deactivate can remove it from the stored list.
		/// </summary>
		private DataModel.Settings.Server _Server;
		private DataModel.Settings.Server _LoadedServer;
		private bool server_options_vis;
		private bool enrollment_options_vis;
		private bool delete_btn_visible;
		private bool reactivate_btn_visible;
		private bool cloud_only;
		private bool edit_mode;

		public int ConfirmPopupHeight { get; private set; }

		#endregion

		#region Constructor

		public ServerViewModel(DataModel.Settings.Server server)
		{
			//assign incoming server and create a mutable server
			_LoadedServer = server;
			// A fresh instance, so typing into the page never mutates the stored entry before
			// SaveCommand copies values back.
			_Server = new DataModel.Settings.Server();

			//initialize variables
			if (_LoadedServer != null)
			{
				edit_mode = true;
				_Server.ServerID = _LoadedServer.ServerID;
				_Server.Name = _LoadedServer.Name;
				_Server.Address = _LoadedServer.Address;
				_Server.Port = _LoadedServer.Port;
				_Server.ClientID = _LoadedServer.ClientID;
				_Server.CustomerID = _LoadedServer.CustomerID;
				_Server.ServerColor = _LoadedServer.ServerColor;
				_Server.ActivationKey = _LoadedServer.ActivationKey;
				_Server.ConnectionType = _LoadedServer.ConnectionType;
				_Server.LastUserAuthenticated = _LoadedServer.LastUserAuthenticated;
				_Server.DirectConnectWebApi = _LoadedServer.DirectConnectWebApi;
				_Server.DemoDate = _LoadedServer.DemoDate;
				_Server.LastVersionRan = _LoadedServer.LastVersionRan;

				// Reactivation is offered only when a real key is set (non-empty and not the
				// placeholder default) and DataFactory reports an authenticated state.
				if (!string.IsNullOrEmpty(_Server.ActivationKey)
					&& _Server.ActivationKey != Resources.Strings.default_value_activation_key
					&& DataFactory.IsAuthenticated)
				{
					ReactivateVisible = true;

				}

				// The confirm text and popup height depend on whether this is the active server:
				// deleting the active one uses the logout message and 170 instead of 150.
				if (Program.GetAppSettings().Servers.Count > 0 && Program.GetActiveServer() != null)
				{
					DeleteVisible = true;
					if (Program.GetActiveServer().ServerID != _Server.ServerID)
					{
						ConfirmDeleteMessage = Strings.pu_confirm_delete;
						ConfirmPopupHeight = 150;
					}
					else
					{
						ConfirmDeleteMessage = Strings.pu_confirm_delete_logout;
						ConfirmPopupHeight = 170;
					}
				}

				// CloudOnly persists, but the connection-type block below runs afterwards and sets
				// both visibility flags again from ConnectionType.
				if (_Server.DirectConnectWebApi)
				{
					ServerOptionsVisible = false;
					EnrollmentOptionsVisible = true;
					CloudOnly = true;
				}

			}
			else
			{
				// A new server starts as a Direct connection with the placeholder activation key,
				// which also keeps ReactivateVisible false.
				edit_mode = false;
				_Server.ActivationKey = Strings.default_value_activation_key;
				_Server.ConnectionType = ServerConnectionType.Direct;
				DeleteVisible = false;
			}

			//enrollment # fields visibility
			if (_Server.ConnectionType == ServerConnectionType.Direct)
			{
				ServerOptionsVisible = true;
				EnrollmentOptionsVisible = false;
				ConnectionTypeImage = new FileImageSource() { File = "direct_selected.png" };
			}
			else
			{
				ServerOptionsVisible = false;
				EnrollmentOptionsVisible = true;
				ConnectionTypeImage = new FileImageSource() { File = "cloud_selected.png" };
			}

			//init commands
			TestCommand = new Command((param) =>
			{
				//do test from cloud or direct connect and return true on success
				if (_Server.IsSessionServer)
				{
					//test session server
					OceanServerSession session = new OceanServerSession(_Server, Program.KeyName, Program.Key);
					// Each test gets a new token source, stored where the page's cancel button can
					// reach the latest request.
					CancelToken = new CancellationTokenSource();
					session.BeginSessionAsync(SessionTestCallback, CancelToken);
				}
				else
				{
					//direct connect to web api
					OceanWebApi oceanApi = new OceanWebApi(_Server);
					CancelToken = new CancellationTokenSource();
					oceanApi.GetVersionAsync(WebApiTestCallback, CancelToken, true, 30000);
				}
				// Busy state is raised after the request starts; the matching callback clears it
				// on the main thread.
				PageIndicatorMessage = Strings.ai_testing;
				HasPageCancelBtn = true;
				IsPageBusy = true;
			});

			ClearCacheCommand = new Command(() =>
			{
				ClearDataCache();
			});

			SwitchConnectionCommand = new Command(() =>
			{
				// Toggles between Direct and Cloud and flips the two visibility flags to match,
				// mirroring the constructor's logic.
				if (_Server.ConnectionType == ServerConnectionType.Direct)
				{
					_Server.ConnectionType = ServerConnectionType.Cloud;
					ConnectionTypeImage = new FileImageSource() { File = "cloud_selected.png" };
					ServerOptionsVisible = false;
					EnrollmentOptionsVisible = true;
				}
				else
				{
					_Server.ConnectionType = ServerConnectionType.Direct;
					ConnectionTypeImage = new FileImageSource() { File = "direct_selected.png" };
					ServerOptionsVisible = true;
					EnrollmentOptionsVisible = false;
				}
			});

			SaveCommand = new Command(param =>
			{
				//get the client id
				//if successful save and close page
				//else show error and do nothing

				if (!edit_mode)
				{
					PageIndicatorMessage = Strings.ai_connecting;
					IsPageBusy = true;
					if (Program.GetAppSettings().Servers.Count == 0)
					{
						HasPageCancelBtn = true;
						Program.SetActiveServer(_Server);
						GetClientIDAndBeginSession();
					}
					else
						FetchNewClientID();
				}
				else
				{

					// Edit mode fetches no client id and shows no busy state. Every stored entry
					// whose ServerID matches receives the edited fields; settings are saved and
					// Edited raised even if none matched.
					foreach (DataModel.Settings.Server server in Program.GetAppSettings().Servers.Where(x => x.ServerID == _Server.ServerID))
					{
						server.Address = _Server.Address;
						server.ClientID = _Server.ClientID;
						server.ConnectionType = _Server.ConnectionType;
						server.CustomerID = _Server.CustomerID;
						server.DemoDate = _Server.DemoDate;
						server.LastUserAuthenticated = _Server.LastUserAuthenticated;
						server.LastVersionRan = _Server.LastVersionRan;
						server.Name = _Server.Name;
						server.Port = _Server.Port;
						server.DirectConnectWebApi = _Server.DirectConnectWebApi;
					}
					Program.SaveAppSettings();
					OnEdited();
				}
			});

			DeleteCommand = new Command(() =>
			{
				// Removal uses the loaded instance itself, not the working copy.
				Program.GetAppSettings().Servers.Remove(_LoadedServer);
				Program.SaveAppSettings();

				// When the deleted server was active, the first remaining server becomes active,
				// or null when the list is now empty.
				if (Program.GetActiveServer().ServerID == _Server.ServerID)
				{
					if (Program.GetAppSettings().Servers.Count > 0)
						Program.SetActiveServer(Program.GetAppSettings().Servers[0]);
					else
						Program.SetActiveServer(null);
				}
			});
		}

		#endregion

		#region Callbacks

		public void SessionTestCallback(IOceanAsyncResult<enumBeginSessionResult> ar)
		{

			Device.BeginInvokeOnMainThread(() =>
			{
				IsPageBusy = false;

				if (ar == null)
				{
					OnToastMessage(Strings.tm_test_connect_fail);
					return;
				}

				// Cancelled tests show nothing. Fail and NotActivated count as failures; any other
				// result is reported as success.
				if (!ar.Cancel)
				{
					if (ar.Result == enumBeginSessionResult.Fail || ar.Result == enumBeginSessionResult.NotActivated)
						OnToastMessage(Strings.tm_test_connect_fail);
					else
						OnToastMessage(Strings.tm_test_connect_success);
				}
			});
		}

		public void WebApiTestCallback(IOceanAsyncResult<WebServiceVersion> ar)
		{

			Device.BeginInvokeOnMainThread(() =>
			{
				IsPageBusy = false;

				// The null check comes before the Cancel check, so a cancelled request with no
				// result still shows the failure toast.
				if (ar == null || ar.Result == null)
				{
					OnToastMessage(Strings.tm_test_connect_fail);
				}
				else
				{
					if (!ar.Cancel)
						OnToastMessage(Strings.tm_test_connect_success);
				}
			});
		}

		#endregion

		#region Methods

		/// <summary>
		/// Deactivates the client and resets its activation key,
		/// so the client can be activated again. Needs to occur when testing out a new install for demo.
		/// </summary>
		public void ReactivateServer()
		{
			IsPageBusy = true;
			PageIndicatorMessage = "Deactivating...";
			// Deactivation runs against Program.GetOcean(), the current data source, and reports
			// to DeactivateCallback.
			DataFactory.DeactivateClientAsync(Program.GetOcean(), DeactivateCallback);
		}

		public void DeactivateCallback(IOceanAsyncResult<enumClientDeactivationResult> ar)
		{
			// Both listed deactivation results count as success. On success the success event
			// fires first; then the loaded entry is replaced by the working copy with the
			// placeholder key, made active and saved. Unlike the other callbacks, this one does
			// not use BeginInvokeOnMainThread.
			if (ar != null && (ar.Result == enumClientDeactivationResult.ClientDeactivatedAndFlagsReset || ar.Result == enumClientDeactivationResult.ClientDeactivatedFlagsNotResetBecauseNotFunctional))
			{
				OnDeactivatedSuccess();
				Program.GetAppSettings().Servers.Remove(_LoadedServer);
				_Server.ActivationKey = Strings.default_value_activation_key;
				Program.GetAppSettings().Servers.Add(_Server);
				Program.SetActiveServer(_Server);
				Program.SaveAppSettings();
			}
			else {
				OnDeactivatedFailure();
			} 



			IsPageBusy = false;
		}

		private void ClearDataCache()
		{
			// Errors while clearing the temp cache go to ExceptionHandler instead of reaching the
			// command.
			try
			{
				var factory = Program.GetOceanCache();
				Program.ClearTempCache();
				OnToastMessage(Strings.tm_cache_cleared);
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, true);
			}
		}

		private void GetClientIDAndBeginSession()
		{
			// Reached from SaveCommand after the new server was made active, so this is the
			// working copy.
			var server = Program.GetActiveServer();
			// Without a client id, one is requested and GetNewClientIDCallback resumes the flow.
			// Session servers must then open a session before being stored; other servers are
			// stored at once.
			if (string.IsNullOrEmpty(server.ClientID))
			{
				GetNewClientID();
			}
			else
			{
				if (server.IsSessionServer)
				{
					BeginSession();
				}
				else
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						Program.GetAppSettings().Servers.Add(server);
						Program.SaveAppSettings();
						OnSaved(server);
					});
				}
			}
		}

		private void GetNewClientID()
		{
			try
			{
				// Device id, description and platform come from the platform's IDeviceHelper
				// registered with DependencyService.
				string device_id = DependencyService.Get<IDeviceHelper>().DeviceID();
				string client_desc = DependencyService.Get<IDeviceHelper>().ClientDescription();
				string client_platform = DependencyService.Get<IDeviceHelper>().ClientPlatform();

				DataFactory.GetNewClientIDAsync(Program.GetOcean(), Program.GetAppSettings().DeviceName, client_desc, client_platform, device_id, GetNewClientIDCallback);
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, true);
			}
		}

		private void GetNewClientIDCallback(IOceanAsyncResult<string> result)
		{
			try
			{
				var server = Program.GetActiveServer();
				// The result is assigned even when empty; an empty id then shows the
				// connect-failure toast and leaves the server unsaved.
				server.ClientID = result.Result;

				if (!string.IsNullOrEmpty(server.ClientID))
				{
					Program.SaveAppSettings();
					// Same branching as GetClientIDAndBeginSession once an id exists.
					if (server.IsSessionServer)
					{
						BeginSession();
					}
					else {

						Device.BeginInvokeOnMainThread(() =>
						{
							Program.GetAppSettings().Servers.Add(server);
							Program.SaveAppSettings();
							OnSaved(server);
						});
					}
				}
				else
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						IsPageBusy = false;
						OnToastMessage(Strings.tm_connect_fail_error);
					});
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, true);
			}
		}

		private void BeginSession()
		{
			// Only reached for session servers; the active data source is cast to a session, and
			// the `as` yields null for any other type.
			var session = Program.GetOcean() as OceanServerSession;
			CancelToken = new CancellationTokenSource();
			session.BeginSessionAsync(BeginSessionCallback, CancelToken);
		}

		private void BeginSessionCallback(IOceanAsyncResult<enumBeginSessionResult> ar)
		{

			Device.BeginInvokeOnMainThread(() =>
			{
				IsPageBusy = false;

				if (ar == null)
				{
					OnToastMessage(Strings.tm_connect_fail_error);
					return;
				}

				if (!ar.Cancel)
				{
					// Only the PIN and username/password login results add and save the server;
					// any other uncancelled result shows the failure toast.
					if (ar.Result == enumBeginSessionResult.SuccessPINLogin || ar.Result == enumBeginSessionResult.SuccessUsernamePasswordLogin)
					{
						//Save the new server
						Program.GetAppSettings().Servers.Add(_Server);
						Program.SaveAppSettings();
						OnSaved(_Server);
					}

					else
						OnToastMessage(Strings.tm_connect_fail_error);
				}
			});
		}

		private void FetchNewClientID()
		{
			try
			{
				string device_id = DependencyService.Get<IDeviceHelper>().DeviceID();
				string client_desc = DependencyService.Get<IDeviceHelper>().ClientDescription();
				string client_platform = DependencyService.Get<IDeviceHelper>().ClientPlatform();
				OceanBase oceanDataSource = null;

				// A temporary data source is built from the working copy, so the active server and
				// its session stay untouched while a second server is added.
				if (_Server.IsSessionServer)
				{
					oceanDataSource = new OceanServerSession(_Server, Program.KeyName, Program.Key);
				}
				else
				{
					oceanDataSource = new OceanWebApi(_Server);
				}

				DataFactory.GetNewClientIDAsync(oceanDataSource, Program.GetAppSettings().DeviceName, client_desc, client_platform, device_id, FetchNewClientIDCallback);
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, true);
			}
		}

		private void FetchNewClientIDCallback(IOceanAsyncResult<string> result)
		{
			try
			{
				// The new id goes onto the working copy; on success that copy is appended and
				// passed to Saved.
				_Server.ClientID = result.Result;
				if (!string.IsNullOrEmpty(_Server.ClientID))
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						Program.GetAppSettings().Servers.Add(_Server);
						Program.SaveAppSettings();
						OnSaved(_Server);
					});
				}
				else
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						IsPageBusy = false;
						OnToastMessage(Strings.tm_connect_fail_error);
					});
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, true);
			}
		}

		#endregion

		#region Commands

		public ICommand TestCommand { get; protected set; }

		public ICommand ClearCacheCommand { get; protected set; }

		public ICommand SwitchConnectionCommand { get; protected set; }

		public ICommand SaveCommand { get; protected set; }

		public ICommand DeleteCommand { get; protected set; }

		#endregion

		#region Public Properties

		public string ConfirmDeleteMessage { get; set; }

		public bool DeleteCurrentServer()
		{
			// Compares by ServerID, so it also matches when the active instance is a different
			// object with the same id.
			return Program.GetActiveServer().ServerID == _Server.ServerID;
		}

		#endregion

		#region Event Helpers

		private void OnDeactivatedSuccess()
		{
			if (DeactivatedSuccess != null)
			{
				DeactivatedSuccess(this, EventArgs.Empty);
			}
		}

		private void OnDeactivatedFailure()
		{
			if (DeactivatedFailure != null)
			{
				DeactivatedFailure(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// The saved server travels to listeners as ContentEventArgs.Content.
		/// </summary>
		protected virtual void OnSaved(object server)
		{
			if (Saved != null)
			{
				Saved(this, new ContentEventArgs { Content = server });
			}
		}

		private void OnEdited()
		{
			if (Edited != null)
			{
				Edited(this, EventArgs.Empty);
			}
		}

		#endregion

		#region Bindings

		/// <summary>
		/// Each binding setter raises PropertyChanged only when the value actually changes,
		/// avoiding redundant UI refreshes.
		/// </summary>
		public bool ServerOptionsVisible
		{
			get { return server_options_vis; }
			protected set
			{
				if (server_options_vis != value)
				{
					server_options_vis = value;
					OnPropertyChanged("ServerOptionsVisible");
				}
			}
		}

		public bool EnrollmentOptionsVisible
		{
			get { return enrollment_options_vis; }
			protected set
			{
				if (enrollment_options_vis != value)
				{
					enrollment_options_vis = value;
					OnPropertyChanged("EnrollmentOptionsVisible");
				}
			}
		}

		/// <summary>
		/// Name, address, port, enrollment number, color and activation key read and write the
		/// working copy directly.
		/// </summary>
		public string ServerName
		{
			get { return _Server.Name; }
			set
			{
				if (_Server.Name != value)
				{
					_Server.Name = value;
					OnPropertyChanged("ServerName");
				}
			}
		}

		public string ServerAddress
		{
			get { return _Server.Address; }
			set
			{
				// Input is trimmed before comparing and storing: "  host " is stored as "host",
				// and re-entering it with spaces raises no change. A null value throws here.
				if (_Server.Address != value.Trim())
				{
					_Server.Address = value.Trim();
					OnPropertyChanged("ServerAddress");
				}
			}
		}

		public int ServerPort
		{
			get { return _Server.Port; }
			set
			{
				if (_Server.Port != value)
				{
					_Server.Port = value;
					OnPropertyChanged("ServerPort");
				}
			}
		}

		/// <summary>
		/// The enrollment number is stored as the server's CustomerID.
		/// </summary>
		public string EnrollmentNum
		{
			get { return _Server.CustomerID; }
			set
			{
				if (_Server.CustomerID != value)
				{
					_Server.CustomerID = value;
					OnPropertyChanged("EnrollmentNum");
				}
			}
		}

		public Color ServerColor
		{
			get { return _Server.ServerColor; }
			protected set
			{
				if (_Server.ServerColor != value)
				{
					_Server.ServerColor = value;
					OnPropertyChanged("ServerColor");
				}
			}
		}

		public string ActivationKey
		{
			get { return _Server.ActivationKey; }
			protected set
			{
				if (_Server.ActivationKey != value)
				{
					_Server.ActivationKey = value;
					OnPropertyChanged("ActivationKey");
				}
			}
		}

		public bool DeleteVisible
		{
			get { return delete_btn_visible; }
			protected set
			{
				if (delete_btn_visible != value)
				{
					delete_btn_visible = value;
					OnPropertyChanged("DeleteVisible");
				}
			}
		}

		public bool ReactivateVisible
		{
			get { return reactivate_btn_visible; }
			protected set
			{
				if (reactivate_btn_visible != value)
				{
					reactivate_btn_visible = value;
					OnPropertyChanged("ReactivateVisible");
				}
			}
		}

		public bool CloudOnly
		{
			get { return cloud_only; }
			protected set
			{
				if (cloud_only != value)
				{
					cloud_only = value;
					OnPropertyChanged("CloudOnly");
				}
			}
		}

		public ImageSource ConnectionTypeImage
		{
			get { return type_connection; }
			set
			{
				// Compares references; the callers pass a new FileImageSource each time, so every
				// call raises PropertyChanged.
				if (type_connection != value)
				{
					type_connection = value;
					OnPropertyChanged("ConnectionTypeImage");
				}
			}
		}

		#endregion
	}
}
