/*
 * Holds a four-part version number that can travel as XML or JSON. For XML, its own
 * IXmlSerializable methods write and read Major, Minor, Build and Revision child elements in that
 * order; for JSON, the property attributes name the fields. Equals compares the four parts, while
 * GetHashCode keeps the default object hash.
 */
using System;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using MineVik.Utility;
using Newtonsoft.Json;

namespace MineVik.Data.Ocean
{
    public class WebServiceVersion : IXmlSerializable
    {
        private int _Major;
        private int _Minor;
        private int _Build;
        private int _Revision;

        [XmlElement]
        [JsonProperty("Major")]
        public int Major
        {
            get { return _Major; }
            set { _Major = value; }
        }

        [XmlElement]
        [JsonProperty("Minor")]
        public int Minor
        {
            get { return _Minor; }
            set { _Minor = value; }
        }

        [XmlElement]
        [JsonProperty("Build")]
        public int Build
        {
            get { return _Build; }
            set { _Build = value; }
        }

        [XmlElement]
        [JsonProperty("Revision")]
        public int Revision
        {
            get { return _Revision; }
            set { _Revision = value; }
        }

        public WebServiceVersion()
        {
        }

        public WebServiceVersion(int major, int minor, int build, int revision)
        {
            _Major = major;
            _Minor = minor;
            _Build = build;
            _Revision = revision;
        }

        public override string ToString()
        {
            return String.Format("{0}.{1}.{2}.{3}", Major, Minor, Build, Revision);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Returns a new all-zero instance on each call, so compare the result with Equals rather
        /// than by reference.
        /// </summary>
        public static WebServiceVersion Empty()
        {
            return new WebServiceVersion(0, 0, 0, 0);
        }

        /// <summary>
        /// Two versions are equal when all four parts match; for any other object, including null,
        /// the result falls back to base equality.
        /// </summary>
        public override bool Equals(object obj)
        {
            try
            {
                var objVer = obj as WebServiceVersion;
                if (objVer != null)
                {
                    return objVer.Major == Major &&
                           objVer.Minor == Minor &&
                           objVer.Build == Build &&
                           objVer.Revision == Revision;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return base.Equals(obj);
        }

        #region IXmlSerializable Members

        /// <summary>
        /// No schema is supplied for this type, so null is returned.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            try
            {
                // XNode.ReadFrom consumes the whole element and moves the reader past it. If a
                // child element is missing or is not an integer, the exception is handled: the
                // parts already read keep their new values, and the rest stay as they were.
                var xe = XNode.ReadFrom(reader) as XElement;
                _Major = Int32.Parse(xe.Element("Major").Value);
                _Minor = Int32.Parse(xe.Element("Minor").Value);
                _Build = Int32.Parse(xe.Element("Build").Value);
                _Revision = Int32.Parse(xe.Element("Revision").Value);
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
                // The element names and their order match what ReadXml looks up.
                writer.WriteElementString("Major", _Major.ToString());
                writer.WriteElementString("Minor", _Minor.ToString());
                writer.WriteElementString("Build", _Build.ToString());
                writer.WriteElementString("Revision", _Revision.ToString());
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
        }

        #endregion
    }
}
