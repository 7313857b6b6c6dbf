/*
 * Sends treatment card entries to the server and reads a patient's treatment notes. AddEntry
 * encrypts the comment and field values in place for server sessions, then sends the entry as XML
 * or JSON and returns the server's boolean. GetPatientTreatmentNotes reads notes from a path keyed
 * by patient id.
 */
using System;
using System.Text;

using Newtonsoft.Json;

using MineVik.Utility;
using MineVik.Data.Core.Ocean;
using MineVik.Data.Ocean.Core;
using MineVik.DataModel;
using MineVik.DataModel.TreatmentCard;

namespace MineVik.Data.Ocean
{
    public class TreatmentCardProxy : ProxyBase
    {
        #region Constructor
        public TreatmentCardProxy(OceanBase ocean)
            : base(ocean)
        {
        }
        #endregion

        /// <summary>
        /// Returns false for a null entry, an empty reply or any exception.
        /// </summary>
        public bool AddEntry(TxCardEntry entry)
        {
            bool result = false;

            try
            {
                if (entry == null)
                    return result;

                string action = "/TreatmentCard/AddEntry";

                Uri url = new Uri(this.Ocean.BaseURL.ToString() + action);

                if (this.Ocean.IsOceanServerSession())
                {
                    OceanCrypto ocnCrypto = new OceanCrypto(this.Ocean);
                    // The caller's entry is changed in place, so sending the same entry again
                    // encrypts the already encrypted text; a null comment is sent as an encrypted
                    // empty string.
                    entry.Comment = Convert.ToBase64String(ocnCrypto.EncryptData(UTF8Encoding.UTF8.GetBytes(entry.Comment ?? string.Empty)));

                    // encrypt TxFieldValues
                    if (entry.FieldValues != null)
                    {
                        foreach (TxCardFieldValue item in entry.FieldValues)
                        {
                            // Null field values likewise become encrypted empty strings.
                            item.Value = Convert.ToBase64String(ocnCrypto.EncryptData(UTF8Encoding.UTF8.GetBytes(item.Value ?? string.Empty)));
                        }
                    }
                }

                // The entry is serialized after encryption, so for server sessions the request
                // carries only the encrypted text.
                string data = (this.Ocean.IsOceanServerSession() ? SerializationHelpers.SerializeObjectToXmlString(entry) : JsonConvert.SerializeObject(entry));

                string responseString = this.Ocean.GetResponseString(url, data);

                if (!string.IsNullOrEmpty(responseString))
                {
                    if (this.Ocean.IsOceanServerSession())
                    {
                        result = SerializationHelpers.DeserializeObjectFromXmlString<bool>(responseString);
                    }
                    else
                    {
                        result = JsonConvert.DeserializeObject<bool>(responseString);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

            return result;
        }

        /// <summary>The patient's treatment notes; the id goes into the path in "B" format.</summary>
        public string GetPatientTreatmentNotes(Guid patientId)
        {
            string path = ReplaceValue("/dapi/PatientTreatmentNotes/{patientId}", "patientId", patientId.ToString("B"));
            // There is no exception handling here, so request failures reach the caller.
            string body = Ocean.GetResponseString(new Uri(Ocean.BaseURL + path));
            // The body is a JSON string literal, so deserializing it removes the quotes and
            // escapes; an empty body gives null.
            return string.IsNullOrEmpty(body) ? null : JsonConvert.DeserializeObject<string>(body);
        }
    }
}
