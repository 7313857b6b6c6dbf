using System;
using System.Windows.Input;
using MineVik.Data.Core.Ocean;
using MineVik.Data.Ocean;
using MineVik.DataModel.Core;
using MineVik.DataModel.Settings;
using MineVik.MineVik.Resources;
using Xamarin.Forms;
using WebServiceVersion = MineVik.Data.Ocean.WebServiceVersion;

namespace MineVik.MineVik.ViewModels
{
	/// <summary>
	/// Connects the start page to the active server: a session server first begins a session (a
	/// client the server has not activated goes to activation), then the server's version is
	/// read. Once connected, the passcode page opens if this user has a passcode, else the sign-in
	/// page.
	/// </summary>
	public class StartViewModel : BaseViewModel
	{
		public event EventHandler<EventArgs> NeedsActivation;
		public event EventHandler<EventArgs> FailedConnection;

		public ICommand ConnectToServerCommand { get; protected set; }
		public ICommand ChangeServerCommand { get; protected set; }

		public StartViewModel()
		{
			ConnectToServerCommand = new Command(() =>
			{
				PageIndicatorMessage = Strings.ai_connecting;
				IsPageBusy = true;

				Program.ResetOcean();
				OceanBase ocean = Program.GetOcean();
				if (ocean.IsOceanServerSession())
					((OceanServerSession)ocean).BeginSessionAsync(SessionBegun);
				else
					ocean.GetVersionAsync(VersionLoaded, true, 30000);
			});

			ChangeServerCommand = new Command<Server>((Server server) =>
			{
				Program.SetActiveServer(server);
				ConnectToServerCommand.Execute(null);
			});
		}

		void SessionBegun(IOceanAsyncResult<enumBeginSessionResult> ar)
		{
			if (ar != null && ar.Result == enumBeginSessionResult.ReadyToAuthenticate)
				Program.GetOcean().GetVersionAsync(VersionLoaded, true, 30000);
			else
				Raise(ar != null && ar.Result == enumBeginSessionResult.ClientNotActivated ? NeedsActivation : FailedConnection);
		}

		void VersionLoaded(IOceanAsyncResult<WebServiceVersion> ar)
		{
			if (ar == null || ar.Result == null)
			{
				Raise(FailedConnection);
				return;
			}

			Device.BeginInvokeOnMainThread(() =>
			{
				IsPageBusy = false;
				if (Program.PasscodeExists())
					App.Current.ShowPasscodePageForLogin();
				else
					App.Current.Logout();
			});
		}

		void Raise(EventHandler<EventArgs> handler)
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				IsPageBusy = false;
				handler?.Invoke(this, EventArgs.Empty);
			});
		}
	}
}
