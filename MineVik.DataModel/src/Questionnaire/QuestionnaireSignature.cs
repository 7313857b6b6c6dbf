using MineVik.Utility;
using Newtonsoft.Json;
using System;
using System.Xml.Schema;
using System.Xml.Serialization;
using XmlReader = System.Xml.XmlReader;
using XmlWriter = System.Xml.XmlWriter;

namespace MineVik.DataModel.Questionnaire
{
  /// <summary>
  /// Holds signatures for questionnaires.
  /// </summary>
  public class QuestionnaireSignature : IXmlSerializable
  { 
    /// <summary>
    /// The identifier.
    /// </summary>
    /// <value>The identifier.</value>
    [XmlAttribute()]
    [JsonProperty("ID")]
    public string ID { get; set; }

    /// <summary>
    /// JSON and XML serialize
    /// Gets or sets the signature date.
    /// </summary>
    /// <value>The date signed.</value>
    [XmlAttribute()]
    [JsonProperty("SignatureDate")]
    public DateTime SignatureDate { get; set;  }

    /// <summary>
    /// JSON and XML serialize
    /// Gets or sets the record id of the signed record.
    /// </summary>
    /// <value>The record id.</value>
    [XmlAttribute()]
    [JsonProperty("RecordID")]
    public string RecordID { get; set; }
    /// <summary>
    /// JSON
    /// gets/sets the signature bytes
    /// </summary>
    /// <value>The signature bytes.</value>
    [JsonProperty("SignatureBytes")]
    public byte[] SignatureBytes { get; set; }
    /// <summary>
    /// JSON and XML serialize
    /// The signature as a string.
    /// </summary>
    /// <value>The signature.</value>
    [XmlAttribute()]
    [JsonProperty("Signature")]
    public string Signature { get; set; }

    /// <summary>
    /// XML and JSON serialize
    /// 
    /// Note field used by the signer.
    /// </summary>
    /// <value>The note.</value>
    [XmlAttribute()]
    [JsonProperty("Note")]
    public string Note { get; set; }
    /// <summary>
    /// XML and JSON serialize
    /// Gets or sets the type of the signer.
    /// </summary>
    /// <value>The type of the signer.</value>
    [XmlAttribute()]
    [JsonProperty("SignerType")]
    public eSignatureType SignerType { get; set; }

    /// <summary>
    /// XML and JSON
    /// Gets or sets the patient questionnaire i.d.
    /// </summary>
    /// <value>The patient questionnaire i.d.</value>
    [XmlAttribute()]
    [JsonProperty("PatientQuestionnaireID")]
    public string PatientQuestionnaireID { get; set; }

    /// <summary>
    /// XML and JSON serialize
    /// Gets or sets a value indicating whether this <see cref="T:MineVik.DataModel.Questionnaire.QuestionnaireSignature"/> is deleted.
    /// </summary>
    /// <value><c>true</c> if deleted; otherwise, <c>false</c>.</value>
    [XmlAttribute()]
    [JsonProperty("Deleted")]
    public bool Deleted { get; set; } = false;

    #region constructors
    public QuestionnaireSignature() { }
    
    #endregion

    #region IXmlSerializable
    public XmlSchema GetSchema()
    {
        return null;
    }

    /// <summary>
    /// Reading from XML is a no-op, so a signature is only ever written as XML and never read back
    /// from it.
    /// </summary>
    public void ReadXml(XmlReader reader)
    {
    }

    /// <summary>
    /// Writes the signature attributes and the raw signature content.
    /// </summary>
    /// <param name="writer">Writer.</param>
    public void WriteXml(XmlWriter writer)
    {
      try
      {
        writer.WriteAttributeString("ID", ID);
        writer.WriteAttributeString("SignatureDate", DataHelpers.ToUTCTimeStringNoOffset(SignatureDate));
        writer.WriteAttributeString("RecordID", RecordID);
        writer.WriteAttributeString("Note", Note);
        string s;
        // SignerType is written with fixed names instead of the enum's ToString, so the output is
        // independent of the enum member spellings; any value not listed is written as an empty
        // string.
        switch (this.SignerType)
        {
          case eSignatureType.Othodontist_Signature:
            s = "Orthodontist";
            break;
          case eSignatureType.Employee_Signature:
            s = "Employee";
            break;
          case eSignatureType.Patient_Signature:
            s = "Patient";
            break;
          case eSignatureType.Billing_Party_Signature:
            s = "Billing_Party";
            break;
          default:
            s = string.Empty;
            break;
        }
        writer.WriteAttributeString("SignerType", s);
        writer.WriteAttributeString("PatientQuestionnaireID", PatientQuestionnaireID);
        writer.WriteAttributeString("Deleted", Deleted.ToString());
        // The element is named SignatureBytes but holds the Signature string, written raw without
        // escaping. SignatureBytes itself is never written to XML.
        writer.WriteStartElement("SignatureBytes");
        writer.WriteRaw(Signature);
        writer.WriteEndElement();
      }
      catch (Exception err)
      {
        ExceptionHandler.HandleException(err, true);
      }
    }
    #endregion
  }
}
