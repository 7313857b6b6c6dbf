using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.IO;
using System.Reflection;

namespace MineVik.Utility
{
    /// <summary>
    /// Class that provides a ton of static methods that are useful
    /// for serializing and deserializing data.
    /// </summary>
	public static class SerializationHelpers
	{
	    #region XML Serialization

        #region Serializer Cache

        /// <summary>
        /// Cache dictionary to hold our serializer objects. Re-creating a new
        /// XmlSerializer causes very high overhead to re-initialize each time,
        /// so serializers are kept by type, root element and namespace. See:
        /// http://support.microsoft.com/kb/886385
        /// </summary>
        static Dictionary<string, XmlSerializer> _Serializers = new Dictionary<string, XmlSerializer>();


        #endregion

        #region Serialize object to Xml

        /// <summary>
        /// Serializes an object to an Xml string.
        /// </summary>
        public static string SerializeObjectToXmlString(object obj, bool omit_declaration = false)
        {
            // A null type makes the full overload use the runtime type of obj, and empty root and
            // namespace keep the type's own root element with no default namespace.
            return SerializationHelpers.SerializeObjectToXmlString(obj, null, string.Empty, string.Empty, omit_declaration);
        }

        /// <summary>
        /// Serializes an object instance to an Xml string.
        /// </summary>
        /// <param name="obj">Object to serialize. Can be any object type</param>
        /// <param name="objType">The type of the object we are serializing.</param>
        /// <param name="sRootElement">Optional name for the root element of the XML Dom.</param>
        /// <param name="defaultNameSpace">Optional default namespace of the root element.</param>
        /// <param name="omit_declaration">Determines whether the Xml declaration is left out.</param>
        /// <returns>XML as string</returns>
        public static string SerializeObjectToXmlString(object obj, Type objType, string sRootElement, string defaultNameSpace, bool omit_declaration = false)
        {            
            // The builder is created outside the try, so a null object returns an empty string.
            StringBuilder sb = new StringBuilder();

            try
            {                                               
                if (obj != null)
                {
                    if (objType == null)
                        objType = obj.GetType();

                    XmlSerializer ser = null;
                    string serialKey = string.Empty;
                    // The cache key joins the type's full name, root name and namespace with
                    // underscores, e.g. "Ns.Order_OrderRoot_urn:x", so each combination gets its
                    // own serializer.
                    if (!string.IsNullOrEmpty(sRootElement))
                        serialKey = objType.FullName + "_" + sRootElement;
                    else
                        serialKey = objType.FullName;
                    if (!string.IsNullOrEmpty(defaultNameSpace))
                        serialKey = serialKey + "_" + defaultNameSpace;

                    // Dictionary.Add below throws on an existing key, so this lookup must build
                    // exactly the same key as the one that is added.
                    if (_Serializers.ContainsKey(serialKey))
                        ser = _Serializers[serialKey];
                    else
                    {

                        // A root name replaces the type's own root element through
                        // XmlRootAttribute; no extra types are registered on this path.
                        if (!string.IsNullOrEmpty(sRootElement))
                            ser = new XmlSerializer(objType, null, null, new XmlRootAttribute(sRootElement), defaultNameSpace);
                        else
                        {
                            Type[] extraTypes = null;
                            var typeInfo = objType.GetTypeInfo();
                            // For List<T> the element type is registered as an extra type, e.g.
                            // List<Customer> gives { Customer }; other generic types get none.
                            if (typeInfo.IsGenericType)
                            {
                                if (objType.GetGenericTypeDefinition() == typeof(List<>))
                                {
                                    Type t = typeInfo.GenericTypeArguments[0];
                                    extraTypes = new Type[] { t };
                                }
                            }
                            if(extraTypes!=null)
                                ser = new XmlSerializer(objType, null, extraTypes, null, defaultNameSpace);
                            else
                                ser = new XmlSerializer(objType, defaultNameSpace);
                        }
                        _Serializers.Add(serialKey, ser);
                    }

                    // Supplying this list replaces the namespace declarations the serializer would
                    // otherwise add, so only the default namespace is declared on the root.
                    XmlSerializerNamespaces ns = null;
                    if (!string.IsNullOrEmpty(defaultNameSpace))
                    {
                        ns = new XmlSerializerNamespaces();
                        ns.Add(string.Empty, defaultNameSpace);
                    }

                    // StringWriter normally reports UTF-16; this wrapper reports UTF-8, so the XML
                    // declaration says encoding="utf-8".
                    StringWriter sw = new StringWriterWithEncoding(sb, Encoding.UTF8);

					// OmitXmlDeclaration decides whether the <?xml ...?> header is written at all.
					var settings = new XmlWriterSettings() { Async = false, OmitXmlDeclaration = omit_declaration };
                    var writer = XmlWriter.Create(sw, settings);

                    if (ns == null)
                        ser.Serialize(writer, obj); 
                    else
                        ser.Serialize(writer, obj, ns);                    
                    // The XmlWriter buffers output, so it must be flushed before the StringWriter
                    // is disposed. The text lives in sb, and disposing the writer does not clear
                    // it.
                    writer.Flush();                    
                    sw.Flush();
                    sw.Dispose();
                    writer = null;
                                      
                }
            }
            catch(Exception e)
            {
                // Errors are reported here and not rethrown; the caller gets whatever text is in
                // the builder.
                ExceptionHandler.HandleException(e);
            }

            return sb.ToString();
        }

