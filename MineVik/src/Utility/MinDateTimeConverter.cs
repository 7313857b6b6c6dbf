/*
 * Json.NET converter that maps null or DateTime.MinValue to 1899-12-30, OLE automation date zero,
 * when reading and writing, so that date stands for "no date". Other dates pass through unchanged.
 * Reading casts reader.Value, so the token must already be a parsed date.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MineVik.Utility
{
  public class MinDateTimeConverter : DateTimeConverterBase
  {
    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
      if (reader.Value == null || ((DateTime)reader.Value) == DateTime.MinValue)
        return new DateTime(1899, 12, 30);

        return (DateTime)reader.Value;
    }

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
      if (value == null || ((DateTime)value) == DateTime.MinValue)
        writer.WriteValue(new DateTime(1899, 12, 30));
      else
        writer.WriteValue(value);
    }
  }
}
