/*
 * Converts between a JSON array of QuestionnaireLayout objects and a dictionary keyed by layout
 * ID, as used by QuestionnaireLayouts.Layouts. Reading keys the array by ID, and writing flattens
 * the dictionary values back to an array.
 */
using System;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace MineVik.DataModel.Questionnaire
{
    public class QuestionnaireLayoutListToDictionaryConverter : JsonConverter
    {                
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(Dictionary<string, QuestionnaireLayout>);
        }

        /// <summary>
        /// A null or empty array gives an empty dictionary rather than null.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {  
            Dictionary<string, QuestionnaireLayout> dict = new Dictionary<string, QuestionnaireLayout>();
            List<QuestionnaireLayout> layouts = serializer.Deserialize<List<QuestionnaireLayout>>(reader);
            if (layouts == null || layouts.Count == 0){
                return dict;
            }
            foreach (QuestionnaireLayout layout in layouts)
            {
                // Layouts with a null or empty ID are dropped, and for a repeated ID the first one
                // wins. Example: IDs x, empty, x read as a single entry holding the first x.
                if (String.IsNullOrEmpty(layout.ID) || dict.ContainsKey(layout.ID)){
                    continue;
                }
                dict.Add(layout.ID, layout);
            }
            return dict;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            Dictionary<string, QuestionnaireLayout> dict = (Dictionary<string, QuestionnaireLayout>)value;
            List<QuestionnaireLayout> layouts = new List<QuestionnaireLayout>();
            // A null dictionary is written as an empty array, which reads back as an empty
            // dictionary.
            if (value == null){
                serializer.Serialize(writer, layouts);
                return;
            }
            foreach (QuestionnaireLayout layout in dict.Values)
            {
                layouts.Add(layout);
            }
            serializer.Serialize(writer, layouts);
        }
    }
}
