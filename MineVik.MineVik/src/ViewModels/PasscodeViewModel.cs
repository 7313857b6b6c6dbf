/*
 * Drives a four-digit passcode sign-in screen: digits build up InputString, each digit colors one
 * of four pin indicators, and the fourth digit counts an attempt and starts CheckPasscode.
 * Checking is a chain of asynchronous callbacks: a version fetch if none is known, an optional
 * full enrollment lookup with an ocean reset, a stored-passcode lookup, then server-session or web
 * API authentication, all ending in PasscodeCallback. Outcomes reach the page only through the
 * events, while IsPageBusy and PageIndicatorMessage show progress. After success on a web API that
 * supports it, SecureOceanServer probes the server's local address and, if a test version call
 * succeeds, saves it as a local direct connection.
 */
using MineVik.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using MineVik.Data.Core.Ocean;
using MineVik.Data.Ocean;
using MineVik.Data.Security;
using MineVik.DataModel;
using MineVik.DataModel.Core;
using MineVik.DataModel.Core.Licensing;
using MineVik.DataModel.Core.Settings;
using MineVik.DataModel.Licensing;
using MineVik.DataModel.Settings;
using MineVik.MineVik.Resources;
using MineVik.MobileShared;
using MineVik.MobileShared.Interfaces;
using Xamarin.Forms;
using WebServiceVersion = MineVik.Data.Ocean.WebServiceVersion;

namespace MineVik.MineVik.ViewModels
{
    public class PasscodeViewModel : BaseViewModel
    {
        #region Events
        /// <summary>
        /// These events are the only way results reach the page; Errored carries in Content a bool
        /// that becomes true once three or more four-digit entries have been tried.
        /// </summary>
        public event EventHandler<EventArgs> Passed;
        public event EventHandler<ContentEventArgs> Errored;
        public event EventHandler<EventArgs> InvalidUserNameOrPassword;
        public event EventHandler<EventArgs> PasswordExpired;
        public event EventHandler<EventArgs> PasswordExpiring;
        public event EventHandler<EventArgs> CatchAll;
        public event EventHandler<EventArgs> ServerConnectionIssue;
        #endregion


        private string inputString;
        private Color pin_one;
        private Color pin_two;
        private Color pin_three;
        private Color pin_four;
        /// <summary>
        /// Counts how many times InputString has reached four characters in this instance; on the
        /// third entry it is 3, so Errored's content becomes true.
        /// </summary>
        private int _passcode_attempts;
        private string server_selection;
        private string user_selection;
        /// <summary>
        /// direct_connect_server, temp_address and temp_port are shared by SecureOceanServer and
        /// WebApiTestDirectConnectCallback: the first overwrites the server's address and port and
        /// keeps the old values here so the second can put them back if the test call returns
        /// nothing.
        /// </summary>
        private Server direct_connect_server;
        private string temp_address;
        private int temp_port;
        /// <summary>
        /// When true, a successful sign-in loads the licensing items before any outcome event is
        /// raised; when false, PasscodeCallback raises the event itself.
        /// </summary>
        private bool grab_rights;

