/*
 * Describes one image file by its name, existence flag, size, cropped flag and two timestamps, and
 * serializes through data contracts, Json.NET property names and a custom IXmlSerializable path.
 * The XML path stores every value as an attribute on a single element. WriteXml emits the
 * attributes and ReadXml reads them back by the same names, then skips past the element. Both XML
 * methods pass any exception to ExceptionHandler rather than letting it escape.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;
using MineVik.Utility;
using MineVik.DataModel.Core.Images;
using Newtonsoft.Json;


namespace MineVik.DataModel.Images
{
	[DataContract(Name = "ImageInfo", Namespace = "")]
	public class ImageInfo : IImageInfo, IXmlSerializable
	{
		/// <summary>
		/// Defaults give a fresh instance an empty name, zero size and false flags; the two
		/// DateTime auto-properties start at DateTime.MinValue.
		/// </summary>
		private string _FileName = String.Empty;
		private bool _FileExists = false;
		private long _FileSize = 0;
		private bool _CroppedImage = false;

		[DataMember()]
		[JsonProperty("FileName")]
		public string FileName
		{
			get { return _FileName; }
			set { _FileName = value; }
		}

		[DataMember()]
		[JsonProperty("FileExists")]
		public bool FileExists
		{
			get { return _FileExists; }
			set { _FileExists = value; }
		}

		[DataMember()]
		[JsonProperty("FileSize")]
		public long FileSize
		{
			get { return _FileSize; }
			set { _FileSize = value; }
		}

		[DataMember()]
		[JsonProperty("DateLastModified")]
		public DateTime DateLastModified { get; set; }
		
		[DataMember()]
		[JsonProperty("DateCreated")]
		public DateTime DateCreated { get; set; }
		
		[DataMember()]
		[JsonProperty("CroppedImage")]
		public bool CroppedImage
		{
			get { return _CroppedImage; }
			set { _CroppedImage = value; }
		}

		public ImageInfo()
		{
		}

		#region IXmlSerializable Members

		public XmlSchema GetSchema()
		{
			// Returning null is the usual IXmlSerializable answer; the XML shape is defined only
			// by ReadXml and WriteXml.
			return null;
		}

		public void ReadXml(XmlReader reader)
		{
			try
			{
				this.FileName = SerializationHelpers.GetAttributeStr("FileName", reader);
				this.FileExists = SerializationHelpers.GetAttributeBool("FileExists", reader);
				this.FileSize = SerializationHelpers.GetAttributeInt64("FileSize", reader);
				this.CroppedImage = SerializationHelpers.GetAttributeBool("CroppedImage", reader);
				this.DateLastModified = SerializationHelpers.GetAttributeDate("DateLastModified", reader);
				this.DateCreated = SerializationHelpers.GetAttributeDate("DateCreated", reader);
			}
			catch (Exception ex)
			{
				// The failure is handed off, not rethrown, so properties after the failing one
				// keep their earlier values.
				ExceptionHandler.HandleException(ex, true);
			}
			// This runs after the try block, so the reader is advanced past this element even when
			// reading an attribute threw.
			reader.Skip();
		}

		/// <summary>
		/// Each value becomes an attribute of the current element. Booleans and numbers use ToString, and both
		/// dates go through ToUTCTimeString.
		/// </summary>
		public void WriteXml(XmlWriter writer)
		{
			try
			{
				writer.WriteAttributeString("FileName", this.FileName);
				writer.WriteAttributeString("FileExists", this.FileExists.ToString());
				writer.WriteAttributeString("FileSize", this.FileSize.ToString());
				writer.WriteAttributeString("CroppedImage", this.CroppedImage.ToString());
				writer.WriteAttributeString("DateLastModified", DataHelpers.ToUTCTimeString(this.DateLastModified));
				writer.WriteAttributeString("DateCreated", DataHelpers.ToUTCTimeString(this.DateCreated));
			}
			catch (Exception ex)
			{
				// Write failures are handed to ExceptionHandler and not rethrown, so the writer
				// may be left with only some of the attributes.
				ExceptionHandler.HandleException(ex, true);
			}
		}

		#endregion
	}
}
