#region Using Directives
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Linq;
using MineVik.Utility;
using Newtonsoft.Json;
using System.Runtime.Serialization;
using System.Globalization;
#endregion

namespace MineVik.DataModel.Images
{
    /// <summary>
    /// Because the class carries DataContract, Json.NET switches to opt-in mode and serialises only
    /// members marked for it, so the JsonProperty attribute on each property is what puts that
    /// property into JSON. XmlSerializer hands an IXmlSerializable type to its own ReadXml and
    /// WriteXml, so on the XML path the XmlAttribute attributes here do not decide the layout;
    /// ReadXml does.
    /// </summary>
    [DataContract]
    public class CephMeasurement : IXmlSerializable
    {
        /// <summary>
        /// The explicit JSON and XML names match the property name, so renaming the C# property
        /// leaves the stored name unchanged as long as these strings stay. Values range from 0 to
        /// 65535.
        /// </summary>
        [XmlAttribute("ID")]
        [JsonProperty("ID")]
        public ushort ID
        {
            get;
            set;
        }

        [XmlAttribute("RelativePositionID")]
        [JsonProperty("RelativePositionID")]
        public ushort RelativePositionID
        {
            get;
            set;
        }

        [XmlAttribute("Flags")]
        [JsonProperty("Flags")]
        public int Flags
        {
            get;
            set;
        }

        /// <summary>
        /// Both alignments arrive as attribute values turned into MeasurementAlignment. The
        /// embedded-measurement path in CephMeasurementItem.ReadXml parses the same two attributes
        /// with Enum.Parse instead of the helper.
        /// </summary>
        [XmlAttribute("HorizontalAlign")]
        [JsonProperty("HorizontalAlign")]
        public MeasurementAlignment HorizontalAlign
        {
            get;
            set;
        }
        [XmlAttribute("VerticalAlign")]
        [JsonProperty("VerticalAlign")]
        public MeasurementAlignment VerticalAlign
        {
            get;
            set;
        }

        [XmlAttribute("Description")]
        [JsonProperty("Description")]
        public String Description
        {
            get;
            set;
        }

        [XmlAttribute("Text")]
        [JsonProperty("Text")]
        public String Text
        {
            get;
            set;
        }

        [XmlAttribute("ToolTip")]
        [JsonProperty("ToolTip")]
        public String ToolTip
        {
            get;
            set;
        }

        /// <summary>
        /// NormValue, MeasurementValue and StdDeviation are decimals, so text such as "2.1" is held
        /// exactly rather than as a binary fraction.
        /// </summary>
        [XmlAttribute("NormValue")]
        [JsonProperty("NormValue")]
        public decimal NormValue
        {
            get;
            set;
        }

        [XmlAttribute("MeasurementValue")]
        [JsonProperty("MeasurementValue")]
        public decimal MeasurementValue
        {
            get;
            set;
        }

        [XmlAttribute("StdDeviation")]
        [JsonProperty("StdDeviation")]
        public decimal StdDeviation
        {
            get;
            set;
        }

        [XmlAttribute("IsSummaryMeasurement")]
        [JsonProperty("IsSummaryMeasurement")]
        public Boolean IsSummaryMeasurement
        {
            get;
            set;
        }

        [XmlAttribute("NextLineDown")]
        [JsonProperty("NextLineDown")]
        public Boolean NextLineDown
        {
            get;
            set;
        }

        [XmlAttribute("ReverseWiggle")]
        [JsonProperty("ReverseWiggle")]
        public Boolean ReverseWiggle
        {
            get;
            set;
        }

        /// <summary>
        /// The Position, Color and Bounds properties carry only JsonProperty. In XML they are not
        /// attributes but child elements of the measurement element, and ReadXml reads each one
        /// only when it is present.
        /// </summary>
        [JsonProperty("MisarioPos")]
        public Position MisarioPos
        {
            get;
            set;
        }

        [JsonProperty("BottomRight")]
        public Position BottomRight
        {
            get;
            set;
        }

        [JsonProperty("NextDownPos")]
        public Position NextDownPos
        {
            get;
            set;
        }

        [JsonProperty("RenderPos")]
        public Position RenderPos
        {
            get;
            set;
        }

