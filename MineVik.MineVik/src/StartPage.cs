/*
 * Picks the first unfinished setup step at launch and drives it through popups and modal pages;
 * the page's own content stays empty. The checks run in order: missing device name, then missing
 * server or client ID, then an activation key that is not eight characters, and finally either a
 * server-choice popup or a direct connect. The view model's NeedsActivation and FailedConnection
 * events feed back into the same chain. FailedConnection offers retry, edit server or switch
 * server. Each path that finishes activation calls App.Current.Logout().
 */
using System;
using Xamarin.Forms;
using MineVik.MobileShared;
using MineVik.MobileShared.Popups;
using MineVik.Utility;
using MineVik.DataModel.Settings;
using MineVik.Data.Core.Ocean;

namespace MineVik.MineVik
{
	public class StartPage : PortraitContentPage
	{
		#region Constructors

		public StartPage ()
		{
			var vm = new ViewModels.StartViewModel();

			// Popup animation is turned off before any popup this page shows.
			PopupLayout.EnableAnimation = false;

			vm.NeedsActivation += (object sender, EventArgs e) => {
				// Running the push through BeginInvokeOnMainThread keeps navigation on the UI
				// thread, whatever thread raised the event.
				Device.BeginInvokeOnMainThread(() => {
					ShowActivationPage();
				});	
			};

			vm.FailedConnection += (object sender, EventArgs e) => {

				ConnectionFailurePopup connect_fail = new ConnectionFailurePopup();

				connect_fail.Retry += (s, args) =>
				{
					PopupLayout.DismissLayout();
					// Retry keeps the same active server and only re-runs the connection once the
					// popup is gone.
					vm.ConnectToServerCommand.Execute(null);
				};

				connect_fail.EditServer += async (s, args) =>
				{
					// The edit form is preloaded with the active server. Edited closes both the
					// failure popup and the modal before reconnecting; Cancelled only pops the
					// modal, so the failure popup stays visible.
					ServerPage sp = await BuildPage<ServerPage>(Program.GetActiveServer());
					sp.Cancelled += (send, es) =>
					{
						this.Navigation.PopModalAsync();

					};
					sp.Edited += (send, es) => {
						Device.BeginInvokeOnMainThread(() => { 
							PopupLayout.DismissLayout();
							this.Navigation.PopModalAsync();
							vm.ConnectToServerCommand.Execute(null);
						});
					};

					await this.Navigation.PushModalAsync(sp);
				};

				connect_fail.SwitchServers += (s, args) =>
				{
					PopupLayout.DismissLayout();
					var server = new ChooseServerPopup(false);
					server.ItemSelected += async (send, es) =>
					{
						Server s1 = (Server)es.Content;

						// There are three cases. A real server is handed to ChangeServerCommand.
						// The "Add" entry opens a blank server form whose saved result becomes
						// active and goes to activation. An entry still holding the default
						// activation key becomes active and goes straight to activation.
						if (s1.ActivationKey != "Add" && s1.ActivationKey != global::MineVik.MineVik.Resources.Strings.default_value_activation_key)
						{
							vm.ChangeServerCommand.Execute(s1);
						}
						else if (s1.ActivationKey == "Add")
						{
							ServerPage sp = await BuildPage<ServerPage>();
							sp.Saved += (serv_page, serv_cont) =>
							{
								Program.SetActiveServer((Server)serv_cont.Content);
								ShowActivationPage();
							};
							sp.Cancelled += (btn_sender, btn_args) =>
							{
								this.Navigation.PopModalAsync();
							};
							await this.Navigation.PushModalAsync(sp);
						}
						else
						{
							Program.SetActiveServer(s1);
							ShowActivationPage();
						}
					};

					Device.BeginInvokeOnMainThread(() => {
						PopupLayout.EnableBackgroundGesture = false;
						PopupLayout.ShowPopup(server);
					});
				};

				Device.BeginInvokeOnMainThread(() => {
					PopupLayout.EnableBackgroundGesture = false;
					PopupLayout.ShowPopup(connect_fail);
				});
			};

			BindingContext = vm;
			SetupLayout();

			// The first failing check wins. For example, with a device name set and a server with
			// a client ID but key "AB12CD" (six characters), only the activation page is shown.
			if (Program.GetAppSettings().DeviceName == null || Program.GetAppSettings().DeviceName.Length <= 0)
			{
				ShowDeviceNamePage();
			}
			else if (Program.GetActiveServer() == null || string.IsNullOrEmpty(Program.GetActiveServer().ClientID))
			{
				ShowPopupAndServerSetupPage();
			}
			else if (Program.GetActiveServer().ActivationKey == null || Program.GetActiveServer().ActivationKey.Length != 8)
			{
				ShowActivationPage();
			}
			else
			{
				// The server list is offered only when that setting is on and more than one server
				// exists; otherwise the connection starts at once.
				if (Program.GetShowServerListSetting() && Program.GetAppSettings().Servers.Count > 1)
				{
					var server = new ChooseServerPopup(true);
					server.ItemSelected += (send, es) =>
					{
						Server s = (Server)es.Content;
						if (s.ActivationKey != "Add" && s.ActivationKey != global::MineVik.MineVik.Resources.Strings.default_value_activation_key)
						{
							vm.ChangeServerCommand.Execute(s);
						}
						else
						{
							// Unlike the failure path, here both "Add" and the default-key entry
							// lead to a new server form.
							Device.BeginInvokeOnMainThread(() => ShowNewServerPage());
						}
					};

					PopupLayout.EnableBackgroundGesture = false;
					PopupLayout.ShowPopup(server);
				}
				else
				{
					vm.ConnectToServerCommand.Execute(null);
				}
			}
		}

