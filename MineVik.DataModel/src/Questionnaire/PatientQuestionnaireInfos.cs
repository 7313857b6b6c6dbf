/*
 * Reads the PatientQuestionnaireInfo records for one patient from XML and sorts each into
 * completed or partially completed by whether its DateLocked is set. ReadXml loads the current
 * element, deserializes every PatientQuestionnaireInfo descendant, and fills three lists that it
 * creates fresh on each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Xml;
using MineVik.Utility;
using System.Xml.Schema;
using System.Xml.Linq;

namespace MineVik.DataModel.Questionnaire
{
    public class PatientQuestionnaireInfos : IXmlSerializable
    {
        #region constructors
        /// <summary>
        /// The three lists stay null until ReadXml runs.
        /// </summary>
        public PatientQuestionnaireInfos() { }
        public PatientQuestionnaireInfos(string patientID)
        {
            PatientID = patientID;
        }
        #endregion

        #region properties
        [XmlAttribute()]
        public string PatientID { get; set; }

        [XmlAttribute()]
        public List<PatientQuestionnaireInfo> Infos { get; set; }

        [XmlAttribute()]
        public List<PatientQuestionnaireInfo> PartiallyCompletedInfos { get; set; }

        [XmlAttribute()]
        public List<PatientQuestionnaireInfo> CompletedInfos { get; set; }
        #endregion

        #region IXmlSerializable
        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {            
            try
            {

                // Descendants matches the local name with no namespace, unlike the namespaced
                // lookup for answers in PatientQuestionnaire.
                List<XElement> infos = ((XNode.ReadFrom(reader) as XElement)
                                             .Descendants("PatientQuestionnaireInfo")).ToList();
                Infos = new List<PatientQuestionnaireInfo>();
                PartiallyCompletedInfos = new List<PatientQuestionnaireInfo>();
                CompletedInfos = new List<PatientQuestionnaireInfo>();
                foreach (XElement x in infos)
                {
                    PatientQuestionnaireInfo info = SerializationHelpers.DeserializeObjectFromXElement<PatientQuestionnaireInfo>(x);
                    if (info == null){ continue; }
                    Infos.Add(info);                    
                    // Every non-null info goes into Infos and into exactly one of the other two
                    // lists; a DateLocked other than default(DateTime) counts as completed.
                    // Example: three infos, one of them locked, give Infos 3, CompletedInfos 1,
                    // PartiallyCompletedInfos 2.
                    if (info.DateLocked != default(DateTime)){
                        CompletedInfos.Add(info);
                    }
                    else { 
                      PartiallyCompletedInfos.Add(info);                      
                    }
                }
            }
            catch (Exception err)
            {
                ExceptionHandler.HandleException(err, true);
            }
        }

        public void WriteXml(XmlWriter writer)
        {

        }
        #endregion
    }
}