        #endregion

        #region Xml String parsing

        /// <summary>
        /// Returns an attribute as a string.
        /// </summary>
        /// <param name="attributeName">Attribute Name to retrieve.</param>
        /// <param name="reader">XmlReader instance to use.</param>
        public static string GetAttributeStr(string attributeName, XmlReader reader)
        {
			// A null reader and a missing attribute both give an empty string, never null. The
			// typed getters below rely on this.
			string retVal = string.Empty;
	
	        if (reader != null)
        		retVal = reader.GetAttribute(attributeName);
            if (retVal == null)
                retVal = string.Empty;

            return retVal;
        }

        /// <summary>
        /// Returns an attribute as a Date.
        /// </summary>
        /// <param name="attributeName">Attribute Name to retrieve.</param>
        /// <param name="reader">XmlReader instance to use.</param>
        public static DateTime GetAttributeDate(string attributeName, XmlReader reader)
        {
			// A missing or unparsable value gives DateTime.MinValue. Parsing follows the current
			// culture.
			string sVal = SerializationHelpers.GetAttributeStr(attributeName, reader);
			DateTime dt = DateTime.MinValue;
			DateTime.TryParse(sVal, out dt);

			return dt;
        }

        /// <summary>
        /// Returns an attribute as a bool.
        /// </summary>
        /// <param name="attributeName">Attribute Name to retrieve.</param>
        /// <param name="reader">XmlReader instance to use.</param>
        public static bool GetAttributeBool(string attributeName, XmlReader reader)
        {
			// bool.TryParse accepts "true" and "false" in any letter case, but not "1" or "0";
			// anything else gives false.
			string sVal = SerializationHelpers.GetAttributeStr(attributeName, reader);
			bool bVal = false;
			bool.TryParse(sVal, out bVal);

			return bVal;
        }

        /// <summary>
        /// Returns an attribute as a decimal.
        /// </summary>
        /// <param name="attributeName">Attribute Name to retrieve.</param>
        /// <param name="reader">XmlReader instance to use.</param>
        public static decimal GetAttributeDec(string attributeName, XmlReader reader)
        {
			// A missing or unparsable value gives 0. The value is read in the invariant culture,
			// as the server writes it, whatever the device's decimal separator.
			string sVal = SerializationHelpers.GetAttributeStr(attributeName, reader);
			decimal dVal = 0;
			decimal.TryParse(sVal, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out dVal);

			return dVal;
        }

        /// <summary>
        /// Returns an attribute as integer.
        /// </summary>
        /// <param name="attributeName">Attribute Name to retrieve.</param>
        /// <param name="reader">XmlReader instance to use.</param>
        public static int GetAttributeInt(string attributeName, XmlReader reader)
        {                                
			// Values outside Int32 range, such as "3000000000", fail to parse and give 0 rather
			// than being clamped.
			string sVal = SerializationHelpers.GetAttributeStr(attributeName, reader);
			int iVal = 0;
			int.TryParse(sVal, out iVal);

			return iVal;
        }

        /// <summary>
        /// Returns an attribute as a short (int16).
        /// </summary>
        /// <param name="attributeName">Attribute Name to retrieve.</param>
        /// <param name="reader">XmlReader instance to use.</param>
        public static short GetAttributeInt16(string attributeName, XmlReader reader)
        {
            // Values outside Int16 range, such as "40000", give 0.
            string sVal = SerializationHelpers.GetAttributeStr(attributeName, reader);
            short iVal = 0;
            short.TryParse(sVal, out iVal);
            return iVal;
        }