        public PasscodeViewModel(bool grab = true) : base()
        {
            grab_rights = grab;

            // Digits are appended one at a time; the InputString setter does all pin coloring and
            // starts the check when the length reaches exactly four.
            AddDigitCommand = new Command<string>((string digit) =>
            {
                InputString += digit;
            });

            ClearDigitsCommand = new Command((object nothing) =>
            {
                InputString = "";
            },
            (object nothing) =>
            {
                // Reads InputString.Length, which depends on the constructor's ClearPin having
                // replaced the initial null with an empty string.
                return InputString.Length > 0;
            });

            ServerOptionSelectedCommand = new Command<Server>((Server parameter) =>
            {
                ServerSelection = parameter.Name;
                // Picking a different server makes it active and restarts from the start page;
                // picking the current one only updates the shown name.
                if (Program.GetActiveServer().ServerID != parameter.ServerID)
                {
                    Program.SetActiveServer(parameter);
                    App.Current.ShowStartPage();
                }
            });

            UserOptionSelectedCommand = new Command<string>((string parameter) => {
                UserSelection = parameter;
            });

            // Signs in with the passcode already stored for the active server, bypassing
            // CheckPasscode: no version fetch, no enrollment lookup, no legacy password fallback
            // and no attempt counting, but PasscodeCallback handles the result in the same way.
            FingerprintCommand = new Command(() =>
            {
                PageIndicatorMessage = Strings.ai_signing_in;
                IsPageBusy = true;

                DataFactory.ClearAuthentication();

                var ocean = Program.GetOcean();
                if (ocean.IsOceanServerSession())
                {
                    // With password change support the AuthenticateUser3Async call is used, and
                    // PasscodeCallback checks its result for an AuthenticationResult2 carrying an
                    // expiration date; otherwise AuthenticateUser2Async is used.
                    if (Program.FeatureSupported(enumAppFeature.ChangePassword))
                    {
                        DataFactory.AuthenticateUser3Async((OceanServerSession)Program.GetOcean(), Program.GetPasscode(), PasscodeCallback);
                    }
                    else
                    {
                        DataFactory.AuthenticateUser2Async((OceanServerSession)Program.GetOcean(), Program.GetPasscode(), PasscodeCallback);
                    }
                }
                else
                {
                    var webapi = (OceanWebApi)Program.GetOcean();
                    webapi.GetAccessTokenWithEncryptPasswordAsync(Program.GetPasscode().Username, Program.GetPasscode().Password, PasscodeCallback);
                }
            });

            _passcode_attempts = 0;

            // Runs after the commands exist, because the InputString setter queues
            // ChangeCanExecute on ClearDigitsCommand; it also replaces the null input with an
            // empty string.
            ClearPin();

            ServerSelection = Program.GetActiveServer().Name;
            UserSelection = Program.GetActiveServer().LastUserAuthenticated;
            PageIndicatorMessage = Strings.ai_signing_in;
        }

        public ICommand AddDigitCommand { get; protected set; }
        public ICommand ClearDigitsCommand { get; protected set; }
        public ICommand ServerOptionSelectedCommand { get; protected set; }
        public ICommand UserOptionSelectedCommand { get; protected set; }
        public ICommand FingerprintCommand { get; protected set; }

        /// <summary>
        /// Re-reads the active server's name into ServerSelection, as the constructor does once.
        /// </summary>
        public void SetServerSelection()
        {
            ServerSelection = Program.GetActiveServer().Name;
        }

        /// <summary>
        /// First step of the typed-passcode chain, called from the InputString setter. When the
        /// version is already known it calls WebServiceVersionLoaded directly with null, which
        /// works because that method never reads its argument.
        /// </summary>
        private void CheckPasscode()
        {
            PageIndicatorMessage = Strings.ai_signing_in;
            IsPageBusy = true;

            //clear authentication and settings
            DataFactory.ClearAuthentication();

            var ocean = Program.GetOcean();

            if (ocean.Version == null)
            {
                ocean.GetVersionAsync(WebServiceVersionLoaded, true, 30000);
            }
            else
            {
                WebServiceVersionLoaded(null);
            }
        }

