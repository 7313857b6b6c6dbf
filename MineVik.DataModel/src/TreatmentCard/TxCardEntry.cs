/*
 * Carries one treatment-card entry (type, patient, employee, layout, comment and field values) and
 * reads and writes its own XML. The single values go in attributes, and the field values sit in a
 * FieldValues child holding one TxCardFieldValue element each. WriteXml produces that shape and
 * ReadXml expects it, relying on TxCardFieldValue.ReadXml leaving the reader on its element.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Collections.Generic;
using System.Runtime.Serialization;

using Newtonsoft.Json;

using MineVik.Utility;
using MineVik.DataModel.Core.TreatmentCard;

namespace MineVik.DataModel.TreatmentCard{
	[DataContract]
	[XmlRoot( Namespace="http://www.lanririx.com" )]
	public class TxCardEntry : IXmlSerializable {
		[XmlAttribute, JsonProperty( "EntryType" )]
		public enumTxCardEntryType	EntryType		{	get; set;	}
		[XmlAttribute, JsonProperty( "PatientID" )]
		public string				PatientID		{	get; set;	}
		[XmlAttribute, JsonProperty( "EmployeeID" )]
		public string				EmployeeID		{	get; set;	}
		[XmlAttribute, JsonProperty( "LayoutID" )]
		public string				LayoutID		{	get; set;	}
		[XmlAttribute, JsonProperty( "Comment" )]
		public string				Comment			{	get; set;	}
		[XmlAttribute, JsonProperty( "FieldValues" )]
		public	TxCardFieldValue[]	FieldValues		{	get; set;	}


		#region IXmlSerializable Members
		public System.Xml.Schema.XmlSchema GetSchema(){
			return ( null );
		}
		
		public void ReadXml(System.Xml.XmlReader reader){
			try {	   
				reader.MoveToContent();
				// Taken before Read moves on, because a self-closing tag has no end tag for
				// ReadEndElement to consume.
				bool isEmptyEntry				= reader.IsEmptyElement;

				// Parsed from an integer. A missing or non-numeric attribute throws, the exception
				// goes to ExceptionHandler, and FieldValues is left unset.
				EntryType						= (enumTxCardEntryType)int.Parse( reader.GetAttribute( "EntryType" ) );
				PatientID						= reader.GetAttribute( "PatientID" );
				EmployeeID						= reader.GetAttribute( "EmployeeID" );
				LayoutID						= reader.GetAttribute( "LayoutID" );
				Comment							= reader.GetAttribute( "Comment" );
				List<TxCardFieldValue> elements = new List<TxCardFieldValue>();

				reader.Read();

				// When FieldValues is absent the list stays empty, so FieldValues becomes a
				// zero-length array rather than null.
				if ( !isEmptyEntry && reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == "FieldValues" ){
					bool isEmptyFieldValues		= reader.IsEmptyElement;
					reader.Read();

					// Each pass reads one value element. The child's ReadXml reads only
					// attributes, so the Read at the end of the loop is what moves on to the next
					// sibling.
					while ( reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == "TxCardFieldValue" ){
						TxCardFieldValue	TxCardFieldValue = new TxCardFieldValue();

						TxCardFieldValue.ReadXml( reader );
						elements.Add( TxCardFieldValue );
						
						reader.Read();
					}//while...
					// Closes FieldValues only when it had a separate end tag.
					if ( !isEmptyFieldValues ){
						reader.ReadEndElement();
					}//if...
				}//if...
				FieldValues						= elements.ToArray();
				if ( !isEmptyEntry ){
					reader.ReadEndElement();
				}//if...
			}catch ( Exception Excep ){
				ExceptionHandler.HandleException( Excep, true );
			}
		}
		
		public void WriteXml(System.Xml.XmlWriter writer){
			try {
				writer.WriteAttributeString( "EntryType", ( (int)EntryType).ToString() );
				writer.WriteAttributeString( "PatientID", PatientID );
				writer.WriteAttributeString( "EmployeeID", EmployeeID );
				writer.WriteAttributeString( "LayoutID", LayoutID );
				writer.WriteAttributeString( "Comment", Comment );

				// FieldValues is written even when there are no values, so a reader always finds
				// it.
				writer.WriteStartElement( "FieldValues" );

				if ( FieldValues != null ){
					foreach ( TxCardFieldValue Element in FieldValues ){
						// XmlSerializer names each element after the type, TxCardFieldValue, which
						// matches the name ReadXml loops on. ReadXml checks only the local name,
						// so the namespace from XmlRoot does not affect reading.
						XmlSerializer		TxCardFieldValueSerializer = new System.Xml.Serialization.XmlSerializer( Element.GetType() );
						XmlSerializerNamespaces  ns2 = new XmlSerializerNamespaces();
						
						TxCardFieldValueSerializer.Serialize( writer, Element, ns2 );
					}//foreach...
				}//if...
				writer.WriteEndElement();
			}catch ( Exception Excep){
				ExceptionHandler.HandleException( Excep, true );
			}
		}
		#endregion
	}
}
