/*
 * Converts Color values to and from JSON strings for the properties marked with it. Writing emits
 * the string from ToJsonString, and reading parses a parenthesized, comma-separated list of byte
 * values.
 */
using System;
using Newtonsoft.Json;

namespace MineVik.DataModel.Schedule
{
    public class ColorConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(Color);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            byte alpha = 255;
            byte red = 0;
            byte green = 0;
            byte blue = 0;

            // Keeps the text between the first '(' and the next ')' and splits it on commas, so
            // "(10,20,30)" yields "10", "20" and "30". Input without '(' throws
            // IndexOutOfRangeException.
            string[] parts = serializer.Deserialize<string>(reader).Split(new char[] { '(', ')' })[1].Split(new char[] { ',' });

            // Four values are read as alpha, red, green, blue. Any other count uses the first
            // three as red, green, blue with alpha left at 255, and fewer than three throws. A
            // value above 255 makes byte.Parse throw OverflowException.
            if (parts.Length == 4)
            {
                alpha = byte.Parse(parts[0]);
                red = byte.Parse(parts[1]);
                green = byte.Parse(parts[2]);
                blue = byte.Parse(parts[3]);
            }
            else
            {
                red = byte.Parse(parts[0]);
                green = byte.Parse(parts[1]);
                blue = byte.Parse(parts[2]);
            }

            return Color.FromArgb(alpha, red, green, blue);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            Color color = (Color)value;
            serializer.Serialize(writer, color.ToJsonString());
        }
    }
}