        [JsonProperty("TopLeft")]
        public Position TopLeft
        {
            get;
            set;
        }

        /// <summary>
        /// The property has the same name as its type. C# allows this and resolves the name to the
        /// type or the property by context.
        /// </summary>
        [JsonProperty("Color")]
        public Color Color
        {
            get;
            set;
        }

        [JsonProperty("RenderingBounds")]
        public Bounds RenderingBounds
        {
            get;
            set;
        }

        /// <summary>
        /// RenderingBoundsInInches and RenderingBounds are independent of each other. ReadXml fills
        /// each from its own child element, and nothing here converts one into the other.
        /// </summary>
        [JsonProperty("RenderingBoundsInInches")]
        public Bounds RenderingBoundsInInches
        {
            get;
            set;
        }

        /// <summary>
        /// Returning null from GetSchema is the usual practice for IXmlSerializable.
        /// </summary>
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return (null);
        }

        /// <summary>
        /// Reads the scalar fields from attributes, then reads the nested position, colour and
        /// bounds child elements.
        /// </summary>
        public void ReadXml(System.Xml.XmlReader reader)
        {
            try
            {
                // The helper's int result is narrowed to ushort with a cast. In C#'s default
                // unchecked context an out-of-range value wraps without an exception, so 70000
                // becomes 4464 (70000 - 65536) and -1 becomes 65535.
                ID = (ushort)SerializationHelpers.GetAttributeInt("ID", reader);
                RelativePositionID = (ushort)SerializationHelpers.GetAttributeInt("RelativePositionID", reader);
                Flags = SerializationHelpers.GetAttributeInt("Flags", reader);
                HorizontalAlign = SerializationHelpers.GetAttributeEnum<MeasurementAlignment>("HorizontalAlign", reader);
                VerticalAlign = SerializationHelpers.GetAttributeEnum<MeasurementAlignment>("VerticalAlign", reader);
                Description = SerializationHelpers.GetAttributeStr("Description", reader);
                Text = SerializationHelpers.GetAttributeStr("Text", reader);
                ToolTip = SerializationHelpers.GetAttributeStr("ToolTip", reader);
                // These three decimals come through SerializationHelpers. The embedded-measurement
                // path in CephMeasurementItem.ReadXml calls decimal.Parse with the invariant
                // culture itself, so the two paths can differ on the same text.
                NormValue = SerializationHelpers.GetAttributeDec("NormValue", reader);
                MeasurementValue = SerializationHelpers.GetAttributeDec("MeasurementValue", reader);
                StdDeviation = SerializationHelpers.GetAttributeDec("StdDeviation", reader);
                IsSummaryMeasurement = SerializationHelpers.GetAttributeBool("IsSummaryMeasurement", reader);
                NextLineDown = SerializationHelpers.GetAttributeBool("NextLineDown", reader);
                ReverseWiggle = SerializationHelpers.GetAttributeBool("ReverseWiggle", reader);

                // Reading the element with XNode.ReadFrom advances the reader past the whole
                // element, so every attribute read must come before this line.
                XElement items = XNode.ReadFrom(reader) as XElement;

                // Each child element is optional; when it is absent the matching property keeps
                // whatever value it had before this call.
                if (items.Element("BottomRight") != null)
                {
                    XElement BottomRightElement = items.Element("BottomRight");
                    // A fresh Position replaces any earlier one, so a reference to the old object
                    // held elsewhere is not updated. If Y fails to parse after X succeeded,
                    // BottomRight is left as a new Position with X set and Y still 0; for X="10"
                    // and Y="abc" it ends at (10, 0).
                    BottomRight = new Position();
                    // int.Parse is used here although Position.X is decimal, so a fractional value
                    // such as "12.5" throws and the handler below receives it.
                    BottomRight.X = int.Parse(BottomRightElement.Attribute("X").Value);
                    // A missing X or Y attribute makes Attribute return null, and .Value then
                    // throws, which also stops the read in the handler.
                    BottomRight.Y = int.Parse(BottomRightElement.Attribute("Y").Value);
                }

                // Once the Color element exists, all four of A, R, G and B are required, because
                // any missing one makes .Value throw.
                if (items.Element("Color") != null)
                {
                    XElement ColorElement = items.Element("Color");
                    // Naming the property through this. makes plain that the property is being
                    // set, since the type Color is also in scope.
                    this.Color = new Color();
                    // Channels are stored as parsed with no range check, so A="300" is kept as
                    // 300.
                    this.Color.A = int.Parse(ColorElement.Attribute("A").Value);
                    this.Color.R = int.Parse(ColorElement.Attribute("R").Value);
                    this.Color.G = int.Parse(ColorElement.Attribute("G").Value);
                    this.Color.B = int.Parse(ColorElement.Attribute("B").Value);
                }

                if (items.Element("RenderingBounds") != null)
                {
                    XElement RenderingBoundsElement = items.Element("RenderingBounds");
                    // Each side of the bounds is parsed from its own attribute. No check ties Top
                    // to Bottom or Left to Right, so inverted bounds are stored as given.
                    RenderingBounds = new Bounds();
                    RenderingBounds.Top = int.Parse(RenderingBoundsElement.Attribute("Top").Value);
                    RenderingBounds.Bottom = int.Parse(RenderingBoundsElement.Attribute("Bottom").Value);
                    RenderingBounds.Left = int.Parse(RenderingBoundsElement.Attribute("Left").Value);
                    RenderingBounds.Right = int.Parse(RenderingBoundsElement.Attribute("Right").Value);
                }

                if (items.Element("RenderingBoundsInInches") != null)
                {
                    XElement RenderingBoundsInInchesElement = items.Element("RenderingBoundsInInches");
                    RenderingBoundsInInches = new Bounds();
                    // Inch bounds are parsed as whole numbers, so a fractional inch value in the
                    // XML throws instead of being rounded.
                    RenderingBoundsInInches.Top = int.Parse(RenderingBoundsInInchesElement.Attribute("Top").Value);
                    RenderingBoundsInInches.Bottom = int.Parse(RenderingBoundsInInchesElement.Attribute("Bottom").Value);
                    RenderingBoundsInInches.Left = int.Parse(RenderingBoundsInInchesElement.Attribute("Left").Value);
                    RenderingBoundsInInches.Right = int.Parse(RenderingBoundsInInchesElement.Attribute("Right").Value);
                }

                if (items.Element("NextDownPos") != null)
                {
                    XElement NextDownPosElement = items.Element("NextDownPos");
                    // NextDownPos, RenderPos and TopLeft follow the same pattern as BottomRight.
                    // Each is replaced only when its element exists, and each accepts integer
                    // coordinates only.
                    NextDownPos = new Position();
                    NextDownPos.X = int.Parse(NextDownPosElement.Attribute("X").Value);
                    NextDownPos.Y = int.Parse(NextDownPosElement.Attribute("Y").Value);
                }

                if (items.Element("RenderPos") != null)
                {
                    XElement RenderPosElement = items.Element("RenderPos");
                    RenderPos = new Position();
                    RenderPos.X = int.Parse(RenderPosElement.Attribute("X").Value);
                    RenderPos.Y = int.Parse(RenderPosElement.Attribute("Y").Value);
                }

                if (items.Element("TopLeft") != null)
                {
                    XElement TopLeftElement = items.Element("TopLeft");
                    TopLeft = new Position();
                    TopLeft.X = int.Parse(TopLeftElement.Attribute("X").Value);
                    TopLeft.Y = int.Parse(TopLeftElement.Attribute("Y").Value);
                }

                if (items.Element("MisarioPos") != null)
                {
                    XElement MisarioPosElement = items.Element("MisarioPos");
                    MisarioPos = new Position();
                    // MisarioPos alone is parsed with decimal.Parse, so fractional coordinates
                    // such as "3.75" are kept for it.
                    MisarioPos.X = decimal.Parse(MisarioPosElement.Attribute("X").Value, CultureInfo.InvariantCulture);
                    // Passing InvariantCulture makes the dot the decimal separator whatever the
                    // machine's culture, so "3.75" parses the same everywhere.
                    MisarioPos.Y = decimal.Parse(MisarioPosElement.Attribute("Y").Value, CultureInfo.InvariantCulture);
                }
            }
            catch (Exception ex)
            {
                // Any parse failure ends the read early: properties assigned before the failure
                // keep their new values and the remaining ones keep their old values.
                ExceptionHandler.HandleException(ex, true);
            }
        }

