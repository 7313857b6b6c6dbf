using System;
using System.Windows.Input;
using MineVik.Data.Core.Ocean;
using MineVik.DataModel.Core;
using MineVik.MineVik.Resources;
using Xamarin.Forms;
using Security = MineVik.Data.Security.DataFactory;

namespace MineVik.MineVik.ViewModels
{
	/// <summary>
	/// Activates this device's ClientID on the active server with the code the practice issued.
	/// The code becomes the server's activation key (and so its encryption key); it is kept only if
	/// the server accepts it.
	/// </summary>
	public class ActivationViewModel : BaseViewModel
	{
		string activation_code;
		string previous_key;

		public event EventHandler<EventArgs> Activated;
		public event EventHandler<EventArgs> Errored;

		public ICommand ActivateCommand { get; protected set; }

		public string DeviceName
		{
			get { return Program.GetAppSettings().DeviceName; }
		}

		public string ServerSelection
		{
			get { return Program.GetActiveServer() != null ? Program.GetActiveServer().Name : string.Empty; }
		}

		public string ActivationCode
		{
			get { return activation_code; }
			set { if (activation_code != value) { activation_code = value; OnPropertyChanged("ActivationCode"); } }
		}

		public ActivationViewModel()
		{
			ActivateCommand = new Command(() =>
			{
				PageIndicatorMessage = Strings.ai_connecting;
				IsPageBusy = true;
				previous_key = Program.GetActiveServer().ActivationKey;
				Security.ActivateClientAsync(Program.GetOcean(), ActivationCode, ActivateCallback);
			});
		}

		void ActivateCallback(IOceanAsyncResult<enumClientActivationResult> ar)
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				IsPageBusy = false;
				if (ar != null && (ar.Result == enumClientActivationResult.ActivationSucceeded || ar.Result == enumClientActivationResult.AlreadyActivated))
				{
					Program.SaveAppSettings();
					Activated?.Invoke(this, EventArgs.Empty);
				}
				else
				{
					Program.GetActiveServer().ActivationKey = previous_key;
					Errored?.Invoke(this, EventArgs.Empty);
				}
			});
		}
	}
}
