using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using MineVik.DataModel.Core.Licensing;
using Newtonsoft.Json;

namespace MineVik.DataModel.Licensing
{
    /// <summary>
    /// One licence entry: Code names the licensed feature, Value its grant, ExpDate its end. Read
    /// from DoliItem elements (attributes) or JSON.
    /// </summary>
    [DataContract]
    public class DoliItem : IDoliItem
    {
        [XmlAttribute]
        [JsonProperty("Code")]
        public string Code { get; set; }

        [XmlAttribute]
        [JsonProperty("ExpDate")]
        public DateTime ExpDate { get; set; }

        [XmlAttribute]
        [JsonProperty("Value")]
        public string Value { get; set; }
    }
}