        /// <summary>
        /// Reads ocean.Version, not the result argument. Only server sessions at major version 10
        /// or later with a non-empty CustomerID go through the full enrollment lookup; for example,
        /// major 9 or an empty CustomerID goes straight to PasscodeLogin.
        /// </summary>
        private void WebServiceVersionLoaded(IOceanAsyncResult<WebServiceVersion> result)
        {
            try
            {
                var ocean = Program.GetOcean();

                //grab the full enrollment number
                if (ocean.IsOceanServerSession() 
                    && ocean.Version.Major >= 10 
                    && !String.IsNullOrEmpty(Program.GetActiveServer().CustomerID))
                {
                    ((OceanServerSession)ocean).GetFullEnrollmentNumberAsync(FullEnrollmentNumberCallback);
                }
                else
                {
                    //continue checking the passcode
                    PasscodeLogin();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
        }
        
        /// <summary>
        /// Maps the typed digits to a stored passcode with Program.GetPasscode. If none exists, it
        /// asks for a legacy password stored for the active server's last user with these digits; a
        /// non-empty result is saved with SavePasscode and looked up again. If there is still no
        /// passcode, the pins are cleared and Errored is raised without contacting the server.
        /// </summary>
        private void PasscodeLogin()
        {
            try
            {
                var ocean = Program.GetOcean();

                var passcode = Program.GetPasscode(InputString);

                if (passcode == null)
                {
                    //try an older password
                    string pass = Program.GetPasswordForLegacyPasscode(Program.GetActiveServer().Name, Program.GetActiveServer().LastUserAuthenticated, InputString);
                    if (pass != null && pass.Length > 0)
                    {
                        Program.SavePasscode(Program.GetActiveServer().LastUserAuthenticated, pass, InputString);
                        passcode = Program.GetPasscode(InputString);
                    }
                }

                if (passcode != null)
                {
                    if (ocean.IsOceanServerSession())
                    {
                        if (Program.FeatureSupported(enumAppFeature.ChangePassword))
                        {
                            DataFactory.AuthenticateUser3Async((OceanServerSession)ocean, passcode, PasscodeCallback);
                        }
                        else
                        {
                            DataFactory.AuthenticateUser2Async((OceanServerSession)ocean, passcode, PasscodeCallback);
                        }
                    }
                    else
                    {
                        var webapi = (OceanWebApi)ocean;
                        webapi.GetAccessTokenWithEncryptPasswordAsync(passcode.Username, passcode.Password, PasscodeCallback);
                    }
                }
                else
                {
                    IsPageBusy = false;
                    // ClearPin sets InputString to empty, which the setter handles as count 0 and
                    // does not count as an attempt.
                    ClearPin();

                    //throw error
                    OnErrored(_passcode_attempts >= 3);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
        }


        /// <summary>
        /// The enrollment result is not read. The version is held in sve across ResetOcean and
        /// written back onto the ocean that GetOcean returns afterwards, then the login goes on.
        /// </summary>
        private void FullEnrollmentNumberCallback(IOceanAsyncResult<string> result)
        {
            var sve = Program.GetOcean().Version;
            Program.ResetOcean();
            Program.GetOcean().Version = sve;

            //continue checking the passcode 
            PasscodeLogin();
        }

        /// <summary>
        /// The end point of every sign-in path. A null result or null Result raises Errored; an
        /// authenticated result records the expiry, employee ID and the active server's last user
        /// and version, then either loads licensing items or raises an outcome; a failed result
        /// maps its AuthenticationError to one event.
        /// </summary>
        private void PasscodeCallback(IOceanAsyncResult<AuthenticationResult> ar)
        {
            try
            {
                AuthenticationResult authenticated = null;
                if (ar != null && ar.Result != null)
                {
                    //get the authenticated result
                    authenticated = ar.Result;

                    if (authenticated.IsAuthenticated)
                    {
                        // Only an exact AuthenticationResult2 with a non-default expiration date
                        // stores a real expiry; anything else stores DateTime.MaxValue, which the
                        // seven-day check can never pass, so PasswordExpiring is never raised for
                        // it.
                        if (Program.FeatureSupported(enumAppFeature.ChangePassword)
                            && authenticated.GetType() == typeof(AuthenticationResult2)
                            && ((AuthenticationResult2)authenticated).PasswordExpirationDate != default(DateTime))
                        {
                            DataFactory.AuthenticatedEmployeePasswordExpirationDate =
                                ((AuthenticationResult2)authenticated).PasswordExpirationDate;
                        }
                        else
                        {
                            DataFactory.AuthenticatedEmployeePasswordExpirationDate = DateTime.MaxValue;
                        }

                        DataFactory.AuthenticatedEmpID = authenticated.AuthenticatedEmpID;
                        DataFactory.IsAuthenticated = true;
                        Program.IsLoggingOut = false;

                        //save this user as the last user that was authenticate on the active server
                        Server activeServer = Program.GetActiveServer();
                        // Saved with SaveAppSettings, so a later PasscodeViewModel shows this user
                        // in UserSelection.
                        activeServer.LastUserAuthenticated = DataFactory.AuthenticatedUsername;
                        activeServer.LastVersionRan = 
                            DependencyService.Get<IDeviceHelper>().Version();
                        Program.SaveAppSettings();

                        if (grab_rights)
                        {
                            // Fully qualified to reach the licensing DataFactory rather than the
                            // one used for authentication; DoliItemsLoaded continues the flow.
                            global::MineVik.Data.Licensing.DataFactory.GetDoliItemsAsync(Program.GetOcean(), DoliItemsLoaded);
                        }
                        else
                        {
                            // Example: with the expiry five days away, DateNow plus seven days is
                            // later, so PasswordExpiring is raised; with the expiry ten days away,
                            // Passed is raised.
                            if (Program.FeatureSupported(enumAppFeature.ChangePassword)
                                    && Program.DateNow.AddDays(7) > DataFactory.AuthenticatedEmployeePasswordExpirationDate)
                            {
                                IsPageBusy = false;

                                OnPasswordExpiring();
                            }
                            else
                            {
                                // Passed or PasswordExpiring is raised before the direct-connect
                                // attempt is requested. Server sessions and web APIs without
                                // DirectConnectApi never try it.
                                OnPassed();
                            }

                            //security for ocean connections
                            if (!Program.GetOcean().IsOceanServerSession() && Program.GetOcean().FeatureSupported(OceanFeature.DirectConnectApi))
                            {
                                ((OceanWebApi)Program.GetOcean()).ConvertToDirectConnect(SecureOceanServer);
                            }
                        }
                    }
                    else
                    {
                        if (authenticated.AuthenticationError == enumAuthenticationError.InvalidUsernameOrPassword)
                        {
                        	//throw error
                            IsPageBusy = false;

                            OnInvalidUserNameOrPassword();
                        }
                        else if (authenticated.AuthenticationError == enumAuthenticationError.PasswordExpired ||
                                 authenticated.AuthenticationError == enumAuthenticationError.PasswordMustBeChanged)
                        {
                            //throw error
                            IsPageBusy = false;
                            ClearPin();

                            OnPasswordExpired();
                        }
                        else if (authenticated.AuthenticationError == enumAuthenticationError.CatchAll)
                        {
                            IsPageBusy = false;
                            ClearPin();

                            OnCatchAll();
                        }
                        else if (authenticated.AuthenticationError == enumAuthenticationError.ServerUnavailable)
                        {
                            IsPageBusy = false;
                            ClearPin();

                            OnServerConnectionIssue();
                        }
                        else
                        {
                            //throw error
                            IsPageBusy = false;
                            ClearPin();

                            // Any other error code ends the same way as an unknown passcode.
                            OnErrored(_passcode_attempts >= 3);
                        }
                    }
                }
                else
                {
                    //throw error
                    IsPageBusy = false;
                    ClearPin();

                    OnErrored(_passcode_attempts >= 3);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
        }


        /// <summary>
        /// Stores the licensing items when present, then chooses between PasswordExpiring and
        /// Passed with the same seven-day rule as PasscodeCallback, and finally requests the
        /// direct-connect attempt for web APIs that support it.
        /// </summary>
        private void DoliItemsLoaded(IOceanAsyncResult<Dictionary<string, IDoliItem>> result)
        {
            try
            {
                if (result != null && result.Result != null)
                    Program.SetDoliItems(result.Result);
                {
                    if (Program.FeatureSupported(enumAppFeature.ChangePassword)
                        && Program.DateNow.AddDays(7) > DataFactory.AuthenticatedEmployeePasswordExpirationDate)
                    {
                        IsPageBusy = false;

                        OnPasswordExpiring();
                    }
                    else
                    {
                        OnPassed();
                    }
                }

                //security for ocean connections
                if (!Program.GetOcean().IsOceanServerSession() && Program.GetOcean().FeatureSupported(OceanFeature.DirectConnectApi))
                {
                    ((OceanWebApi)Program.GetOcean()).ConvertToDirectConnect(SecureOceanServer);
                }

            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
        }
        
        /// <summary>
        /// A missing result or empty local address does nothing. Otherwise the switch is tried only
        /// if the device lists at least one client IP and INetHelper says the server's address is
        /// in the device's subnet; each of those two failures traces a message and keeps the
        /// current connection.
        /// </summary>
        private void SecureOceanServer(IOceanAsyncResult<global::MineVik.Data.OceanServerInfo> info)
        {
            //attempt to switch to direct connection
            if (info != null && info.Result != null && !String.IsNullOrEmpty(info.Result.LocalIpAddress))
            {

                Trace.AlwaysWriteLine("DIRECTWEBAPI", "Server IP: " + info.Result.LocalIpAddress);

                List<string> ips = DependencyService.Get<INetHelper>().ListOfClientIps();
                //make sure the returned safe ips has some things in it ;)
                if (ips != null && ips.Count > 0)
                {

                    Trace.AlwaysWriteLine("DIRECTWEBAPI", "IPS count: " + ips.Count);
                    foreach(var ip in ips)
                    {
                        Trace.AlwaysWriteLine("DIRECTWEBAPI", ip);
                    }

                    Trace.AlwaysWriteLine("DIRECTWEBAPI", "Before Subnet Check");
                    //check to see any of these Ips is within the same subnet as the server returned ip
                    if(DependencyService.Get<INetHelper>().IsInSameSubnet(info.Result.LocalIpAddress))
                    {
                        // The active server's address and port are replaced by the local ones
                        // before a test OceanWebApi is built from it; the originals stay in
                        // temp_address and temp_port for WebApiTestDirectConnectCallback.
                        direct_connect_server = Program.GetActiveServer();
                        temp_address = direct_connect_server.Address;
                        temp_port = direct_connect_server.Port;
                        direct_connect_server.Address = info.Result.LocalIpAddress;
                        direct_connect_server.Port = info.Result.LocalPort;
                        direct_connect_server.DirectConnectWebApi = true;
                        OceanWebApi oc = new OceanWebApi(direct_connect_server);
                        //register callback to WebApiTestDirectConnectCallback
                        oc.GetVersionAsync(WebApiTestDirectConnectCallback, false, 8000);
                    }
                    else
                    {
                        Trace.AlwaysWriteLine("DIRECTWEBAPI", "Failed to Direct Connect");
                    }
                }
                else
                {
                    Trace.AlwaysWriteLine("DIRECTWEBAPI", "Failed to Direct Connect");
                }
            }
        }

        /// <summary>
        /// Completes the direct-connect test. A version reply that is not cancelled copies the
        /// local address, port and direct flag onto every saved server with the same ServerID,
        /// marks them Local and saves the settings; a null reply restores the original address and
        /// port and clears the direct flag.
        /// </summary>
        public void WebApiTestDirectConnectCallback(IOceanAsyncResult<WebServiceVersion> ar)
        {
            if (ar != null && ar.Result != null)
            {
                if (!ar.Cancel)
                {
                    

                    foreach (var x in Program.GetAppSettings().Servers.Where(x => x.ServerID == direct_connect_server.ServerID))
                    {
                        x.Address = direct_connect_server.Address;
                        x.Port = direct_connect_server.Port;
                        x.ConnectionType = ServerConnectionType.Local;
                        x.DirectConnectWebApi = direct_connect_server.DirectConnectWebApi;
                    }

                    Program.SaveAppSettings();
                }
            }
            else
            {
                direct_connect_server.Address = temp_address;
                direct_connect_server.Port = temp_port;
                direct_connect_server.DirectConnectWebApi = false;
            }
        }

        public string ServerSelection
        {
            get { return server_selection; }
            protected set
            {
                if (server_selection != value)
                {
                    server_selection = value;
                    OnPropertyChanged("ServerSelection");
                }
            }
        }

        public string UserSelection
        {
            get { return user_selection; }
            protected set
            {
                if (user_selection != value)
                {
                    user_selection = value;
                    OnPropertyChanged("UserSelection");
                }
            }
        }

        /// <summary>
        /// Side effects run only when the text changes: the pins are recolored for the new length,
        /// reaching exactly four characters counts an attempt and starts CheckPasscode, and
        /// ClearDigitsCommand is re-evaluated on the main thread. A fifth digit gives length five,
        /// which colors nothing and starts no check.
        /// </summary>
        public string InputString
        {
            get { return inputString; }
            protected set
            {
                if (inputString != value)
                {
                    inputString = value;
                    CalculatePin(inputString.Length);
                    if (inputString.Length == 4)
                    {
                        _passcode_attempts++;
                        CheckPasscode();
                    }

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ((Command)ClearDigitsCommand).ChangeCanExecute();
                    });
                }
            }
        }

        public Color PinOne
        {
            get { return pin_one; }
            protected set
            {
                if (pin_one != value)
                {
                    pin_one = value;
                    OnPropertyChanged("PinOne");
                }
            }
        }

        public Color PinTwo
        {
            get { return pin_two; }
            protected set
            {
                if (pin_two != value)
                {
                    pin_two = value;
                    OnPropertyChanged("PinTwo");
                }
            }
        }

        public Color PinThree
        {
            get { return pin_three; }
            protected set
            {
                if (pin_three != value)
                {
                    pin_three = value;
                    OnPropertyChanged("PinThree");
                }
            }
        }

        public Color PinFour
        {
            get { return pin_four; }
            protected set
            {
                if (pin_four != value)
                {
                    pin_four = value;
                    OnPropertyChanged("PinFour");
                }
            }
        }

        /// <summary>
        /// Called after failures to leave the screen ready for a new entry; it does not touch the
        /// attempt count.
        /// </summary>
        private void ClearPin()
        {
            InputString = "";

            PinOne = Color.White;
            PinTwo = Color.White;
            PinThree = Color.White;
            PinFour = Color.White;
        }

        /// <summary>
        /// Colors only the pin for the newest digit, because digits arrive one at a time: typing 1
        /// then 2 gives counts 1 and 2, which color PinOne and then PinTwo. Count 0 whitens all
        /// four pins, and counts above four change nothing.
        /// </summary>
        private void CalculatePin(int count)
        {
            if(count == 0)
            {
                PinOne = Color.White;
                PinTwo = Color.White;
                PinThree = Color.White;
                PinFour = Color.White;
            }
            else if (count == 1)
            {
                PinOne = Color.FromHex(Colors.btn_passcode_digit_bg);
            }
            else if (count == 2)
            {
                PinTwo = Color.FromHex(Colors.btn_passcode_digit_bg);
            }
            else if (count == 3)
            {
                PinThree = Color.FromHex(Colors.btn_passcode_digit_bg);
            }
            else if(count == 4)
            {
                PinFour = Color.FromHex(Colors.btn_passcode_digit_bg);
            }
        }


        private void OnPassed()
        {
            Passed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// At every call site item is the bool from _passcode_attempts &gt;= 3, passed on as
        /// Content.
        /// </summary>
        private void OnErrored(object item)
        {
            Errored?.Invoke(this, new ContentEventArgs() { Content = item });
        }

        private void OnInvalidUserNameOrPassword()
        {
            InvalidUserNameOrPassword?.Invoke(this, EventArgs.Empty);
        }

        private void OnPasswordExpired()
        {
            PasswordExpired?.Invoke(this, EventArgs.Empty);
        }

        private void OnPasswordExpiring()
        {
            PasswordExpiring?.Invoke(this, EventArgs.Empty);
        }

        private void OnServerConnectionIssue()
        {
            ServerConnectionIssue?.Invoke(this, EventArgs.Empty);
        }

        private void OnCatchAll()
        {
            CatchAll?.Invoke(this, EventArgs.Empty);
        }
    }
}
