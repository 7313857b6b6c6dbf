using System;
using System.Collections.Generic;
using System.Linq;
using MineVik.Data.Ocean;
using MineVik.DataModel;
using MineVik.DataModel.Core.Licensing;
using MineVik.DataModel.Settings;
using MineVik.MobileShared.Interfaces;
using MineVik.Utility;
using Xamarin.Forms;
using AppSettings = MineVik.DataModel.Settings.Settings;
using Aquarium = MineVik.Data.Aquarium.DataFactory;
using AvailableRights = MineVik.DataModel.AppRights.AvailableRightsEnumerations.AvailableRights;
using CacheScope = MineVik.Data.Core.FileCache.CacheScope;
using Directory = MineVik.Utility.IO.Directory;
using Licensing = MineVik.Data.Licensing.DataFactory;
using Security = MineVik.Data.Security.DataFactory;

namespace MineVik.MineVik
{
	/// <summary>
	/// The app's static facade: the active server and its Ocean connection and caches, the device
	/// settings kept through the platform's IProgram settings manager, the signed-in user's
	/// licence items and rights, and the feature gate built on them.
	/// </summary>
	public static class Program
	{
		const string AppSettingsKey = "AppSettings";

		static AppSettings _AppSettings;
		static Server _ActiveServer;
		static OceanBase _Ocean;
		static Dictionary<string, IDoliItem> _DoliItems;
		static List<int> _Rights;

		#region Connection

		public static Server GetActiveServer()
		{
			// After a start the active server is the stored one named by LastServerID; after
			// SetActiveServer it is that object, which may not be stored yet (a first server).
			if (_ActiveServer == null)
				_ActiveServer = GetAppSettings().Servers.FirstOrDefault(s => s.ServerID == GetAppSettings().LastServerID);
			return _ActiveServer;
		}

		/// <summary>
		/// The next GetOcean connects to this server. LastServerID is kept in the settings and
		/// stored by the next SaveAppSettings.
		/// </summary>
		public static void SetActiveServer(Server server)
		{
			_ActiveServer = server;
			GetAppSettings().LastServerID = server != null ? server.ServerID : string.Empty;
			ResetOcean();
		}

		/// <summary>
		/// One connection per active server: a session for session servers, else the web API.
		/// Null while no server is active.
		/// </summary>
		public static OceanBase GetOcean()
		{
			Server server = GetActiveServer();
			if (_Ocean == null && server != null)
				_Ocean = server.IsSessionServer ? (OceanBase)new OceanServerSession(server, KeyName, Key) : new OceanWebApi(server);
			return _Ocean;
		}

		/// <summary>
		/// Drops the connection, so the next GetOcean starts a new one (new session, version
		/// unknown).
		/// </summary>
		public static void ResetOcean()
		{
			_Ocean = null;
		}

		/// <summary>
		/// The shared-access key that signs relay tokens for SaS servers. The tree holds none and
		/// nothing creates a SaS server, so both stay null and such a server cannot begin a session.
		/// </summary>
		public static string KeyName { get; }
		public static string Key { get; }

		public static OceanFileCache GetOceanCache()
		{
			return OceanFileCache.GetInstance(GetCacheDirectory(), GetOcean(), Platform.GetFileManager());
		}

		public static OceanFileCache GetCache()
		{
			return GetOceanCache();
		}

		public static string GetCacheDirectory()
		{
			return Directory.GetCacheDir();
		}

		public static void ClearTempCache()
		{
			OceanFileCache cache = GetOceanCache();
			if (cache != null)
			{
				cache.ClearTempCache(CacheScope.Server);
				cache.ClearTempCache(CacheScope.Application);
			}
		}

		/// <summary>
		/// Forgets what belongs to the signed-in user: licence items, rights and the connection.
		/// </summary>
		public static void ClearData()
		{
			_DoliItems = null;
			_Rights = null;
			ResetOcean();
		}

		public static bool IsLoggingOut { get; set; }

		public static bool UserLoggedIn()
		{
			return Security.IsAuthenticated;
		}

		public static bool AppInBackground
		{
			get { return App.Sleeping; }
		}

		public static string GetWatermarkName()
		{
			return Aquarium.GetWatermarkName(GetOcean());
		}

		#endregion

		#region Licences, rights and features

		public static void SetDoliItems(Dictionary<string, IDoliItem> items)
		{
			_DoliItems = items;
		}

