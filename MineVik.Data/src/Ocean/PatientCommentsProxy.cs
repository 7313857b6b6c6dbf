/*
 * Wraps server routes for patient comments, comment types, billing parties and policies, patient
 * specialties and a patient looked up by specialty. Each reader fills patient ids into a path
 * template under the Ocean base URL, fetches the reply as a string and deserializes it. Every
 * result starts out empty, so callers get an empty list or a blank Patient when nothing comes
 * back. The single write sends a comment as JSON and reads back a bool. Exceptions raised in any
 * method are routed to ExceptionHandler.HandleException.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using MineVik.Utility;
using MineVik.Data.Core.Ocean;
using MineVik.DataModel.Patients;

namespace MineVik.Data.Ocean
{
    public class PatientCommentsProxy : ProxyBase
    {
        public PatientCommentsProxy(OceanBase ocean)
            : base(ocean)
        {
        }

        #region GET
        /// <summary>
        /// IEnumerable<PatientCommentView>
        /// </summary>
        public List<PatientCommentView> GetPatientCommentsByPatId(string patId, OceanProgressCallback progress)
        {
            // This is the only reader in the class that passes a progress callback with its
            // request.
            List<PatientCommentView> list = new List<PatientCommentView>();           
            try
            {
                string methodPath = "/PatientComments/GetPatientCommentsViewsByPatID?patId={patID}";
                methodPath = ReplaceValue(methodPath, "patID", patId);
                Uri path = new Uri(Ocean.BaseURL + methodPath);
                string item = Ocean.GetResponseString(path, progress);
                if (!string.IsNullOrEmpty(item))
                {
                    // Newtonsoft turns a JSON body of null into null, so only a missing or empty
                    // body keeps the empty list.
                    list = JsonConvert.DeserializeObject<List<PatientCommentView>>(item);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return list;
        }

        /// <summary>
        /// IEnumerable<PatientCommentType>
        /// </summary>
        public List<PatientCommentType> GetAllPatientCommentTypes()
        {
            // The route takes no parameters and returns every comment type, so no placeholder
            // needs filling.
            List<PatientCommentType> list = new List<PatientCommentType>();            
            try
            {
                string methodPath = "/PatientComments/GetAllPatientCommentTypes";
                Uri path = new Uri(Ocean.BaseURL + methodPath);
                string item = Ocean.GetResponseString(path);
                if (!string.IsNullOrEmpty(item))
                {
                    list = JsonConvert.DeserializeObject<List<PatientCommentType>>(item);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return list;
        }

        /// <summary>
        /// IEnumerable<PatientBillingParty>
        /// </summary>
        public List<PatientBillingParty> GetPatientBillingPartiesByPatId(string patId)
        {
            List<PatientBillingParty> list = new List<PatientBillingParty>();            
            try
            {
                // Billing parties are served from the PatientComments route, like the comments
                // themselves.
                string methodPath = "/PatientComments/GetPatientBillingPartiesByPatientId?patId={patID}";
                methodPath = ReplaceValue(methodPath, "patID", patId);
                Uri path = new Uri(Ocean.BaseURL + methodPath);
                string item = Ocean.GetResponseString(path);
                if (!string.IsNullOrEmpty(item))
                {
                    list = JsonConvert.DeserializeObject<List<PatientBillingParty>>(item);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return list;
        }

        /// <summary>
        /// IEnumerable<BillingPartyOrPolicy>
        /// </summary>
        public List<BillingPartyOrPolicy> GetPatientBillingPartiesAndPoliciesByPatientId(string patId)
        {
            List<BillingPartyOrPolicy> list = new List<BillingPartyOrPolicy>();            
            try
            {
                // Parties and policies arrive mixed in a single list of BillingPartyOrPolicy
                // items.
                string methodPath = "/PatientComments/GetPatientBillingPartiesAndPolicies?patId={patID}";
                methodPath = ReplaceValue(methodPath, "patID", patId);
                Uri path = new Uri(Ocean.BaseURL + methodPath);
                string item = Ocean.GetResponseString(path);
                if (!string.IsNullOrEmpty(item))
                {
                    list = JsonConvert.DeserializeObject<List<BillingPartyOrPolicy>>(item);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return list;
        }

        /// <summary>
        /// IEnumerable<PatientSpecialty>
        /// </summary>
        public List<PatientSpecialty> GetPatientSpecialtiesByPatId(string patId)
        {
            List<PatientSpecialty> list = new List<PatientSpecialty>();
            
            try
            {
                // This method and GetPatientByStId use the PatientSpecialty route rather than
                // PatientComments.
                string methodPath = "/PatientSpecialty/GetPatientSpecialtiesByPatId?patId={patID}";
                methodPath = ReplaceValue(methodPath, "patID", patId);
                Uri path = new Uri(Ocean.BaseURL + methodPath);
                string item = Ocean.GetResponseString(path);
                if (!string.IsNullOrEmpty(item))
                {
                    list = JsonConvert.DeserializeObject<List<PatientSpecialty>>(item);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return list;
        }

        public bool AddOrUpdateOrDeletePatientComment(PatientCommentView patientComment)
        {
            // Stays false for a null comment, an empty reply or a handled exception, so a false
            // result does not say which of these happened.
            bool outflag = false;            
            try
            {
                if (patientComment == null)
                {
                    return outflag; // short circuit
                }
                // One route covers add, update and delete, and the same kind of body is sent for
                // each, so what the server does depends on the comment's own data.
                string methodPath = "/PatientComments/AddOrUpdateOrDeletePatientComment";
                Uri path = new Uri(Ocean.BaseURL + methodPath);
                // The comment is serialized with Newtonsoft's default settings and sent as the
                // body through the string overload of GetResponseString.
                string jsonString = JsonConvert.SerializeObject(patientComment);
                string item = Ocean.GetResponseString(path, jsonString);
                if (!string.IsNullOrEmpty(item))
                {
                    // The reply is read as a JSON bool, so a body of true or false maps straight
                    // onto the result.
                    outflag = JsonConvert.DeserializeObject<bool>(item);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return outflag;
        }

        /// <summary>
        /// Patient
        /// </summary>
        public Patient GetPatientByStId(string patId, string stId)
        {
            // A blank Patient, not null, comes back when nothing is found or the call fails.
            Patient patient = new Patient();
            
            try
            {
                string methodPath = "/PatientSpecialty/GetPatientInfoByPatientSpecialtyId?patId={patID}&stId={stID}";
                methodPath = ReplaceValue(methodPath, "patID", patId);
                // Both ids are filled into the same query in turn, patId first and then stId.
                methodPath = ReplaceValue(methodPath, "stID", stId);
                Uri path = new Uri(Ocean.BaseURL + methodPath);
                string item = Ocean.GetResponseString(path);
                if (!string.IsNullOrEmpty(item))
                {
                    patient = JsonConvert.DeserializeObject<Patient>(item);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return patient;
        }
        #endregion
    }
}
