// Stands in for the server's reply formats in session mode (notes/server.md §1.8): XmlSerializer
// output of the shared model classes (as MineVik's SerializationHelpers writes it), child-element XML
// for the IXmlSerializable results whose ReadXml reads elements, bare text (enum names) and JSON.
using System;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using Microsoft.AspNetCore.Http;
using MineVik.Utility;
using Newtonsoft.Json;

namespace OceanServer
{
    public static class Wire
    {
        public static IResult Xml(object value)
        {
            return Results.Text(SerializationHelpers.SerializeObjectToXmlString(value), "text/xml", Encoding.UTF8);
        }

        /// <summary>
        /// The value's public properties as child elements of an element named after its type
        /// (e.g. AuthenticationResult2); empty values are left out, as ReadXml skips them anyway.
        /// </summary>
        public static IResult Elements(object value)
        {
            XElement root = new XElement(value.GetType().Name,
                value.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                    .Select(p => new { p.Name, Value = p.GetValue(value) })
                    .Where(p => p.Value != null && p.Value.ToString().Length > 0)
                    .Select(p => new XElement(p.Name, p.Value is DateTime date ? date.ToString("s") : p.Value.ToString())));
            return Results.Text(root.ToString(SaveOptions.DisableFormatting), "text/xml", Encoding.UTF8);
        }

        public static IResult Text(string text)
        {
            return Results.Text(text, "text/plain", Encoding.UTF8);
        }

        public static IResult Json(object value)
        {
            return Results.Text(JsonConvert.SerializeObject(value), "application/json", Encoding.UTF8);
        }

        /// <summary>A query value, null when absent.</summary>
        public static string Query(HttpContext context, string name)
        {
            return context.Request.Query.TryGetValue(name, out var value) ? value.ToString() : null;
        }
    }
}