        /// <summary>
        /// Nothing is written to the writer, so serialising this type produces an element with no
        /// attributes or children.
        /// </summary>
        public void WriteXml(System.Xml.XmlWriter writer)
        {
            try
            {
                XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
        }
    }

    /// <summary>
    /// One row of a measurement table: a header or summary flag, display text, the measurement
    /// itself, and one entry per timepoint.
    /// </summary>
    [DataContract]
    public class CephMeasurementItem : IXmlSerializable
    {
        /// <summary>
        /// HasSufficientLandmarks, IsGroupHeader and IsSummaryItem are independent flags read from
        /// attributes. Nothing in this class checks that they agree with each other or with
        /// Measurement.IsSummaryMeasurement.
        /// </summary>
        [XmlAttribute("HasSufficientLandmarks")]
        [JsonProperty("HasSufficientLandmarks")]
        public Boolean HasSufficientLandmarks
        {
            get;
            set;
        }
        [XmlAttribute("IsGroupHeader")]
        [JsonProperty("IsGroupHeader")]
        public Boolean IsGroupHeader
        {
            get;
            set;
        }
        [XmlAttribute("IsSummaryItem")]
        [JsonProperty("IsSummaryItem")]
        public Boolean IsSummaryItem
        {
            get;
            set;
        }
        [XmlAttribute("Norm")]
        [JsonProperty("Norm")]
        public String Norm
        {
            get;
            set;
        }
        [XmlAttribute("StdDev")]
        [JsonProperty("StdDev")]
        public String StdDev
        {
            get;
            set;
        }
        [XmlAttribute("SummaryText")]
        [JsonProperty("SummaryText")]
        public String SummaryText
        {
            get;
            set;
        }
        /// <summary>
        /// This Text belongs to the table row and is separate from Measurement.Text. ReadXml fills
        /// the two from different places, the element's own attribute and the embedded Measurement
        /// element.
        /// </summary>
        [XmlAttribute("Text")]
        [JsonProperty("Text")]
        public String Text
        {
            get;
            set;
        }
        [XmlAttribute("GroupHeader")]
        [JsonProperty("GroupHeader")]
        public String GroupHeader
        {
            get;
            set;
        }
        /// <summary>
        /// The property is null on a new instance until ReadXml or a caller sets it. ReadXml reuses
        /// an existing object rather than replacing it, so anyone sharing that object sees the
        /// newly read values.
        /// </summary>
        [JsonProperty("Measurement")]
        public CephMeasurement Measurement
        {
            get;
            set;
        }