        /// <summary>
        /// Returns an attribute as a long (int64).
        /// </summary>
        /// <param name="attributeName">Attribute Name to retrieve.</param>
        /// <param name="reader">XmlReader instance to use.</param>
        public static long GetAttributeInt64(string attributeName, XmlReader reader)
        {
            // A missing, unparsable or out-of-range value gives 0.
            string sVal = SerializationHelpers.GetAttributeStr(attributeName, reader);
            long iVal = 0;
            long.TryParse(sVal, out iVal);
            return iVal;
        }

        /// <summary>
        /// Returns an attribute as an enum. 
        /// dt = SerializationHelpers.GetAttributeEnum<WeekdaysOld>("Weekdays",Reader);
        /// </summary>
        /// <param name="attributeName">Attribute Name to retrieve.</param>
        /// <param name="reader">XmlReader instance to use.</param>
        public static T GetAttributeEnum<T>(string attributeName, XmlReader reader)
        {
			// Unlike the other getters, Enum.Parse throws on an unknown name and is
			// case-sensitive. A missing attribute gives default(T), the enum's zero value.
			string def = SerializationHelpers.GetAttributeStr(attributeName, reader);
							
			if (!string.IsNullOrEmpty(def))
				return (T) Enum.Parse(typeof(T), def);

			return default(T);
        }

        #endregion

        #region XML Deserialization

        /// <summary>
        /// Deserializes an XML element into an object instance of the
        /// specific type.
        /// </summary>
        /// <param name="node">An XElement that represents the Xml to deserialize.</param>
        /// <returns>Object of the type you're deserializing or default on error</returns>
        public static T DeserializeObjectFromXElement<T>(XElement node)
        {            
            // A null namespace keys the cached serializer by the type name alone.
            return SerializationHelpers.DeserializeObjectFromXElement<T>(node, null);
        }

        /// <summary>
        /// Deserializes an object from an XElement instance.
        /// Use this method if you are working with Linq to Xml and
        /// already have an XElement that contains your Xml.
        /// </summary>
        /// <param name="element">An XElement instance that contains the Xml to be deserialized.</param>
        /// <param name="defaultnamespace">Default namespace used on the root element</param>
        /// <returns>Object of the type you're deserializing or default on error</returns>         
		public static T DeserializeObjectFromXElement<T>(XElement element, string defaultnamespace)
        {            
            T objReturn = default(T);
            
			try
			{
                XmlReader node = element.CreateReader();

				XmlSerializer ser = null;
				// This key format matches the one DeserializeObjectFromXmlString and the
				// serializer above build for the same type and namespace. Whichever call runs
				// first decides how the shared cached serializer was constructed.
				string serialKey = string.Empty;
				if (!string.IsNullOrEmpty(defaultnamespace))
					serialKey = typeof(T).FullName + "_" + defaultnamespace;
				else
					serialKey = typeof(T).FullName;
	
				if (_Serializers.ContainsKey(serialKey))
					ser = _Serializers[serialKey];
				else
				{

					if (!string.IsNullOrEmpty(defaultnamespace))
						ser = new XmlSerializer(typeof(T), defaultnamespace);
					else
						ser = new XmlSerializer(typeof(T));

					_Serializers.Add(serialKey, ser);
				}


                // XmlSerializer wraps malformed or mismatched XML in InvalidOperationException,
                // which is reported separately below.
                objReturn = (T)ser.Deserialize(node);
               
			}
			catch (InvalidOperationException ioe)
			{
				// InvalidOperationException is reported with false as the second argument; all
				// other exceptions use the handler's default.
				ExceptionHandler.HandleException(ioe,false);

			}
			catch (Exception e)
			{
				ExceptionHandler.HandleException(e);
			}
			
			// On any failure the caller receives default(T), e.g. null for reference types.
			return objReturn;
            
        }

        public static void DeserializeObjectFromXmlStringToList<T>(string strXml)
        {
        }

		/// <summary>
        /// Deserializes an XML string into an object instance of the
        /// specific type.
        /// </summary>        
        /// <param name="strXml">XML string to convert into an object</param>        
        /// <returns>Object of the type you're deserializing or default on error</returns>        
        public static T DeserializeObjectFromXmlString<T>(string strXml)
        {
            return SerializationHelpers.DeserializeObjectFromXmlString<T>(strXml, null, null);
        }

        public static T DeserializeObjectFromXmlString<T>(string strXml, Type[] extraTypes)
        {
            return SerializationHelpers.DeserializeObjectFromXmlString<T>(strXml, null, extraTypes);
        }