		public static Dictionary<string, IDoliItem> GetDoliItems()
		{
			return _DoliItems;
		}

		/// <summary>
		/// The signed-in employee's rights are loaded from the server on the first question after
		/// sign-in.
		/// </summary>
		public static bool HasRightsTo(AvailableRights right)
		{
			if (_Rights == null)
				_Rights = Security.GetAuthenticatedRights(GetOcean());
			return Security.HasRightsTo(_Rights, right);
		}

		/// <summary>
		/// A feature is there when the server's version reaches the feature's minimum and the
		/// licence items the server sent hold its licence today.
		/// </summary>
		public static bool FeatureSupported(enumAppFeature feature)
		{
			OceanBase ocean = GetOcean();
			return ocean != null && ocean.FeatureSupported(ServerFeature(feature)) && Licensed(feature);
		}

		/// <summary>
		/// The server function each feature needs. Licence-only features (the product bases,
		/// financials, the document organizer) need only what any supported server has.
		/// </summary>
		static OceanFeature ServerFeature(enumAppFeature feature)
		{
			switch (feature)
			{
				case enumAppFeature.BillingParty:
				case enumAppFeature.Doctor: return OceanFeature.Non_Patient_List;
				case enumAppFeature.Schedule: return OceanFeature.Appointment_Counts_For_Location_And_Date_Range;
				case enumAppFeature.SuperQuestionnaire: return OceanFeature.Super_Questionnaire;
				case enumAppFeature.Aquarium: return OceanFeature.Aquarium;
				case enumAppFeature.Aquarium3: return OceanFeature.Aquarium3;
				case enumAppFeature.AquariumShare: return OceanFeature.Aquarium_Share;
				case enumAppFeature.CareCalls: return OceanFeature.Care_Calls;
				case enumAppFeature.TreatmentCardImageCapture: return OceanFeature.Treatment_Card_Image_Capture;
				case enumAppFeature.CaptureSignature: return OceanFeature.Capture_Signature;
				case enumAppFeature.EntityImages: return OceanFeature.Entity_Images;
				case enumAppFeature.TreatmentCardEnhancements: return OceanFeature.Treatment_Card_Colors;
				case enumAppFeature.TxNotes: return OceanFeature.Treatment_Card_Add_Comment_Entry;
				case enumAppFeature.LastVisit:
				case enumAppFeature.TreatmentCardLastVisit: return OceanFeature.Treatment_Card_Most_Recent;
				case enumAppFeature.ToothChartViewList: return OceanFeature.Tooth_Chart_View_List;
				case enumAppFeature.ChangePassword: return OceanFeature.Authenticate_User_3;
				case enumAppFeature.VoiceCommand: return OceanFeature.Voice_Command;
				case enumAppFeature.PhoneNumbersForPerson: return OceanFeature.PhoneNumbers_For_PersonID2;
				case enumAppFeature.TwoWayQuestionnaire: return OceanFeature.TwoWay_Questionnaire;
				case enumAppFeature.ScanPatientBadge: return OceanFeature.ScanPatientBadge;
				case enumAppFeature.CephTracing: return OceanFeature.Ceph_Tracing;
				case enumAppFeature.PatientComments: return OceanFeature.PatientComments;
				case enumAppFeature.MultiSpecialty: return OceanFeature.MultiSpecialty;
				case enumAppFeature.SigningDocuments: return OceanFeature.SigningDocuments;
				case enumAppFeature.UploadingDocuments: return OceanFeature.UploadingDocuments;
				case enumAppFeature.PatientSignIn: return OceanFeature.PatientSignIn;
				case enumAppFeature.PatientImageCapture: return OceanFeature.PatientImageCapture;
				case enumAppFeature.DoctorHistoryContactsExtraInfo: return OceanFeature.DoctorHistoryContactsExtraInfo;
				case enumAppFeature.UpdateDeviceInfo: return OceanFeature.Update_DeviceInfo;
				case enumAppFeature.PatientSignInFacialRecognition: return OceanFeature.PatientSignInFacialRecognition;
				case enumAppFeature.DirectConnectWebApi: return OceanFeature.DirectConnectApi;
				case enumAppFeature.ChangeEmployeePasswordUnprotected: return OceanFeature.ChangeEmployeePasswordUnprotected;
				case enumAppFeature.PatientGPS: return OceanFeature.LightBarChair;
				case enumAppFeature.SecureMessage: return OceanFeature.SecureMessage;
				default: return OceanFeature.MineVik_Android;
			}
		}

