/*
 * Describes one image slot in a layout: type and view codes plus position and size, stored in XML
 * as attributes only. ImageTypeCode joins the two codes as decimal text, and ImageType parses that
 * text back into a single number.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using MineVik.DataModel.Core.Images;
using MineVik.Utility;
using Newtonsoft.Json;

namespace MineVik.DataModel.Images
{
    [DataContract]
    public class LayoutImage : ILayoutImage, IXmlSerializable
    {
        #region Public properties

        [JsonProperty("Type")]

        public int Type { get; set; }

        [JsonProperty("View")]

        public int View { get; set; }

        [JsonProperty("X")]
        public int X { get; set; }

        [JsonProperty("Y")]
        public int Y { get; set; }

        [JsonProperty("Height")]
        public int Height { get; set; }

        [JsonProperty("Width")]
        public int Width { get; set; }

        /// <summary>
        /// The codes are joined as text rather than added; for example, Type 3 and View 12 give
        /// "312".
        /// </summary>
        public string ImageTypeCode { get { return this.Type.ToString() + this.View.ToString(); } }

        public int ImageType
        {
            get
            {
                int retVal = -1;
                // TryParse sets retVal to 0 when parsing fails, such as for a negative View
                // ("1-2") or a result too large for int, so a failure returns 0 rather than -1.
                int.TryParse(this.ImageTypeCode, out retVal);
                return retVal;
            }
        }
        #endregion

        #region IXmlSerializable methods

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads attributes only, then moves past the element.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            try
            {
                this.Type = SerializationHelpers.GetAttributeInt("Type", reader);
                this.View = SerializationHelpers.GetAttributeInt("View", reader);
                this.X = SerializationHelpers.GetAttributeInt("X", reader);
                this.Y = SerializationHelpers.GetAttributeInt("Y", reader);
                this.Height = SerializationHelpers.GetAttributeInt("Height", reader);
                this.Width = SerializationHelpers.GetAttributeInt("Width", reader);
                // MoveToElement returns the reader to the element node from any attribute the
                // helpers moved to, and Skip then moves it past the whole element, leaving the
                // caller at the next node.
                reader.MoveToElement();
                reader.Skip();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            try
            {
                // Only attributes are written, with no child content, which matches ReadXml
                // reading attributes and then skipping the element.
                writer.WriteAttributeString("Type", this.Type.ToString());
                writer.WriteAttributeString("View", this.View.ToString());
                writer.WriteAttributeString("X", this.X.ToString());
                writer.WriteAttributeString("Y", this.Y.ToString());
                writer.WriteAttributeString("Height", this.Height.ToString());
                writer.WriteAttributeString("Width", this.Width.ToString());
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
        }
        #endregion
    }
}
