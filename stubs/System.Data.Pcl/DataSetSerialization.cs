// Stands in for the platform IDataSetSerialization of System.Data.Pcl. Wire format:
// XML  = System.Data's DataSet XML with its inline schema; in it every string value is
//        Base64(AES-CBC/PKCS7(UTF-8 text)) under the session key and IV.
// JSON = Json.NET's DataSet form: {"TableName":[{"Column":value,...},...],...}.
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

[assembly: Xamarin.Forms.Dependency(typeof(System.Data.Pcl.DataSetSerialization))]

namespace System.Data.Pcl
{
    public interface IDataSetSerialization
    {
        DataSet FromXml(string xml, byte[] key, byte[] iv);
        DataSet FromJson(string json);
        string ToXml(DataSet dataSet, byte[] key, byte[] iv);
        string ToJson(DataSet dataSet);
    }

    public class DataSetSerialization : IDataSetSerialization
    {
        public DataSet FromXml(string xml, byte[] key, byte[] iv)
        {
            var source = new System.Data.DataSet();
            using (var reader = new StringReader(xml))
                source.ReadXml(reader, XmlReadMode.ReadSchema);
            using (var aes = CreateAes(key, iv))
                Transform(source, text => Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromBase64String(text), aes.IV)));
            return FromSystem(source);
        }

        public DataSet FromJson(string json) => FromSystem(JsonConvert.DeserializeObject<System.Data.DataSet>(json));

        public string ToXml(DataSet dataSet, byte[] key, byte[] iv)
        {
            System.Data.DataSet target = ToSystem(dataSet);
            using (var aes = CreateAes(key, iv))
                Transform(target, text => Convert.ToBase64String(aes.EncryptCbc(Encoding.UTF8.GetBytes(text), aes.IV)));
            using (var writer = new StringWriter())
            {
                target.WriteXml(writer, XmlWriteMode.WriteSchema);
                return writer.ToString();
            }
        }

        public string ToJson(DataSet dataSet) => JsonConvert.SerializeObject(ToSystem(dataSet));

        static Aes CreateAes(byte[] key, byte[] iv)
        {
            Aes aes = Aes.Create();
            aes.Key = key;
            aes.IV = iv;
            return aes;
        }

        static void Transform(System.Data.DataSet dataSet, Func<string, string> transform)
        {
            foreach (System.Data.DataTable table in dataSet.Tables)
                foreach (DataColumn column in table.Columns)
                    if (column.DataType == typeof(string))
                        foreach (System.Data.DataRow row in table.Rows)
                            if (row[column] is string text)
                                row[column] = transform(text);
        }

        static DataSet FromSystem(System.Data.DataSet source)
        {
            var result = new DataSet();
            if (source == null)
                return result;
            foreach (System.Data.DataTable table in source.Tables)
            {
                var copy = new DataTable(table.TableName);
                copy.Merge(table);
                copy.AcceptChanges();
                result.Tables.Add(copy);
            }
            return result;
        }

        static System.Data.DataSet ToSystem(DataSet dataSet)
        {
            var target = new System.Data.DataSet();
            foreach (DataTable table in dataSet.Tables)
            {
                var copy = new System.Data.DataTable(table.TableName);
                copy.Merge(table);
                target.Tables.Add(copy);
            }
            return target;
        }
    }
}