		private void ShowDeviceNamePage()
		{
			DeviceNamePopup dnp = new DeviceNamePopup();
			dnp.Closed += (object sender, EventArgs args) =>
			{
				PopupLayout.DismissLayout();
				// Naming the device continues into server setup, so a first launch walks through
				// device name, server and activation in turn.
				ShowPopupAndServerSetupPage();
			};
			PopupLayout.ShowPopup(dnp);
		}

		private void ShowPopupAndServerSetupPage()
		{
			NotificationPopup popup = new NotificationPopup()
			{
				Title = global::MineVik.MineVik.Resources.Strings.start_minevik,
				Message = global::MineVik.MineVik.Resources.Strings.start_config_server
			};
			popup.Confirmed += (object sender, ContentEventArgs args) =>
			{
				ShowServerSetupPage();
			};
			PopupLayout.EnableBackgroundGesture = false;
			PopupLayout.ShowPopup(popup);
		}

		private async void ShowServerSetupPage() 
		{
			ServerPage sp = await BuildPage<ServerPage>(Program.GetActiveServer());
			// With cancel disabled, saving is the only way out, so the chain always reaches
			// activation.
			sp.DisableCancel (true);
			sp.Saved+= (object s, ContentEventArgs e) => {
				PopupLayout.DismissLayout();
				ShowActivationPage();
			};
			await Navigation.PushModalAsync(sp);
		}

		private async void ShowNewServerPage()
		{
			ServerPage sp = await BuildPage<ServerPage>();
			sp.Saved += async (object serv_page, ContentEventArgs e) => {
				// The saved server is made active before the activation page is built.
				Program.SetActiveServer((Server)e.Content);
				ActivationPage ap = await BuildPage<ActivationPage>();
				ap.DisableCancel (true);
				ap.Activated += (object sdr, EventArgs arg) =>
				{
					App.Current.Logout();
				};
				await Navigation.PushModalAsync(ap);
			};
			sp.Cancelled += (object btn_sender, EventArgs e) => {
				Navigation.PopModalAsync();
			};
			await Navigation.PushModalAsync(sp);
		}

	    private async void ShowActivationPage()
		{
			ActivationPage ap = await BuildPage<ActivationPage>();
			// Activation cannot be cancelled from here; success passes control to
			// App.Current.Logout().
			ap.DisableCancel (true);
			ap.Activated += (object sdr, EventArgs arg) => 
			{
				App.Current.Logout();
			};
			await Navigation.PushModalAsync(ap);
		}

		private void SetupLayout()
		{
			ViewModels.StartViewModel vm = (ViewModels.StartViewModel)BindingContext;

			PopupLayout.EnableBackgroundGesture = false;

			BackgroundColor = Xamarin.Forms.Color.FromHex(global::MineVik.MineVik.Resources.Colors.primary);
			// An empty scrolling stack: all visible interaction comes from popups and modal pages.
			Content = new ScrollView(){
				                      Content = new StackLayout()
			                      };
		}

		#endregion

		#region Overridable Methods

		protected override bool OnBackButtonPressed()
		{
			// The hardware back button is swallowed so the start sequence cannot be skipped.
			return true;
		}
		#endregion
	}
}