		/// <summary>
		/// The licence point(s) each feature needs. Patients, billing parties and doctors exist in
		/// both products, so either base will do (their pages gate their practice-management and
		/// imaging parts on DMBase and DIBase themselves). Sign-in and server functions (password,
		/// device info, direct connect) are no licensed module.
		/// </summary>
		static bool Licensed(enumAppFeature feature)
		{
			switch (feature)
			{
				case enumAppFeature.DIBase:
				case enumAppFeature.EntityImages:
				case enumAppFeature.CephTracing:
				case enumAppFeature.PatientImageCapture: return HasLicense(enumMisarioLicensePoint.DI_Main);
				case enumAppFeature.MOBase:
				case enumAppFeature.ScanPatientBadge: return HasLicense(enumMisarioLicensePoint.MO_MAIN);
				case enumAppFeature.Patient:
				case enumAppFeature.BillingParty:
				case enumAppFeature.Doctor: return HasLicense(enumMisarioLicensePoint.DM_Main) || HasLicense(enumMisarioLicensePoint.DI_Main);
				case enumAppFeature.Financials: return HasLicense(enumMisarioLicensePoint.DM_Main) && !HasLicense(enumMisarioLicensePoint.DM_NoFinancials);
				case enumAppFeature.SuperQuestionnaire:
				case enumAppFeature.TwoWayQuestionnaire: return HasLicense(enumMisarioLicensePoint.DOMO_QSTN);
				case enumAppFeature.Aquarium:
				case enumAppFeature.Aquarium3:
				case enumAppFeature.AquariumShare: return HasLicense(enumMisarioLicensePoint.DOMO_AQ);
				case enumAppFeature.TreatmentCard:
				case enumAppFeature.TreatmentCardEnhancements:
				case enumAppFeature.TreatmentCardLastVisit:
				case enumAppFeature.TreatmentCardImageCapture:
				case enumAppFeature.ToothChartViewList:
				case enumAppFeature.LastVisit:
				case enumAppFeature.TxNotes: return HasLicense(enumMisarioLicensePoint.DM_TreatmentCard);
				case enumAppFeature.MultiSpecialty: return HasLicense(enumMisarioLicensePoint.DM_MultiSpec);
				case enumAppFeature.DIDocumentOrganizer: return HasLicense(enumMisarioLicensePoint.DI_DOCUMENTORGANIZER);
				case enumAppFeature.SigningDocuments:
				case enumAppFeature.UploadingDocuments: return HasLicense(enumMisarioLicensePoint.DM_Main) || HasLicense(enumMisarioLicensePoint.DI_DOCUMENTORGANIZER);
				case enumAppFeature.PatientGPS: return HasLicense(enumMisarioLicensePoint.DM_LightBar);
				case enumAppFeature.SecureMessage: return HasLicense(enumMisarioLicensePoint.DM_SecureMessaging) || HasLicense(enumMisarioLicensePoint.DM_2WaySms);
				case enumAppFeature.ChangePassword:
				case enumAppFeature.UpdateDeviceInfo:
				case enumAppFeature.DirectConnectWebApi:
				case enumAppFeature.ChangeEmployeePasswordUnprotected: return true;
				default: return HasLicense(enumMisarioLicensePoint.DM_Main);
			}
		}

		/// <summary>
		/// Expiry is judged against the real date, not the demo date.
		/// </summary>
		static bool HasLicense(enumMisarioLicensePoint point)
		{
			return Licensing.HasLicenseFor(_DoliItems, DateTime.Today, point);
		}

		#endregion

		#region Settings

		static IProgram Platform
		{
			get { return DependencyService.Get<IProgram>(); }
		}

		static SettingsManager SettingsStore
		{
			get { return Platform.GetSettingsManager(); }
		}

		public static AppSettings GetAppSettings()
		{
			if (_AppSettings == null)
				_AppSettings = SettingsStore.GetSetting<AppSettings>(AppSettingsKey);
			return _AppSettings;
		}

		public static void SaveAppSettings()
		{
			SettingsStore.SetSetting(AppSettingsKey, GetAppSettings());
		}

		public static void SaveAppSettings(AppSettings settings)
		{
			_AppSettings = settings;
			SaveAppSettings();
		}

		public static void ConvertLegacySettingsIfNeeded()
		{
			Platform.ConvertLegacySettingsIfNeeded();
		}

