/*
 * Holds questionnaire layouts keyed by ID. They are filled from XML by ReadXml or from JSON
 * through QuestionnaireLayoutListToDictionaryConverter; both skip layouts without an ID and keep
 * the first layout for a repeated ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Xml;
using MineVik.Utility;
using Newtonsoft.Json;
using System.Xml.Schema;
using System.Xml.Linq;

namespace MineVik.DataModel.Questionnaire
{
    public class QuestionnaireLayouts : IXmlSerializable
    {
        /// <summary>
        /// The layouts, keyed by layout ID.
        /// </summary>
        [JsonProperty("QuestionnaireLayouts")]
        [JsonConverter(typeof(QuestionnaireLayoutListToDictionaryConverter))]
        public Dictionary<string, QuestionnaireLayout> Layouts;

        public QuestionnaireLayouts()
        {
            // Layouts starts non-null, which ReadXml relies on, because it adds to the existing
            // dictionary instead of replacing it.
            Layouts = new Dictionary<string, QuestionnaireLayout>();
        }

        #region IXmlSerializable
        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            try
            {
                List<XElement> infos = ((XNode.ReadFrom(reader) as XElement)
                                     .Descendants("QuestionnaireLayout")).ToList();
                foreach (XElement x in infos)
                {
                    QuestionnaireLayout layout = SerializationHelpers.DeserializeObjectFromXElement<QuestionnaireLayout>(x);    
                    // Because the dictionary is not cleared, a second ReadXml keeps earlier
                    // layouts, and an ID already present keeps its old layout.
                    if (layout == null || String.IsNullOrEmpty(layout.ID) || Layouts.ContainsKey(layout.ID)){
                        continue;
                    }
                    Layouts.Add(layout.ID, layout);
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
