/*
 * Checks that data-model types survive the round trips the app relies on: XML through
 * SerializationHelpers for schedule notes, image info and licence items, a Result's own WriteXml
 * and ReadXml, saved server settings and the URI and connection mode they lead to, a JSON
 * converter for schedule colours, and the rule that data-contract enums carry their number as
 * their wire string. XmlRoundTrip serializes to a string and reads the same type back, so any
 * field lost in either direction shows as a changed value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml.Linq;
using MineVik.DataModel.Core;
using MineVik.DataModel.Core.Images;
using MineVik.DataModel.Core.Settings;
using MineVik.DataModel.Images;
using MineVik.DataModel.Licensing;
using MineVik.DataModel.Schedule;
using MineVik.Utility;
using Newtonsoft.Json;
using Xunit;
using Server = MineVik.DataModel.Settings.Server;
using Color = MineVik.DataModel.Schedule.Color;

namespace MineVik.Tests
{
    public class DataModelTests
    {
        static T XmlRoundTrip<T>(T obj)
        {
            return SerializationHelpers.DeserializeObjectFromXmlString<T>(SerializationHelpers.SerializeObjectToXmlString(obj));
        }

        [Fact]
        public void Dtos_the_server_exchanges_read_back_from_their_xml()
        {
            var note = new DayNote
            {
                EmployeeID = "{E1}", LocationID = "{L1}", Text = "Closed at noon",
                Date = new DateTime(2026, 3, 2, 0, 0, 0, DateTimeKind.Utc),
                StartTime = new DateTime(2026, 3, 2, 8, 30, 0, DateTimeKind.Utc),
                EndTime = new DateTime(2026, 3, 2, 12, 0, 0, DateTimeKind.Utc)
            };
            DayNote n = XmlRoundTrip(note);
            Assert.Equal(("{E1}", "{L1}", "Closed at noon"), (n.EmployeeID, n.LocationID, n.Text));
            // DateTime equality compares ticks only, so this checks the moments, not that the UTC
            // kind was kept.
            Assert.Equal((note.Date, note.StartTime, note.EndTime), (n.Date, n.StartTime, n.EndTime));

            var info = new ImageInfo2 { FileName = "pano.jpg", Analyses = new List<IAvailableAnalysis> { new AvailableAnalysis { Name = "Steiner" }, new AvailableAnalysis { Name = "Ricketts" } } };
            // Analyses is typed as a list of an interface, yet each item reads back with its name
            // and in its order.
            Assert.Equal(new[] { "Steiner", "Ricketts" }, XmlRoundTrip(info).Analyses.Select(a => a.Name));

            // Licence entries are read one DoliItem element at a time out of whatever root holds them.
            var doli = new DoliItem { Code = "DM_TreatmentCard", Value = "0", ExpDate = new DateTime(2026, 1, 31) };
            XElement root = XElement.Parse("<Items>" + SerializationHelpers.SerializeObjectToXmlString(doli, true) + "</Items>");
            // Single throws unless exactly one DoliItem element is found.
            DoliItem d = SerializationHelpers.DeserializeObjectFromXElement<DoliItem>(root.Descendants("DoliItem").Single());
            Assert.Equal((doli.Code, doli.Value, doli.ExpDate), (d.Code, d.Value, d.ExpDate));

            // A Result's own WriteXml reads back through its ReadXml.
            var text = new System.IO.StringWriter();
            using (var writer = System.Xml.XmlWriter.Create(text))
            {
                // WriteXml writes only the content, so the caller writes the enclosing element,
                // and the reader is moved onto it before ReadXml, as the IXmlSerializable contract
                // expects.
                writer.WriteStartElement("Result");
                new global::MineVik.DataModel.Result { Success = true, Code = "enumPasswordPolicy", Message = "Too short" }.WriteXml(writer);
                writer.WriteEndElement();
            }
            var result = new global::MineVik.DataModel.Result();
            using (var reader = System.Xml.XmlReader.Create(new System.IO.StringReader(text.ToString())))
            {
                reader.MoveToContent();
                result.ReadXml(reader);
            }
            Assert.Equal((true, "enumPasswordPolicy", "Too short"), (result.Success, result.Code, result.Message));
        }

        [Fact]
        public void Saved_server_settings_read_back_and_choose_how_to_connect()
        {
            var server = new Server { Name = "Office", Address = "127.0.0.1", Port = 8099, ClientID = "C-7", ActivationKey = "AB-CD-EF", CustomerID = "", ConnectionType = ServerConnectionType.Direct };
            Server s = XmlRoundTrip(server);
            // The key saved as "AB-CD-EF" reads back as "ABCDEF", and ServerID survives, so the
            // read-back settings keep their identity.
            Assert.Equal((server.ServerID, "Office", "127.0.0.1", 8099, "C-7", "ABCDEF"), (s.ServerID, s.Name, s.Address, s.Port, s.ClientID, s.ActivationKey));
            Assert.Equal(ServerConnectionType.Direct, s.ConnectionType);

            // A server entered by address is reached directly, in session mode.
            Assert.True(s.IsSessionServer);
            // The URI is http, the address and port, then the web-services path.
            Assert.Equal("http://127.0.0.1:8099/MineVikWebServices", s.GetUri().ToString());
            Assert.Equal("Office [127.0.0.1:8099]", s.ToString());

            // A cloud server goes through the relay when its customer ID has 12 characters.
            var cloud = new Server { Name = "Cloud", ConnectionType = ServerConnectionType.Cloud, CustomerID = "abcd-1234-efgh" };
            Assert.True(cloud.IsSessionServer);
            Assert.Equal("https://your-relay-namespace.servicebus.windows.net/ABCD1234EFGH", cloud.GetUri().ToString());
            // A cloud server's text is its name alone, with no address and port.
            Assert.Equal("Cloud", cloud.ToString());
            cloud.CustomerID = "abcd";
            // Four characters are too few, so this server is no longer in session mode.
            Assert.False(cloud.IsSessionServer);
        }

        class Painted
        {
            /// <summary>
            /// The class exists only to attach ColorConverter to a property.
            /// </summary>
            [JsonConverter(typeof(ColorConverter))]
            public Color Color { get; set; }
        }

        [Fact]
        public void Schedule_colours_read_the_server_form_and_write_a_form_that_reads_back()
        {
            Color c = JsonConvert.DeserializeObject<Painted>("{\"Color\":\"(10,20,30)\"}").Color;
            // The server's "(r,g,b)" form carries no alpha, so it reads as fully opaque.
            Assert.Equal((255, 10, 20, 30), (c.A, c.R, c.G, c.B));

            var half = new Painted { Color = Color.FromArgb(128, 1, 2, 3) };
            Color back = JsonConvert.DeserializeObject<Painted>(JsonConvert.SerializeObject(half)).Color;
            // Whatever form the converter writes, it keeps a partial alpha of 128.
            Assert.Equal((128, 1, 2, 3), (back.A, back.R, back.G, back.B));
        }

        [Fact]
        public void Wire_enums_keep_each_string_equal_to_its_number()
        {
            // Every enum marked DataContract in the model assembly is checked, so new wire enums
            // are covered without listing them.
            var enums = typeof(enumEntityType).Assembly.GetTypes().Where(t => t.IsEnum && t.GetCustomAttribute<DataContractAttribute>() != null).ToList();
            Assert.NotEmpty(enums);
            foreach (Type e in enums)
                foreach (FieldInfo f in e.GetFields(BindingFlags.Public | BindingFlags.Static))
                {
                    EnumMemberAttribute m = f.GetCustomAttribute<EnumMemberAttribute>();
                    // Members without EnumMember are skipped; Convert.ToInt64 handles any
                    // underlying type, and the message names enum and member.
                    if (m != null)
                        Assert.True(Convert.ToInt64(f.GetValue(null)).ToString() == m.Value, e.Name + "." + f.Name);
                }
        }
    }
}