		public static ImageCaptureSize GetImageCaptureSizeSetting()
		{
			return SettingsStore.GetSetting<ImageCaptureSize>("ImageCaptureSize");
		}

		public static void SetImageCaptureSizeSetting(ImageCaptureSize size)
		{
			SettingsStore.SetSetting("ImageCaptureSize", size);
		}

		public static ImageCaptureQuality GetImageCaptureQualitySetting()
		{
			return SettingsStore.GetSetting<ImageCaptureQuality>("ImageCaptureQuality");
		}

		public static void SetImageCaptureQualitySetting(ImageCaptureQuality quality)
		{
			SettingsStore.SetSetting("ImageCaptureQuality", quality);
		}

		public static bool GetFingerprintEnabledSetting()
		{
			return SettingsStore.GetSetting("FingerprintEnabled", false);
		}

		public static void SetFingerprintEnabledSetting(bool enabled)
		{
			SettingsStore.SetSetting("FingerprintEnabled", enabled);
		}

		/// <summary>
		/// The prefix dialled before a number; empty while the prefix is switched off.
		/// </summary>
		public static string GetPhoneCallPrefixSetting()
		{
			return GetPhoneCallPrefixEnabledSetting() ? GetStoredPhoneCallPrefix() : string.Empty;
		}

		/// <summary>
		/// The prefix as stored, switched on or off: what the settings cell shows and edits.
		/// </summary>
		public static string GetStoredPhoneCallPrefix()
		{
			return SettingsStore.GetSetting("PhoneCallPrefix", string.Empty);
		}

		public static void SetPhoneCallPrefixSetting(string prefix)
		{
			SettingsStore.SetSetting("PhoneCallPrefix", prefix);
		}

		public static bool GetPhoneCallPrefixEnabledSetting()
		{
			return SettingsStore.GetSetting("PhoneCallPrefixEnabled", false);
		}

		public static void SetPhoneCallPrefixEnabledSetting(bool enabled)
		{
			SettingsStore.SetSetting("PhoneCallPrefixEnabled", enabled);
		}

		public static bool GetShownPushNotificationDialogSetting()
		{
			return SettingsStore.GetSetting("ShownPushNotificationDialog", false);
		}

		public static void SetShownPushNotificationDialogSetting(bool shown)
		{
			SettingsStore.SetSetting("ShownPushNotificationDialog", shown);
		}

		public static bool GetShownPreConfirmationDialogSetting()
		{
			return SettingsStore.GetSetting("ShownPreConfirmationDialog", false);
		}

		public static void SetShownPreConfirmationDialogSetting(bool shown)
		{
			SettingsStore.SetSetting("ShownPreConfirmationDialog", shown);
		}

		public static bool GetShowServerListSetting()
		{
			return SettingsStore.GetSetting("ShowServerList", false);
		}

		public static void SetShowServerListSetting(bool show)
		{
			SettingsStore.SetSetting("ShowServerList", show);
		}

		/// <summary>
		/// Minutes before an idle sign-out; ten until set.
		/// </summary>
		public static int GetTimeoutMinuteSetting()
		{
			return SettingsStore.GetSetting("TimeoutMinutes", 10);
		}

		public static void SetTimeoutMinuteSetting(double minutes)
		{
			SettingsStore.SetSetting("TimeoutMinutes", (int)minutes);
		}

		public static bool GetQuestionnaireExitToHomeSetting()
		{
			return SettingsStore.GetSetting("QuestionnaireExitToHome", false);
		}

		public static void SetQuestionnaireExitToHomeSetting(bool exit)
		{
			SettingsStore.SetSetting("QuestionnaireExitToHome", exit);
		}

		public static bool GetQuestionnaireSkipToUnansweredSetting()
		{
			return SettingsStore.GetSetting("QuestionnaireSkipToUnanswered", false);
		}

		public static void SetQuestionnaireSkipToUnansweredSetting(bool skip)
		{
			SettingsStore.SetSetting("QuestionnaireSkipToUnanswered", skip);
		}

		public static int GetPasscodeGracePeriod(PasscodeGracePeriodController.PasscodeGracePeriodType type)
		{
			return SettingsStore.GetSetting("PasscodeGracePeriod" + type, 0);
		}

		public static void SetPasscodeGracePeriod(int seconds, PasscodeGracePeriodController.PasscodeGracePeriodType type)
		{
			SettingsStore.SetSetting("PasscodeGracePeriod" + type, seconds);
		}

