/*
 * Holds one field's ID and value for a treatment-card entry, and reads and writes them as two
 * attributes of its element.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Runtime.Serialization;
using Newtonsoft.Json;

using MineVik.Utility;

namespace MineVik.DataModel.TreatmentCard{
	[DataContract]
	[XmlRoot( Namespace="http://www.lanririx.com" )]
	public class TxCardFieldValue : IXmlSerializable {
		[XmlAttributeAttribute, JsonProperty( "FieldID" )]
		public	string	FieldID	{	get; set;	}
		[XmlAttributeAttribute, JsonProperty( "Value" )]
		public	string	Value	{	get; set;	}
	
		#region IXmlSerializable Members

		public System.Xml.Schema.XmlSchema GetSchema(){
			return ( null );
		}

		
		/// <summary>
		/// Moves to the element and reads its attributes but does not advance past it, so the
		/// caller must call Read afterwards, as TxCardEntry.ReadXml does. Missing attributes yield
		/// null.
		/// </summary>
		public void ReadXml(System.Xml.XmlReader reader){
			try {
				reader.MoveToContent();

				FieldID						= reader.GetAttribute( "FieldID" );
				Value						= reader.GetAttribute( "Value" );
			}catch ( Exception Excep ){
				ExceptionHandler.HandleException( Excep, true );
			}
		}
		
		/// <summary>
		/// Writes attributes only; the element itself is opened and closed by the caller or by
		/// XmlSerializer.
		/// </summary>
		public void WriteXml(System.Xml.XmlWriter writer){
			try {
				writer.WriteAttributeString( "FieldID", FieldID );
				writer.WriteAttributeString( "Value", Value );
			}catch ( Exception Excep ){
				ExceptionHandler.HandleException( Excep, true );
			}
		}
		#endregion
	}
}
