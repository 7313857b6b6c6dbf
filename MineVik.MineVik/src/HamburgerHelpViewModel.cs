/*
 * Backs the help screen with build, device and server details gathered once in the constructor. It
 * also offers commands to send mail, download the user guide and dial a number. The mail body is a
 * snapshot of those details taken at construction, so later property changes do not reach it. The
 * guide download runs through WebDataFactory and ends in GuideDownloaded, which clears the busy
 * flag and raises FileDownloaded with the local path or null. For direct-connect sessions the
 * constructor also lists the device IPs and asks the Ocean object to convert to direct connect;
 * its callback then fills in the server IP.
 */
using System;
using System.Windows.Input;
using MineVik.Data;
using MineVik.Data.Core;
using MineVik.Data.Core.Ocean;
using MineVik.Data.Ocean;
using MineVik.MineVik.ViewModels;
using MineVik.MobileShared;
using MineVik.MobileShared.Interfaces;
using Xamarin.Forms;

namespace MineVik.MineVik
{
	public class HamburgerHelpViewModel : BaseViewModel
	{
		/// <summary>
		/// Content is the downloaded file path, or null when the download failed or returned
		/// nothing.
		/// </summary>
		public event EventHandler<ContentEventArgs> FileDownloaded;

		string _build_date;
		string _build_version;
		string _ocean_server;
		string _ocean_version;
		string _email, _subject, _body;
		string _device_name;
		string _device_os;
		string _device_model;
		string _company_number_1;
		string _company_number_2;
		string _activation_key;

		/// <summary>
		/// Stays false unless the direct-connect branch of the constructor runs.
		/// </summary>
		private bool display_ip_info;
		private string device_ip_info;
		private string ocean_ip_info;

