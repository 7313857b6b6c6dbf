/*
 * Describes one configured server connection and turns it into the URI the client calls. The
 * connection type, the DirectConnectWebApi flag and the form of CustomerID together choose the
 * route. Standard servers use plain HTTP to Address:Port. Cloud servers use HTTPS, either directly
 * to Address:Port or through an Azure Service Bus host named by one of two namespace fields, with
 * the customer ID as the path. GetUri, GetCloudWebApiUri, GetRootPath and ToString all apply this
 * same decision, and ReadXml and WriteXml keep the settings as attributes of a single element.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Runtime.Serialization;

using MineVik.Utility;
using MineVik.DataModel.Core.Settings;
using Xamarin.Forms;
using System.ComponentModel;

namespace MineVik.DataModel.Settings{
	[DataContract]
	public class Server : IXmlSerializable, INotifyPropertyChanged{
		#region INotifyPropertyChanged
		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string propertyName)	{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		#endregion

		/// <summary>
		/// Instance fields used as the first label of the Service Bus host name. GetUri uses
		/// AZURE_NAMESPACE for session servers; GetUri and GetCloudWebApiUri use
		/// AZURE_WEBAPI_NAMESPACE for other routed cloud servers.
		/// </summary>
		public	string						AZURE_NAMESPACE					= "your-relay-namespace";
		public	string						AZURE_WEBAPI_NAMESPACE			= "your-webapi-namespace";

		private string						_ServerID						= string.Empty;
		private	string						_Name							= string.Empty;
		private string						_Address						= string.Empty;
		/// <summary>
		/// Default port for new servers; it is used only for non-cloud and direct cloud
		/// connections.
		/// </summary>
		private	int							_Port							= 8085;
		private	string						_ClientID						= string.Empty;
		private	string						_ActivationKey					= string.Empty;
		private	ServerConnectionType		_ConnectionType;
		private DateTime					_DemoDate						= DateTime.Now;
		private	string						_LastUserAuthenticated			= string.Empty;
		private	string						_LastVersionRan					= string.Empty;
		private	string						_CustomerID						= string.Empty;
		private	Color						_Color;
		private bool						_DirectConnectWebApi;

		/// <summary>
		/// Every new instance gets a fresh ServerID; ReadXml replaces it with the stored one when
		/// present.
		/// </summary>
		public	Server() : base(){
			//create a server unique ID.
			_ServerID = DataHelpers.GenGUID();
		}

		/// <summary>
		/// Marked XmlIgnore, yet still written and read by WriteXml and ReadXml, because an
		/// IXmlSerializable type's own methods take the place of these member attributes.
		/// </summary>
		[XmlIgnoreAttribute]
		public bool							DirectConnectWebApi					{	get{ return ( _DirectConnectWebApi );	}
																					set{ _DirectConnectWebApi = value;		}	}

		[XmlAttributeAttribute]
		public	string						CustomerID							{	get{	return ( _CustomerID );	}
																					set{	_CustomerID = value;	}	}
		[XmlAttributeAttribute]
		public	ServerConnectionType		ConnectionType						{	get{ return ( _ConnectionType );	}
																					set{ _ConnectionType = value;		}	}
		[XmlAttributeAttribute]
		public	string						LastUserAuthenticated				{	get{ return ( _LastUserAuthenticated );	}
																					set{ _LastUserAuthenticated = value;	}	}
		[XmlIgnoreAttribute]
		public	bool						IsDemoServer						{	get{ return ( _Address.ToUpper().Trim() == "DEMO.LANRIRIX.COM" ); } }
		/// <summary>
		/// True when DirectConnectWebApi is off and the server is either standard or cloud with a
		/// CustomerID of exactly 12 characters once dashes are removed. Cloud with "ABCD-EFGH-IJKL"
		/// strips to 12 characters and counts as a session server; Cloud with "ABC" or an empty ID
		/// does not.
		/// </summary>
		[XmlIgnoreAttribute]
		public	bool						IsSessionServer						{	get{	return ( DirectConnectWebApi == false && ( ConnectionType == ServerConnectionType.Standard || ( ConnectionType == ServerConnectionType.Cloud && !string.IsNullOrEmpty( CustomerID ) && CustomerID.Replace("-", "").Length == 12 ) ) );	} }

		[XmlAttributeAttribute]
		public	DateTime					DemoDate							{	get{	return ( _DemoDate );	}
																					set{	_DemoDate = value;	}	}
		[XmlAttributeAttribute]
		public	string						ServerID							{	get{ return ( _ServerID );	}
																					set{ _ServerID = value;	}	}
		[XmlAttributeAttribute]
		public	string						Name								{	get{ return ( _Name );	}
																					// Name is the only property that raises
																					// PropertyChanged; changes to the others are not
																					// announced.
																					set{ _Name = value; OnPropertyChanged("Name"); }	}
		[XmlAttributeAttribute]
		public	string						ClientID							{	get{ return ( _ClientID );	}
																					set{ _ClientID = value;	}	}
		[XmlAttributeAttribute]
		public	string						ActivationKey						{	get{ return ( _ActivationKey.Replace("-", string.Empty) );	}
																					set{ _ActivationKey = value;		}	}
		[XmlAttributeAttribute]
		public string						Address								{	get{	return ( _Address );	}
																					set{	_Address = value;	}	}
		[XmlAttributeAttribute]
		public int							Port								{	get{	return ( _Port );	}
																					set{	_Port = value;	}	}
		[XmlAttributeAttribute]
		public	string						LastVersionRan						{	get{	return ( _LastVersionRan );	}
																					set{	_LastVersionRan = value;	}	}

		[XmlAttributeAttribute]																	
		public	Color						ServerColor							{   get{	return ( _Color );	}
																					set{	_Color = value;		}	}

		/// <summary>
		/// Starts with Name, or empty, and appends " [Address:Port]" for standard or direct cloud
		/// servers. Name "Office", Address "host" and Port 8085 give "Office [host:8085]", while a
		/// routed cloud server shows only "Office".
		/// </summary>
		public override string ToString(){
			string					Display = string.Empty;

			if ( !string.IsNullOrEmpty( _Name ) )
				Display = _Name;

			if ( ConnectionType == ServerConnectionType.Standard || ( ConnectionType == ServerConnectionType.Cloud && DirectConnectWebApi == true ) )
			    Display = Display + " [" + _Address + ":" + _Port.ToString() + "]";

			return ( Display );
		}


		/// <summary>
		/// Builds a Service Bus address only for cloud servers that are not session servers; in
		/// every other case it returns an empty string. The host uses AZURE_WEBAPI_NAMESPACE, the
		/// path is the upper-cased, dash-free CustomerID, and no port is set. If building throws,
		/// the exception goes to ExceptionHandler and the empty string is still returned.
		/// </summary>
		public string GetCloudWebApiUri(){
			string			CloudUri = string.Empty;

			try{
				if ( ConnectionType == ServerConnectionType.Cloud && IsSessionServer != true ){
					UriBuilder			Builder = new UriBuilder();

					Builder.Scheme				= PclExtensions.UriSchemeHttps;
					Builder.Host				= string.Format( "{0}.servicebus.windows.net", AZURE_WEBAPI_NAMESPACE );
					Builder.Path				= string.Format( "{0}", CustomerID.Replace("-", string.Empty).ToUpper().Trim() );

					CloudUri					= Builder.Uri.ToString();
				}
			}catch ( Exception Excep ){
				ExceptionHandler.HandleException( Excep, true );
			}
			return ( CloudUri );
		}


		/// <summary>
		/// Any non-cloud type gives http to Address:Port under the fixed service folder. Cloud
		/// gives https: to Address:Port when DirectConnectWebApi is on, otherwise to the relay
		/// namespace host for session servers or the web API namespace host for the rest. The path
		/// comes from GetRootPath. If a step throws, the exception goes to ExceptionHandler and the
		/// partly filled builder's URI is still returned.
		/// </summary>
		public Uri	GetUri(){
			UriBuilder			Builder = new UriBuilder();
			try{
				if ( ConnectionType == ServerConnectionType.Cloud ){
					Builder.Scheme				= PclExtensions.UriSchemeHttps;
					if ( DirectConnectWebApi == true ){
						Builder.Host			= _Address;
						Builder.Port			= _Port;
					}else if ( IsSessionServer == true )
						Builder.Host				= string.Format( "{0}.servicebus.windows.net",	AZURE_NAMESPACE );
					else
						Builder.Host				= string.Format( "{0}.servicebus.windows.net", AZURE_WEBAPI_NAMESPACE );
				}else{
					Builder.Scheme			= PclExtensions.UriSchemeHttp;
					Builder.Host			= _Address;
					Builder.Port			= _Port;
				}
				Builder.Path				= GetRootPath();
			}catch ( Exception Excep ){
				ExceptionHandler.HandleException( Excep, true );
			}
			return ( Builder.Uri );
		}

		/// <summary>
		/// Gets the root path for the server.  None if connecting directly...
		/// </summary>
		/// <returns>The root path.</returns>
		public string GetRootPath(){
			string			RootPath = string.Empty;
			try{
				// Cloud with DirectConnectWebApi on gives an empty path. Other cloud servers route
				// by CustomerID with dashes removed and upper-cased, so "ab-12" becomes "AB12".
				// Every non-cloud type uses the fixed service folder.
				if ( _ConnectionType == ServerConnectionType.Cloud ){
					//do not route when using DirectConnect
					if ( DirectConnectWebApi != true )
						RootPath = string.Format( "{0}", CustomerID.Replace("-", string.Empty).ToUpper().Trim() );	
				}else
					RootPath = "MineVikWebServices";
			}catch ( Exception Excep ){
				ExceptionHandler.HandleException( Excep, true );
			}
			return ( RootPath );
		}

		#region IXmlSerializable Members
		public System.Xml.Schema.XmlSchema GetSchema(){
			return ( null );
		}
		
		/// <summary>
		/// Reads the current element's attributes in a fixed order. If a helper throws, the fields
		/// already read keep their new values and the rest keep their old ones.
		/// </summary>
		public void ReadXml(System.Xml.XmlReader reader){
			try{
				_ServerID				= SerializationHelpers.GetAttributeStr( 		"ServerID", 			reader );
				// A record with no ServerID gets a new GUID, so every loaded server still has an
				// identifier.
				if(string.IsNullOrEmpty(_ServerID)){
					_ServerID = DataHelpers.GenGUID();
				}
				_Name					= SerializationHelpers.GetAttributeStr( 		"Name", 				reader );
				_Address				= SerializationHelpers.GetAttributeStr( 		"Address", 				reader );
				_Port					= SerializationHelpers.GetAttributeInt( 		"Port", 				reader );
				_ClientID				= SerializationHelpers.GetAttributeStr( 		"ClientID", 			reader );
				_ActivationKey			= SerializationHelpers.GetAttributeStr( 		"ActivationKey", 		reader );
				_DemoDate				= SerializationHelpers.GetAttributeDate( 		"DemoDate", 			reader );
				_LastUserAuthenticated	= SerializationHelpers.GetAttributeStr( 		"LastUserAuthenticated",reader );
				_LastVersionRan			= SerializationHelpers.GetAttributeStr(			"LastVersionRan",		reader );
				// Stored as the enum's integer value, matching what WriteXml writes.
				_ConnectionType			= (ServerConnectionType)SerializationHelpers.GetAttributeInt( "ConnectionType", 	reader );
				_CustomerID				= SerializationHelpers.GetAttributeStr( 		"CustomerID", 			reader );
				_DirectConnectWebApi	= SerializationHelpers.GetAttributeBool( 		"DirectConnectWebApi", 	reader );
			}catch ( Exception Excep ){
				ExceptionHandler.HandleException( Excep, true );
			}
		}
		
		/// <summary>
		/// Writes every setting except ServerColor as attributes of the element the caller opened.
		/// DemoDate goes through a UTC string helper, and ConnectionType is written as its integer.
		/// </summary>
		public void WriteXml(System.Xml.XmlWriter writer){
			try{
				writer.WriteAttributeString( "ServerID", _ServerID );
				writer.WriteAttributeString( "Name", _Name );	
				writer.WriteAttributeString( "Address", _Address );
				writer.WriteAttributeString( "Port", _Port.ToString() );
				writer.WriteAttributeString( "ClientID", _ClientID );
				writer.WriteAttributeString( "ActivationKey", _ActivationKey );
				writer.WriteAttributeString( "DemoDate", DataHelpers.ToUTCTimeStringNoOffset( _DemoDate ) );
				writer.WriteAttributeString( "LastUserAuthenticated", _LastUserAuthenticated );	
				writer.WriteAttributeString( "LastVersionRan", _LastVersionRan );
				writer.WriteAttributeString( "ConnectionType", ((int)_ConnectionType).ToString() );
				writer.WriteAttributeString( "CustomerID", _CustomerID );
				writer.WriteAttributeString( "DirectConnectWebApi", _DirectConnectWebApi.ToString() );
			}catch ( Exception Excep){
				ExceptionHandler.HandleException( Excep, true );
			}
		}
		#endregion
	}
}
