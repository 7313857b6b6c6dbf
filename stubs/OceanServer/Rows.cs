// Stands in for the server's record handling shared by the questionnaire, Aquarium, care call,
// entity and sign-in areas: record IDs compared in any form the client sends them, seed rows read
// as the client's model classes or written as XML attributes, request bodies.
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;

namespace OceanServer
{
    public static class Rows
    {
        /// <summary>A record ID in one form: braces (also doubled) and letter case don't count.</summary>
        public static string Id(string id)
        {
            return Guid.TryParse(id?.Trim('{', '}'), out Guid guid) ? guid.ToString() : id;
        }

        public static bool Same(JsonNode a, string b)
        {
            return string.Equals(Id((string)a), Id(b), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>A row read as a model class by its property names, as the client reads JSON.</summary>
        public static T As<T>(JsonObject row)
        {
            return JsonConvert.DeserializeObject<T>(row.ToJsonString());
        }

        /// <summary>An element carrying the row's text, number and true/false values as attributes.</summary>
        public static XElement Element(XName name, JsonObject row)
        {
            return new XElement(name, row.Where(v => v.Value is JsonValue).Select(v => new XAttribute(v.Key, v.Value.ToString())));
        }

        /// <summary>A date value of a row (DateTime.MinValue when absent).</summary>
        public static DateTime Date(JsonNode value)
        {
            return DateTime.TryParse((string)value, out DateTime date) ? date : DateTime.MinValue;
        }

        public static Task<string> Body(HttpContext c)
        {
            return new StreamReader(c.Request.Body).ReadToEndAsync();
        }
    }
}