		public HamburgerHelpViewModel()
		{
			Email = "help@vendor.example";

			BuildDate = BuildMetadata.BuildDate;
			BuildVersion = DependencyService.Get<IDeviceHelper>().ClientVersion();
			DeviceName = DependencyService.Get<IDeviceHelper>().DeviceName();
			DeviceOS = DependencyService.Get<IDeviceHelper>().Version();
			// The null-conditional access leaves ActivationKey null when there is no Server; in
			// the mail body a null prints as an empty string.
			ActivationKey = Program.GetOcean().Server?.ActivationKey;

			// On any idiom other than tablet or phone, DeviceModel stays null.
			if (Device.Idiom == TargetIdiom.Tablet)
			{
				if (Device.RuntimePlatform == Device.iOS)
				{
					DeviceModel = "iPad";
				}
				else
				{
					DeviceModel = "Android Tablet";
				}
			}
			else if (Device.Idiom == TargetIdiom.Phone)
			{
				if (Device.RuntimePlatform == Device.iOS)
				{
					DeviceModel = "iPhone";
				}
				else
				{
					DeviceModel = "Android Phone";
				}
			}

			CompanyNumberOne = "800 555 0100";
			CompanyNumberTwo = "1 555 555 0101";

			OceanServer = Program.GetOcean().Server?.ToString();
			OceanVersion = Program.GetOcean().Version?.ToString();

			_subject = "";
			// The concatenation reads the properties set above, so it must come after them. A null
			// value contributes nothing: a missing OceanVersion gives the line " - Ocean Version:
			// " with nothing after it.
			_body = "Useful Information:\n" +
					" - Build Date: " + BuildDate + "\n" +
					" - Build Version: " + BuildVersion + "\n" +
					" - Device Name: " + DeviceName + "\n" +
					" - Device OS: " + DeviceOS + "\n" +
					" - Device Model: " + DeviceModel + "\n" +
					" - Activation #: " + ActivationKey + "\n" +
					" - Ocean Server: " + OceanServer + "\n" +
					" - Ocean Version: " + OceanVersion + "\n";

			EmailCommand = new Command(() =>
			{
				// Subject and body go into the mailto URI unescaped but for the body's "#", which
				// would start a fragment and cut the body; the newlines and spaces rely on how Uri
				// and the mail app handle them.
				Device.OpenUri(new Uri($"mailto:{Email}?subject={_subject}&body={_body.Replace("#", "%23")}"));
			});

			DownloadGuideCommand = new Command(() =>
			{
				// The busy flag is set before the download is queued; GuideDownloaded resets it
				// when the worker finishes, whether or not a file came back.
				IsContentBusy = true;
				ContentIndicatorMessage = Resources.Strings.ai_downloading;

				string userGuideNameLocation = "http://docs.vendor.example/Documents/Mobile/UsersGuide_v60.pdf";
				// This call returns at once; the file is fetched on a worker, and the outcome
				// arrives in GuideDownloaded.
				WebDataFactory.GetWebFileAsync(Program.GetOceanCache(), userGuideNameLocation, "guide.pdf", GuideDownloaded, null);

			});

			CallCommand = new Command<string>((number) =>
			{
				// Dials only when the phone service reports that it can; otherwise the command
				// does nothing.
				if (DependencyService.Get<IPhoneService>().CanDialNumber)
				{
					DependencyService.Get<IPhoneService>().DialNumber(number);
				}
			});

			// Local IP details are only shown for sessions that do not go through the server and
			// that support DirectConnectApi.
			if (Program.GetOcean().IsOceanServerSession() == false)
			{
				if (Program.GetOcean().FeatureSupported(OceanFeature.DirectConnectApi))
				{
					DisplayIPInfo = true;

					// Each address goes on its own line: two addresses give the header line
					// followed by two address lines.
					var device_ips = DependencyService.Get<INetHelper>().ListOfClientIps();

					var device_ip_info = "Device IP(s): \n";

					foreach (var ip in device_ips)
					{
						device_ip_info += ip + "\n";
					}

					DeviceIPInfo = device_ip_info;

					// The cast assumes the Ocean object is an OceanWebApi in this branch; any
					// other type makes it throw.
					var c_ocean = (OceanWebApi)Program.GetOcean();
					// SecureOceanServer runs when the conversion reports back, and it sets
					// OceanIPInfo.
					c_ocean.ConvertToDirectConnect(SecureOceanServer);
				}
			}
		}

		/// <summary>
		/// Falls back to UNKNOWN when the result, its payload or its local IP is null or empty, so
		/// the label always gets a line once this callback runs.
		/// </summary>
		private void SecureOceanServer(IOceanAsyncResult<OceanServerInfo> info)
		{
			if ((info != null) && (info.Result != null) && (string.IsNullOrEmpty(info.Result.LocalIpAddress) == false))
			{
				OceanIPInfo = "Server IP: " + info.Result.LocalIpAddress;
			}
			else
			{
				OceanIPInfo = "Server IP: UNKNOWN";
			}
		}

		/// <summary>
		/// A null result and a result holding a null path both end in FileDownloaded with null
		/// content, so listeners must check for null.
		/// </summary>
		private void GuideDownloaded(IOceanAsyncResult<string> result)
		{
			IsContentBusy = false;

			if (result != null)
			{
				OnFileDownloaded(result.Result);
			}
			else
			{
				OnFileDownloaded(null);
			}
		}

		public ICommand DownloadGuideCommand { get; protected set; }
		public ICommand EmailCommand { get; protected set;}
		public ICommand CallCommand { get; protected set; }
	
		/// <summary>
		/// Every setter in this class stores the value and raises PropertyChanged only when it
		/// differs from the current one, so assigning an equal value raises nothing.
		/// </summary>
		public string BuildDate
		{
			get { return _build_date; }
			set { if (_build_date != value )
				{
					_build_date = value;
					OnPropertyChanged(nameof(BuildDate));
				}
			}
		}

		public string BuildVersion
		{
			get { return _build_version; }
			set
			{
				if (_build_version != value )
				{
					_build_version = value;
					OnPropertyChanged(nameof(BuildVersion));
				}
			}
		}

		public string DeviceName
		{
			get { return _device_name; }
			set
			{
				if (_device_name != value )
				{
					_device_name = value;
					OnPropertyChanged(nameof(DeviceName));
				}
			}
		}

		public string DeviceOS
		{
			get { return _device_os; }
			set
			{
				if (_device_os != value )
				{
					_device_os = value;
					OnPropertyChanged(nameof(DeviceOS));
				}
			}
		}

		public string DeviceModel
		{
			get { return _device_model; }
			set
			{
				if (_device_model != value )
				{
					_device_model = value;
					OnPropertyChanged(nameof(DeviceModel));
				}
			}
		}

		public string CompanyNumberOne
		{
			get { return _company_number_1; }
			set
			{
				if (_company_number_1 != value )
				{
					_company_number_1 = value;
					OnPropertyChanged(nameof(CompanyNumberOne));
				}
			}
		}

		public string CompanyNumberTwo
		{
			get { return _company_number_2; }
			set
			{
				if (_company_number_2 != value )
				{
					_company_number_2 = value;
					OnPropertyChanged(nameof(CompanyNumberTwo));
				}
			}
		}

		public string ActivationKey
		{
			get { return _activation_key; }
			set
			{
				if (_activation_key != value )
				{
					_activation_key = value;
					OnPropertyChanged(nameof(ActivationKey));
				}
			}
		}

		public string OceanServer
		{
			get { return _ocean_server; }
			set
			{
				if (_ocean_server != value )
				{
					_ocean_server = value;
					OnPropertyChanged(nameof(OceanServer));
				}
			}
		}

		public string OceanVersion
		{
			get { return _ocean_version; }
			set
			{
				if (_ocean_version != value )
				{
					_ocean_version = value;
					OnPropertyChanged(nameof(OceanVersion));
				}
			}
		}

		public string Email
		{
			get { return _email; }
			protected set
			{
				if (_email != value )
				{
					_email = value;
					OnPropertyChanged(nameof(Email));
				}
			}
		}

		public bool DisplayIPInfo
		{
			get { return display_ip_info; }
			protected set { if (display_ip_info != value) { display_ip_info = value; OnPropertyChanged("DisplayIPInfo"); } }
		}

		public string DeviceIPInfo
		{
			get { return device_ip_info; }
			protected set { if (device_ip_info != value) { device_ip_info = value; OnPropertyChanged("DeviceIPInfo"); } }
		}

		public string OceanIPInfo
		{
			get { return ocean_ip_info; }
			protected set { if (ocean_ip_info != value) { ocean_ip_info = value; OnPropertyChanged("OceanIPInfo"); } }
		}

		void OnFileDownloaded(object file_path)
		{
			FileDownloaded?.Invoke(this, new ContentEventArgs()
			{
				Content = file_path
			});
		}
	}
}