        [JsonProperty("Entries")]
        public List<CephMeasurementItemEntry> Entries
        {
            get;
            set;
        }

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return (null);
        }

        /// <summary>
        /// Attributes are read first, then the child elements. Measurement and Entries are reused
        /// when they already exist.
        /// </summary>
        public void ReadXml(System.Xml.XmlReader reader)
        {
            // The try covers the measurement block and the entries loop alike. A measurement
            // attribute that fails to parse stops the whole read before Entries is reached, so the
            // list is neither cleared nor refilled and keeps its previous contents.
            try
            {
                HasSufficientLandmarks = SerializationHelpers.GetAttributeBool("HasSufficientLandmarks", reader);
                IsGroupHeader = SerializationHelpers.GetAttributeBool("IsGroupHeader", reader);
                IsSummaryItem = SerializationHelpers.GetAttributeBool("IsSummaryItem", reader);
                // Norm and StdDev are kept as text, apart from Measurement.NormValue and
                // Measurement.StdDeviation, which are parsed as decimals further down. Nothing
                // here keeps the two in step.
                Norm = SerializationHelpers.GetAttributeStr("Norm", reader);
                StdDev = SerializationHelpers.GetAttributeStr("StdDev", reader);
                SummaryText = SerializationHelpers.GetAttributeStr("SummaryText", reader);
                Text = SerializationHelpers.GetAttributeStr("Text", reader);
                GroupHeader = SerializationHelpers.GetAttributeStr("GroupHeader", reader);

                // If the reader is not on an element, the cast gives null. The Measurement object
                // below is still created, and then the first items.Element call throws, ending the
                // read in the handler.
                XElement items = XNode.ReadFrom(reader) as XElement;

                // Measurement is created before the child element is checked, so after a read it
                // is never null, even when the XML has no Measurement element.
                if (Measurement == null)
                {
                    Measurement = new CephMeasurement();
                }

                // This block parses the embedded measurement itself and does not call
                // CephMeasurement.ReadXml, so a change to one parser does not reach the other.
                // When the element is absent, the existing Measurement object is left exactly as
                // it was, including values from any earlier read.
                if (items.Element("Measurement") != null)
                {
                    XElement MeasurementElement = items.Element("Measurement");
                    // Unlike CephMeasurement.ReadXml, these reads require every attribute to be
                    // present; a missing attribute makes .Value throw on null, and the read stops
                    // in the handler.
                    Measurement.ID = ushort.Parse(MeasurementElement.Attribute("ID").Value);
                    // ushort.Parse throws on values outside 0 to 65535, unlike the wrapping cast
                    // in CephMeasurement.ReadXml, so "70000" fails here instead of becoming 4464.
                    Measurement.RelativePositionID = ushort.Parse(MeasurementElement.Attribute("RelativePositionID").Value);
                    Measurement.Flags = int.Parse(MeasurementElement.Attribute("Flags").Value);
                    // Enum.Parse is case-sensitive here and accepts either a member name or a
                    // number.
                    Measurement.HorizontalAlign = (MeasurementAlignment)Enum.Parse(typeof(MeasurementAlignment), MeasurementElement.Attribute("HorizontalAlign").Value);
                    Measurement.VerticalAlign = (MeasurementAlignment)Enum.Parse(typeof(MeasurementAlignment), MeasurementElement.Attribute("VerticalAlign").Value);
                    // An attribute that is present but empty yields an empty string here, not
                    // null.
                    Measurement.Description = MeasurementElement.Attribute("Description").Value;
                    Measurement.Text = MeasurementElement.Attribute("Text").Value;
                    Measurement.ToolTip = MeasurementElement.Attribute("ToolTip").Value;
                    // With the invariant culture and decimal.Parse's default number style, a comma
                    // is read as a thousands separator. So "1,5" parses as 15, while "1.5" parses
                    // as 1.5.
                    Measurement.NormValue = decimal.Parse(MeasurementElement.Attribute("NormValue").Value, CultureInfo.InvariantCulture);
                    Measurement.MeasurementValue = decimal.Parse(MeasurementElement.Attribute("MeasurementValue").Value, CultureInfo.InvariantCulture);
                    Measurement.StdDeviation = decimal.Parse(MeasurementElement.Attribute("StdDeviation").Value, CultureInfo.InvariantCulture);
                    // Boolean.Parse accepts "True" or "False" in any letter case, with surrounding
                    // whitespace allowed. Values such as "1" or "yes" throw.
                    Measurement.IsSummaryMeasurement = Boolean.Parse(MeasurementElement.Attribute("IsSummaryMeasurement").Value);
                    Measurement.NextLineDown = Boolean.Parse(MeasurementElement.Attribute("NextLineDown").Value);
                    Measurement.ReverseWiggle = Boolean.Parse(MeasurementElement.Attribute("ReverseWiggle").Value);

                    // MisarioPos is not read on this path, so an embedded measurement keeps its
                    // earlier value or null.
                    if (MeasurementElement.Element("BottomRight") != null)
                    {
                        XElement BottomRightElement = MeasurementElement.Element("BottomRight");
                        Measurement.BottomRight = new Position();
                        Measurement.BottomRight.X = int.Parse(BottomRightElement.Attribute("X").Value);
                        Measurement.BottomRight.Y = int.Parse(BottomRightElement.Attribute("Y").Value);
                    }

                    if (MeasurementElement.Element("Color") != null)
                    {
                        XElement ColorElement = MeasurementElement.Element("Color");
                        Measurement.Color = new Color();
                        Measurement.Color.A = int.Parse(ColorElement.Attribute("A").Value);
                        Measurement.Color.R = int.Parse(ColorElement.Attribute("R").Value);
                        Measurement.Color.G = int.Parse(ColorElement.Attribute("G").Value);
                        Measurement.Color.B = int.Parse(ColorElement.Attribute("B").Value);
                    }

                    if (MeasurementElement.Element("RenderingBounds") != null)
                    {
                        XElement RenderingBoundsElement = MeasurementElement.Element("RenderingBounds");
                        Measurement.RenderingBounds = new Bounds();
                        Measurement.RenderingBounds.Top = int.Parse(RenderingBoundsElement.Attribute("Top").Value);
                        Measurement.RenderingBounds.Bottom = int.Parse(RenderingBoundsElement.Attribute("Bottom").Value);
                        Measurement.RenderingBounds.Left = int.Parse(RenderingBoundsElement.Attribute("Left").Value);
                        Measurement.RenderingBounds.Right = int.Parse(RenderingBoundsElement.Attribute("Right").Value);
                    }

                    if (MeasurementElement.Element("RenderingBoundsInInches") != null)
                    {
                        XElement RenderingBoundsInInchesElement = MeasurementElement.Element("RenderingBoundsInInches");
                        Measurement.RenderingBoundsInInches = new Bounds();
                        Measurement.RenderingBoundsInInches.Top = int.Parse(RenderingBoundsInInchesElement.Attribute("Top").Value);
                        Measurement.RenderingBoundsInInches.Bottom = int.Parse(RenderingBoundsInInchesElement.Attribute("Bottom").Value);
                        Measurement.RenderingBoundsInInches.Left = int.Parse(RenderingBoundsInInchesElement.Attribute("Left").Value);
                        Measurement.RenderingBoundsInInches.Right = int.Parse(RenderingBoundsInInchesElement.Attribute("Right").Value);
                    }

                    if (MeasurementElement.Element("NextDownPos") != null)
                    {
                        XElement NextDownPosElement = MeasurementElement.Element("NextDownPos");
                        Measurement.NextDownPos = new Position();
                        Measurement.NextDownPos.X = int.Parse(NextDownPosElement.Attribute("X").Value);
                        Measurement.NextDownPos.Y = int.Parse(NextDownPosElement.Attribute("Y").Value);
                    }

                    if (MeasurementElement.Element("RenderPos") != null)
                    {
                        XElement RenderPosElement = MeasurementElement.Element("RenderPos");
                        Measurement.RenderPos = new Position();
                        Measurement.RenderPos.X = int.Parse(RenderPosElement.Attribute("X").Value);
                        Measurement.RenderPos.Y = int.Parse(RenderPosElement.Attribute("Y").Value);
                    }

                    if (MeasurementElement.Element("TopLeft") != null)
                    {
                        XElement TopLeftElement = MeasurementElement.Element("TopLeft");
                        Measurement.TopLeft = new Position();
                        Measurement.TopLeft.X = int.Parse(TopLeftElement.Attribute("X").Value);
                        Measurement.TopLeft.Y = int.Parse(TopLeftElement.Attribute("Y").Value);
                    }
                }

                // The list is cleared instead of replaced, so any code holding a reference to the
                // old list sees the new contents.
                if (Entries == null)
                {
                    // The list is created even when the XML has no Entries element, so a read that
                    // reaches this point leaves Entries non-null, though possibly empty.
                    Entries = new List<CephMeasurementItemEntry>();
                }
                else
                {
                    // Clearing happens before the Entries element is inspected, so an item read
                    // from XML without entries loses any entries it held before.
                    Entries.Clear();
                }

                // The Entries container is found by name like the other children, so only the
                // first Entries element is used.
                if (items.Element("Entries") != null)
                {
                    // Descendants matches entries at any depth under Entries, not only direct
                    // children.
                    foreach (XElement itemEntryNode in items.Element("Entries").Descendants("CephMeasurementItemEntry"))
                    {
                        // Each entry is deserialised again from its own XML string, one at a time.
                        Entries.Add(SerializationHelpers.DeserializeObjectFromXmlString<CephMeasurementItemEntry>(itemEntryNode.ToString()));
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            try
            {
                XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
        }
    }

    /// <summary>
    /// A measurement value for one timepoint. Every field is kept as the raw attribute string.
    /// </summary>
    [DataContract]
    public class CephMeasurementItemEntry : IXmlSerializable
    {
        /// <summary>
        /// This is a string, not the Color type defined below. Within this class the bare name
        /// Color means this property, and nothing converts between the two.
        /// </summary>
        [XmlAttribute("Color")]
        [JsonProperty("Color")]
        public String Color
        {
            get;
            set;
        }
        [XmlAttribute("DevNorm")]
        [JsonProperty("DevNorm")]
        public String DevNorm
        {
            get;
            set;
        }
        [XmlAttribute("TpId")]
        [JsonProperty("TpId")]
        public String TpId
        {
            get;
            set;
        }
        [XmlAttribute("Value")]
        [JsonProperty("Value")]
        public String Value
        {
            get;
            set;
        }

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return (null);
        }

        /// <summary>
        /// Only the four attributes are read, and each is kept as text, so a Value or DevNorm that
        /// is not a number is accepted here unchanged.
        /// </summary>
        public void ReadXml(System.Xml.XmlReader reader)
        {
            try
            {
                Color = SerializationHelpers.GetAttributeStr("Color", reader);
                DevNorm = SerializationHelpers.GetAttributeStr("DevNorm", reader);
                TpId = SerializationHelpers.GetAttributeStr("TpId", reader);
                Value = SerializationHelpers.GetAttributeStr("Value", reader);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            try
            {
                XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
        }
    }

    /// <summary>
    /// A point with decimal coordinates. Most callers fill it from integer-parsed XML.
    /// </summary>
    [DataContract]
    public class Position : IXmlSerializable
    {
        /// <summary>
        /// When a caller assigns an int.Parse result, the int converts to decimal exactly. X and Y
        /// then hold whole numbers unless they are filled by decimal parsing, as MisarioPos is.
        /// </summary>
        [XmlAttribute("X")]
        [JsonProperty("X")]
        public Decimal X
        {
            get;
            set;
        }

        [XmlAttribute("Y")]
        [JsonProperty("Y")]
        public Decimal Y
        {
            get;
            set;
        }

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return (null);
        }

        /// <summary>
        /// If reading X throws, Y is not attempted and keeps its previous value.
        /// </summary>
        public void ReadXml(System.Xml.XmlReader reader)
        {
            try
            {
                // Coordinates come from X and Y attributes on the Position element itself, the
                // same layout the parent readers expect for their child position elements.
                X = SerializationHelpers.GetAttributeDec("X", reader);
                Y = SerializationHelpers.GetAttributeDec("Y", reader);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            try
            {
                XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
        }
    }

    /// <summary>
    /// An ARGB colour with each channel held as an int. No range is enforced.
    /// </summary>
    [DataContract]
    public class Color : IXmlSerializable
    {
        [XmlAttribute("A")]
        [JsonProperty("A")]
        public int A
        {
            get;
            set;
        }

        [XmlAttribute("R")]
        [JsonProperty("R")]
        public int R
        {
            get;
            set;
        }

        [XmlAttribute("G")]
        [JsonProperty("G")]
        public int G
        {
            get;
            set;
        }

        [XmlAttribute("B")]
        [JsonProperty("B")]
        public int B
        {
            get;
            set;
        }
        
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return (null);
        }
        
        /// <summary>
        /// Alpha is left out. For example, R=255, G=128, B=0 gives "#FF8000". A channel above 255
        /// produces more than two hex digits.
        /// </summary>
        public string GetHex()
        {
            // X2 pads each channel to at least two uppercase hex digits, so R=10 gives "0A". A
            // negative channel such as -1 prints as "FFFFFFFF", since no range check comes before
            // the format.
            return string.Format("#{0:X2}{1:X2}{2:X2}", this.R, this.G, this.B);
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            try
            {
                // Alpha is read first and stored like the other channels. No channel is clamped to
                // 0 to 255.
                A = SerializationHelpers.GetAttributeInt("A", reader);
                R = SerializationHelpers.GetAttributeInt("R", reader);
                G = SerializationHelpers.GetAttributeInt("G", reader);
                B = SerializationHelpers.GetAttributeInt("B", reader);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            try
            {
                XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
        }
    }
}
