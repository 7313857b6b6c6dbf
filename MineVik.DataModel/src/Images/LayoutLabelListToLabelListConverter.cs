/*
 * Newtonsoft.Json converter for List<LayoutLabel> only, going by CanConvert. On read and on write
 * it copies the labels one by one into a new list. A null or empty input becomes an empty list,
 * never null.
 */
using System;
using System.Collections.Generic;
using MineVik.DataModel.Core.Images;
using Newtonsoft.Json;

namespace MineVik.DataModel.Images
{
    public class LayoutLabelListToLabelListConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => objectType == typeof(List<LayoutLabel>);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var ret = new List<LayoutLabel>();

            // A JSON null makes Deserialize return null. The guard below then returns the empty
            // list instead.
            var jsonLabelList = serializer.Deserialize<List<LayoutLabel>>(reader);
            if (jsonLabelList == null || jsonLabelList.Count == 0)
            {
                return ret;
            }
            
            foreach (var label in jsonLabelList)
            {
                ret.Add(label);
            }

            return ret;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Casting a null reference is allowed, so the null test after it still runs before the
            // loop needs labels.
            var labels = (List<LayoutLabel>) value;
            var ret = new List<LayoutLabel>();
            if (value == null)
            {
                // A null property is written as an empty JSON array, not as null.
                serializer.Serialize(writer, ret);
                return;
            }

            foreach (var label in labels)
            {
                ret.Add(label);
            }

            serializer.Serialize(writer, ret);
        }
    }
}