		public static bool GetDisableClipboard()
		{
			return SettingsStore.GetSetting("DisableClipboard", false);
		}

		public static ScreenPosition WatermarkPosition
		{
			get { return (ScreenPosition)SettingsStore.GetSetting("WatermarkPosition", 0); }
			set { SettingsStore.SetSetting("WatermarkPosition", (int)value); }
		}

		public static bool PatientImageCaptureFlashEnabled
		{
			get { return SettingsStore.GetSetting("PatientImageCaptureFlashEnabled", false); }
			set { SettingsStore.SetSetting("PatientImageCaptureFlashEnabled", value); }
		}

		public static bool LoggingEnabled
		{
			get { return SettingsStore.GetSetting("LoggingEnabled", false); }
			set { SettingsStore.SetSetting("LoggingEnabled", value); }
		}

		public static bool LoggingVisible { get; set; }

		public static bool DemoDateEnabled
		{
			get { return SettingsStore.GetSetting("DemoDateEnabled", false); }
			set { SettingsStore.SetSetting("DemoDateEnabled", value); }
		}

		/// <summary>
		/// The active server's demo date, stored with the server.
		/// </summary>
		public static DateTime DemoDate
		{
			get { return GetActiveServer() != null ? GetActiveServer().DemoDate : default(DateTime); }
			set
			{
				GetActiveServer().DemoDate = value;
				SaveAppSettings();
			}
		}

		/// <summary>
		/// Today's date, or the demo date while that is switched on; callers add the time of day.
		/// </summary>
		public static DateTime DateNow
		{
			get { return DemoDateEnabled ? DemoDate.Date : DateTime.Today; }
		}

		/// <summary>
		/// A line of server text in the app's language: the string resource of that name, else the
		/// text as it came.
		/// </summary>
		public static string LineTranslator(string line)
		{
			return string.IsNullOrEmpty(line) ? line : Resources.Strings.ResourceManager.GetString(line, Resources.Strings.Culture) ?? line;
		}

		#endregion

		#region Passcode

		/// <summary>
		/// The passcode belongs to the signed-in user, or before sign-in to the server's last one.
		/// </summary>
		static string PasscodeUser
		{
			get { return !string.IsNullOrEmpty(Security.AuthenticatedUsername) ? Security.AuthenticatedUsername : GetActiveServer().LastUserAuthenticated; }
		}

		static string PasscodeKey(string user)
		{
			return "Passcode" + GetActiveServer().ServerID + (user ?? string.Empty).ToUpper();
		}

		public static Passcode GetPasscode()
		{
			Passcode passcode = SettingsStore.GetSetting<Passcode>(PasscodeKey(PasscodeUser));
			return string.IsNullOrEmpty(passcode.Code) ? null : passcode;
		}

		/// <summary>
		/// The stored passcode if the digits match it, else null.
		/// </summary>
		public static Passcode GetPasscode(string code)
		{
			Passcode passcode = GetPasscode();
			return passcode != null && passcode.Code == code ? passcode : null;
		}

		public static bool PasscodeExists()
		{
			return GetPasscode() != null;
		}

		/// <summary>
		/// Stores the digits with the signed-in user's password as it was sent (encrypted).
		/// </summary>
		public static void SavePasscode(string code)
		{
			SavePasscode(Security.AuthenticatedUsername, Security.AuthenticatedPassword, code);
		}

		public static void SavePasscode(string userName, string password, string code)
		{
			SettingsStore.SetSetting(PasscodeKey(userName), new Passcode { Username = userName, Password = password, Code = code });
		}

		/// <summary>
		/// After a sign-in with a password that differs from the one kept with the passcode (it was
		/// changed), the passcode keeps the new one.
		/// </summary>
		public static void UpdatePasswordStoredWithPasscodeIfNecessary()
		{
			Passcode passcode = GetPasscode();
			if (passcode != null && !string.IsNullOrEmpty(Security.AuthenticatedPassword) && passcode.Password != Security.AuthenticatedPassword)
				SavePasscode(passcode.Username, Security.AuthenticatedPassword, passcode.Code);
		}

		public static string GetPasswordForLegacyPasscode(string serverName, string userName, string passcode)
		{
			return Platform.LegacyPasscodeExists(serverName, userName) ? Platform.GetPasswordForLegacyPasscode(serverName, userName, passcode) : null;
		}

		#endregion
	}
}
