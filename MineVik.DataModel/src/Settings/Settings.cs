/*
 * Stores device settings: device name, last server id, last appointment list type and a list of
 * servers. ReadXml and WriteXml define the XML form by hand: three attributes, then a Servers
 * element holding one Server element per entry, each of which reads and writes its own content.
 * Reading the Servers property prunes duplicates on every access, while WriteXml walks the field
 * directly and so writes whatever the collection holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using MineVik.DataModel.Core.Settings;
using MineVik.Utility;
using System.Runtime.Serialization;
using System.Xml.Schema;
using System.Collections.ObjectModel;

namespace MineVik.DataModel.Settings
{
    [DataContract]
    public class Settings : IXmlSerializable
    {
        int _LastApptListType = 0;
        [XmlAttribute]
        public int LastApptListType
        {
            get { return _LastApptListType; }
            set { _LastApptListType = value; }
        }

        /// <summary>
        /// Starts empty. Both the Servers setter and ReadXml swap in a different collection object,
        /// so handlers attached to the previous one stop seeing changes.
        /// </summary>
        ObservableCollection<Server> _Servers = new ObservableCollection<Server>();
        string _DeviceName = string.Empty;
        string _LastServerID = string.Empty;

        #region -Public Properties
        [XmlAttribute]
        public string DeviceName
        {
            get { return _DeviceName; }
            set { _DeviceName = value; }
        }

        [XmlAttribute]
        public string LastServerID
        {
            get { return _LastServerID; }
            set { _LastServerID = value; }
        }

        public ObservableCollection<Server> Servers
        {
            // Every read removes duplicates from the same collection in place, so handlers stay
            // attached. The first of each duplicate is kept.
            get
            {
                //Dedupe here
                ServerCompare comparer = new ServerCompare("Not Activated");
                // Walks backwards so RemoveAt never shifts an index still to be visited, and stops
                // at 1 because index 0 has no earlier entry. With A(client 1, key K), B(client 2,
                // key K) and C(client 1, key K), C matches A and is removed, while B differs in
                // client and stays.
                for (int i = _Servers.Count - 1; i > 0; i--)
                {
                    Server current = _Servers[i];
                    if (_Servers.Take(i).Any(s => comparer.Equals(s, current)))
                        _Servers.RemoveAt(i);
                }
                return _Servers;
            }
            set { _Servers = value; }
        }
        #endregion
        #region - Comparer for distinct server, only test 2 properties
        /// <summary>
        /// Two servers match only when both ClientID and ActivationKey are equal and neither key is
        /// the given not-activated value, so unactivated entries are never removed as duplicates.
        /// </summary>
        class ServerCompare : IEqualityComparer<Server>
        {
            string _default_activation_code;

            public ServerCompare(string def_activation_code)
            {
                _default_activation_code = def_activation_code;
            }
            public bool Equals(Server x, Server y)
            {
                if (x.ActivationKey == _default_activation_code || y.ActivationKey == _default_activation_code)
                    return false;
                else
                    if (x.ClientID == y.ClientID && x.ActivationKey == y.ActivationKey)
                        return true;
                    else
                        return false;
            }

            /// <summary>
            /// Hashes ClientID alone, which agrees with Equals because matching servers always
            /// share a ClientID.
            /// </summary>
            public int GetHashCode(Server server)
            {
                return server.ClientID.GetHashCode();
            }
        }
        #endregion
        #region -IXMLSerializable-
        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            try
            {
                _LastServerID = SerializationHelpers.GetAttributeStr("LastServerID", reader);
                _DeviceName = SerializationHelpers.GetAttributeStr("DeviceName", reader);
                _LastApptListType = SerializationHelpers.GetAttributeInt("LastApptListType", reader);

                // The field is emptied first and the parsed servers are built in a separate
                // collection. An exception while reading servers therefore leaves Servers empty
                // rather than half filled, and attributes read before the failure keep their
                // values.
                _Servers = new ObservableCollection<Server>();
                ObservableCollection<Server> ServersLocal = new ObservableCollection<Server>();
                reader.Read();

                if (reader.MoveToContent() == System.Xml.XmlNodeType.Element && reader.LocalName == "Servers")
                {
                    reader.Read();

                    // Reading stops at the first element that is not a Server; with no Servers
                    // element at all, the list stays empty.
                    while (reader.MoveToContent() == System.Xml.XmlNodeType.Element && reader.LocalName == "Server")
                    {
                        Server Server = new Server();
                        Server.ReadXml(reader);
                        ServersLocal.Add(Server);
                        reader.Read();
                    }
                }
                _Servers = ServersLocal;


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
                writer.WriteAttributeString("LastServerID", _LastServerID);
                writer.WriteAttributeString("DeviceName", _DeviceName);
                writer.WriteAttributeString("LastApptListType", _LastApptListType.ToString());

                writer.WriteStartElement("Servers");

                foreach (Server Server in _Servers)
                {
                    writer.WriteStartElement("Server");
                    Server.WriteXml(writer);
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
        }
        #endregion
    }
}