        /// <summary>
        /// Deserializes an array of objects from an Xml string
        /// </summary>
        /// <param name="strXml">XML string</param>
        public static T[] DeserializeArrayFromXmlString<T>(string strXml)
        {
            return SerializationHelpers.DeserializeArrayFromXmlString<T>(strXml,null);
        }

        /// <summary>
        /// Deserializes an XML string into an object instance of the
        /// specific type.
        /// </summary>
        /// <param name="strXml">XML string to convert into an object</param>
        /// <param name="defaultnamespace">Default namespace used on the root element</param>
        /// <param name="extraTypes">Optional additional types known to the serializer</param>
        /// <returns>Object of the type you're deserializing or default on error</returns>        
		public static T DeserializeObjectFromXmlString<T>(string strXml, string defaultnamespace,  Type[] extraTypes)
		{            
            T objReturn=default(T);

            StringReader sr = null;
            try
            {
                XmlSerializer ser = null;
                string serialKey = string.Empty;
                // When a namespace is given, extraTypes is left out of both the key and the
                // serializer.
                if (!string.IsNullOrEmpty(defaultnamespace))
                    serialKey = typeof(T).FullName + "_" + defaultnamespace;
                else
                {
                    serialKey = typeof(T).FullName;
                    // Each extra type's full name is appended in order, e.g.
                    // "Ns.Box_Ns.Apple_Ns.Pear". The same types in another order get a separate
                    // key and serializer.
                    if (extraTypes != null)
                    {
                        foreach(Type t in extraTypes)
                        serialKey = serialKey + "_" + t.FullName;
                    }
                }
                if (_Serializers.ContainsKey(serialKey))                
                    ser = _Serializers[serialKey];
                else
                {
        
                    if (!string.IsNullOrEmpty(defaultnamespace))
                        ser = new XmlSerializer(typeof(T), defaultnamespace);
                    else
                        ser = new XmlSerializer(typeof(T), extraTypes);

                    _Serializers.Add(serialKey, ser);
                }

                
                // A null strXml makes the StringReader constructor throw; the general handler
                // catches it and default(T) is returned.
                sr = new StringReader(strXml);
				var reader = XmlReader.Create(sr);
                objReturn = (T)ser.Deserialize(reader);
			}
			catch(InvalidOperationException ioe)
			{
				ExceptionHandler.HandleException(ioe,false);
					
			}
			catch(Exception e)
			{
				ExceptionHandler.HandleException(e);
			}
			finally
			{
				// The reader is disposed whether or not deserialization succeeded.
				if (sr!=null)
					sr.Dispose();

				sr = null;
			}

			return objReturn;
            
        }

        /// <summary>
        /// Deserializes an array of objects from an Xml string
        /// </summary>
        /// <param name="strXml">XML string</param>
        /// <param name="defaultnamespace">Default namespace used on the root element</param>
        public static T[] DeserializeArrayFromXmlString<T>(string strXml, string defaultnamespace)
        {
            T[] objReturn = null;

            StringReader sr = null;
            try
            {
                XmlSerializer ser = null;
                string serialKey = string.Empty;
                // The array type name is appended, e.g. "Ns.Item_Ns.Item[]", so the array
                // serializer never shares an entry with the serializer for T itself.
                if (!string.IsNullOrEmpty(defaultnamespace))
                    serialKey = typeof(T).FullName + "_" + defaultnamespace + "_" + typeof(T).MakeArrayType().FullName;
                else
                    serialKey = typeof(T).FullName + "_" + typeof(T).MakeArrayType().FullName;

                if (_Serializers.ContainsKey(serialKey))
                    ser = _Serializers[serialKey];
                else
                {

                    // The root element for T[] defaults to "ArrayOf" plus the type name, e.g.
                    // <ArrayOfItem>.
                    if (!string.IsNullOrEmpty(defaultnamespace))
                        ser = new XmlSerializer(typeof(T).MakeArrayType(), null, new Type[] { typeof(T) }, null, defaultnamespace);
                    else
                        ser = new XmlSerializer(typeof(T).MakeArrayType(), new System.Type[] { typeof(T) });

                    _Serializers.Add(serialKey, ser);
                }


                sr = new StringReader(strXml);                
                objReturn = (T[])ser.Deserialize(sr);
            }
            catch (InvalidOperationException ioe)
            {
                ExceptionHandler.HandleException(ioe, false);

            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }
            finally
            {
                if (sr != null)
                    sr.Dispose();

                sr = null;
            }

            // On failure this returns null, not an empty array.
            return objReturn;

        }
		
		#endregion
        #endregion
	}
}
