/*
 * Pairs an ID with display text and handles its own XML, storing both as attributes of a
 * RecentItem element.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Runtime.Serialization;

using MineVik.Utility;

namespace MineVik.DataModel.Settings{
	[DataContract]
	public class RecentItem : IXmlSerializable{
		private string					_ID = string.Empty;
		[XmlAttributeAttribute]
		public	string					ID								{	get{	return ( _ID );		}
																			set{	_ID = value;		}	}

		private string					_Text = string.Empty;
		[XmlAttributeAttribute]
		public	string					Text							{	get{	return ( _Text );	}
																			set{	_Text = value;		}	}


		#region IXmlSerializable Members
		public System.Xml.Schema.XmlSchema GetSchema(){
			return ( null );
		}
		
		public void ReadXml(System.Xml.XmlReader reader){
			try {	   
				// Acts only when the next content node is an element named RecentItem.
				// GetAttribute gives null for a missing attribute, so ID or Text can end up null
				// rather than empty.
				if ( reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == "RecentItem" ){
					_ID								= reader.GetAttribute( "ID");
					_Text							= reader.GetAttribute( "Text" );

					// Steps past the start tag, which suits the self-closing element that WriteXml
					// produces.
					reader.Read();
				}//if...
			}catch ( Exception Excep ){
				ExceptionHandler.HandleException( Excep, true );
			}
		}
		
		/// <summary>
		/// Writes attributes only; the enclosing element is opened and closed by the caller.
		/// </summary>
		public void WriteXml(System.Xml.XmlWriter writer){
			try {
				writer.WriteAttributeString( "ID", _ID );	
				writer.WriteAttributeString( "Text", _Text );	

			}catch ( Exception Excep){
				ExceptionHandler.HandleException( Excep, true );
			}
		}

		#endregion


		public	RecentItem() : base(){}
		public	RecentItem( string id, string text ) : this(){
			_ID		= id;
			_Text	= text;
		}
	}
}
