/*
 * Gathers the string tokens used for app commands, query keys and values, page names and timing,
 * plus one shared instance that holds the server base address. Callers get that instance from
 * GetPatientApp, set ServerAddress, and then read the page addresses. Each page address is built
 * by plain concatenation of ServerAddress and a fixed relative path. The tokens are public static
 * fields rather than constants, so any code can reassign them, and every later reader sees the
 * change.
 */
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Runtime.Serialization;

using MineVik.Utility;

namespace MineVik.DataModel.Settings{
	[DataContract]
	public class PatientApp{
		#region const's
		//ANDROID
		public static string				DEFAULT_SERVER_ADDRESS					= "https://myortho.lanririx.com/";
		public static string				LAUNCHPAD_EXTENSION						= "secure/launchpad.aspx";
		public static string				MYORTHO_LINK							= "myorthodontist://";

		//COMMANDS
		public static string				NEW_WINDOW								= "openInNewWindow=true";
		public static string				AQUARIUM_CONTENT						= "aquariumContent=true";
		public static string				WATERMARK_NAME							= "watermarkName=";
		public static string				CALENDAR_ENTRY							= "GenerateFile.aspx";

		public static string				APP_COMMAND								= "app://";
		//PASSCODE
		public static string				COMMAND_PASSCODE						= "passcode?";
		public static	string				COMMAND_UPDATE							= "update/";
		public static	string				COMMAND_SET_SERVER						= "server/";
		public static	string				COMMAND_USERNAME_AND_PASSWORD_ENTERED	= "usernameAndPasswordEntered/";
		public static	string				COMMAND_USER_LOGGED_IN					= "userLoggedIn/";
		public static	string				COMMAND_QR								= "qr/";
		public static	string				COMMAND_IMAGE_SHARE						= "imageshare/";


		//Update page
		public static	string				SET_SERVER_ADDRESS						= "address";
		public static	string				COMMAND_VARS							= "vars?";
		public static	string				UPDATE_ADDRESS							= "address";
		public static	string				UPDATE_BUTTON							= "button";
		public static	string				UPDATE_TITLE							= "title";
		public static	string				UPDATE_MESSAGE							= "message";
		public static	string				UAPE_USERNAME							= "username";
		public static	string				UAPE_PASSWORD							= "password";

		//Passcode	entry
		public static	string				PASSCODE_ENTRY_TYPE						= "entryType";
		public static	string				PASSCODE_ENTRY_STATUS					= "entryStatus";
		public static	string				PASSCODE_ENTRY_ATTEMPT					= "entryAttempt";
		public static	string				PASSCODE_ENTERED						= "passcode";

		public static	string				PASSCODE_ENTRY_TYPE_ENTER				= "enter";
		public static	string				PASSCODE_ENTRY_TYPE_CREATE				= "create";
		public static	string				PASSCODE_ENTRY_STATUS_ENTERED			= "entered";
		public static	string				PASSCODE_ENTRY_STATUS_CANCELED			= "canceled";

		//QR
		public static	string				QR_ADDRESS								= "address";
		public static	string				QR_TYPE									= "type";

		public static	string				QR_TYPE_CREATE_ACCOUNT					= "createAcct";
		public static	string				QR_TYPE_GENERAL							= "general";

		public static	string				IMAGE_SHARE_ADDRESS						= "address";

		//LOGGED IN
		public static	string				ANDROID_LOGGED_IN						= "getFutureAppointmentCount.js";
		public static	string				LOGGED_IN								= "Main.aspx";
		public static	string				USERNAME								= "username";
		public static	string				PASSWORD								= "password";

		public static	int					LOGOUT_TIME								= 600000;	//10 minutes

		#endregion //const's


		#region Singleton
		/// <summary>
		/// Filled lazily by GetPatientApp; it stays null until the first call.
		/// </summary>
		private static PatientApp			_PatientAppSingleton;
		/// <summary>
		/// Protected, so code outside the class and its subclasses cannot make extra instances;
		/// only GetPatientApp and derived classes call it. ServerAddress starts empty, so until it
		/// is set each page address is just its relative path.
		/// </summary>
		protected PatientApp(){
			_ServerAddress			= string.Empty;
		}

		/// <summary>
		/// The first call creates the instance, and every later call returns that same object.
		/// </summary>
		public static PatientApp GetPatientApp(){
			if ( _PatientAppSingleton == null ){
				//Create the singleton if necessary
				_PatientAppSingleton = new PatientApp();
			}
			return _PatientAppSingleton;
		}
		#endregion Singleton


		#region Properties
		/// <summary>
		/// Base prefixed to every page address below; it must end in "/" because the relative paths
		/// are appended with no separator. A base ending in "/" plus "secure/bay/Main.aspx" gives a
		/// well-formed address, while a base without the slash runs the host straight into
		/// "secure".
		/// </summary>
		private string					_ServerAddress;
		[XmlAttributeAttribute]
		public		string				ServerAddress	{	get{	return ( _ServerAddress	);	}
																set{	_ServerAddress = value;	}	}

		public		string				LoginAddress	{	get{	return ( _ServerAddress + "secure/loginmobile.aspx" );	}	}
		/// <summary>
		/// The query after "?" is the bare word from PASSCODE_ENTRY_TYPE_ENTER, not a key=value
		/// pair; CreatePasscodeAddress differs only in using the create word.
		/// </summary>
		public		string				EnterPasscodeAddress	{ get{	return ( _ServerAddress + "secure/PasscodeEntry.aspx?" + PASSCODE_ENTRY_TYPE_ENTER );	}	}
		public		string				CreatePasscodeAddress	{ get{	return ( _ServerAddress + "secure/PasscodeEntry.aspx?" + PASSCODE_ENTRY_TYPE_CREATE );	}	}
		/// <summary>
		/// Members start at 1, so this enum's default value 0 matches no named member.
		/// </summary>
		public	enum	enumQAServerLaunchType{
			Launchpad				= 1,
			Login					= 2,
			Direct					= 3
		}
		public		string				MainAddress		{	get{	return ( _ServerAddress + "secure/bay/Main.aspx" );	}	}
		public		string				MyMediaAddress	{	get{	return ( _ServerAddress + "secure/bay/AquariumVideo.aspx" );	}	}

		#endregion // Properties
	}
}
