using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Telephony;

using MineVik.MobileShared.Interfaces;

using Uri = Android.Net.Uri;

[assembly: Xamarin.Forms.Dependency(typeof(MineVik.MineVik.Droid.PhoneService))]
namespace MineVik.MineVik.Droid
{
    /// <summary>
    /// Calls and text messages are handed to the device's dialer and messaging app, which the
    /// user confirms there; nothing is sent from the app itself.
    /// </summary>
    public class PhoneService : IPhoneService
    {
        static Context Context => Application.Context;

        static TelephonyManager Telephony => (TelephonyManager)Context.GetSystemService(Context.TelephonyService);

        public string CellularProvider => Telephony.NetworkOperatorName;

        /// <summary>
        /// Not reported on Android: null means unknown.
        /// </summary>
        public bool? IsCellularDataEnabled => null;
        public bool? IsCellularDataRoamingEnabled => null;
        public bool? IsNetworkAvailable => null;

        public string ICC => Telephony.SimCountryIso;

        /// <summary>
        /// The network operator is MCC (3 digits) followed by MNC; empty without a network.
        /// </summary>
        public string MCC => Telephony.NetworkOperator.Length >= 3 ? Telephony.NetworkOperator.Substring(0, 3) : string.Empty;
        public string MNC => Telephony.NetworkOperator.Length >= 3 ? Telephony.NetworkOperator.Substring(3) : string.Empty;

        public bool CanSendSMS => Context.PackageManager.HasSystemFeature(PackageManager.FeatureTelephony);
        public bool CanDialNumber => Context.PackageManager.HasSystemFeature(PackageManager.FeatureTelephony);

        public void DialNumber(string number)
        {
            var intent = new Intent(Intent.ActionDial, Uri.Parse("tel:" + number));
            intent.AddFlags(ActivityFlags.NewTask);
            Context.StartActivity(intent);
        }

        public void SendSMS(string to, string body)
        {
            var intent = new Intent(Intent.ActionSendto, Uri.Parse("smsto:" + to));
            intent.PutExtra("sms_body", body);
            intent.AddFlags(ActivityFlags.NewTask);
            Context.StartActivity(intent);
        }
    }
}
