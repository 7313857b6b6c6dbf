using System;
using System.Collections.Generic;
using System.Linq;
using MineVik.DataModel.PatientSignIn;
using Newtonsoft.Json;
using MineVik.Utility;
using MineVik.DataModel.Images;
using MineVik.DataModel;

namespace MineVik.Data.Ocean
{
    /// <summary>
    /// Each public call builds a relative path from a template, fills its placeholders with
    /// ReplaceValue, appends it to Ocean.BaseURL and deserializes the JSON reply. Any exception is
    /// passed to ExceptionHandler.HandleException, and the caller gets the default value instead.
    /// </summary>
    public class PatientSignInProxy : ProxyBase
    {
        public PatientSignInProxy(OceanBase ocean)
            : base(ocean)
        {
        }

        #region GET

        /// <summary>
        /// Returns null when the reply is empty or the call throws, so callers must check for null
        /// before reading the options.
        /// </summary>
        public LocationSignInOptions GetPracticeLocationSignInOptionsByLocID(string locId)
        {
            LocationSignInOptions list = null;            
            try
            {
                string patientVoicePath = "/PatientSignIn/GetPracticeLocationSignInOptionsByLocID?locId={locId}";
                patientVoicePath = ReplaceValue(patientVoicePath, "locId", locId);
                Uri path = new Uri(Ocean.BaseURL + patientVoicePath);
                string item = Ocean.GetResponseString(path);
                if (!string.IsNullOrEmpty(item))
                {
                    list = JsonConvert.DeserializeObject<LocationSignInOptions>(item);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return list;
        }

        /// <summary>
        /// The location ids are joined with commas into one locIDs value. An empty list sends an
        /// empty value, and a null list throws inside string.Join, so the method returns null.
        /// </summary>
        public List<PatientSignInAppointment> GetListOfAppointments(List<string> locIds, DateTime day)
        {
            List<PatientSignInAppointment> list = null;            
            try
            {
                string patientVoicePath = "/PatientSignIn/GetListOfAppointments?locIDs={locIds}&day={day}";
                patientVoicePath = ReplaceValue(patientVoicePath, "locIds", string.Join(",", locIds));
                // Only the date part of day is sent, converted with ToUTCTimeStringNoOffset, so
                // the time of day never reaches the server.
                patientVoicePath = ReplaceValue(patientVoicePath, "day", DataHelpers.ToUTCTimeStringNoOffset(day.Date));
                Uri path = new Uri(Ocean.BaseURL + patientVoicePath);
                string item = Ocean.GetResponseString(path);
                if (!string.IsNullOrEmpty(item))
                {
                    list = JsonConvert.DeserializeObject<List<PatientSignInAppointment>>(item);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return list;
        }

        /// <summary>
        /// Returns null on an empty reply or on failure. A RequestResponse2 is returned only when
        /// the server answered.
        /// </summary>
        public RequestResponse2 SignInPatientFromList(string patientId, string appointmentId, string location_id)
        {
            RequestResponse2 list = null;            
            try
            {
                string patientVoicePath = "/PatientSignIn/SignInPatientFromList?patientId={patientId}&appointmentId={appointmentId}&locationId={locationId}";
                patientVoicePath = ReplaceValue(patientVoicePath, "patientId", patientId);
                patientVoicePath = ReplaceValue(patientVoicePath, "appointmentId", appointmentId);
                patientVoicePath = ReplaceValue(patientVoicePath, "locationId", location_id);
                Uri path = new Uri(Ocean.BaseURL + patientVoicePath);
                string item = Ocean.GetResponseString(path);
                if (!string.IsNullOrEmpty(item))
                {
                    list = JsonConvert.DeserializeObject<RequestResponse2>(item);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return list;
        }

        /// <summary>
        /// The birthday goes through the ReplaceValue overload that takes a DateTime or object, not
        /// through ToUTCTimeStringNoOffset as the other dates do. Its text form depends on that
        /// overload.
        /// </summary>
        public RequestResponse2 SignInPatientFromKeyboard(string patientName, DateTime birthday, string location_id)
        {
            RequestResponse2 list = null;            
            try
            {
                string patientVoicePath = "/PatientSignIn/SignInPatientFromKeyboard?patientName={patientName}&birthday={birthday}&locationId={locationId}";
                patientVoicePath = ReplaceValue(patientVoicePath, "patientName", patientName);
                patientVoicePath = ReplaceValue(patientVoicePath, "birthday", birthday);
                patientVoicePath = ReplaceValue(patientVoicePath, "locationId", location_id);
                Uri path = new Uri(Ocean.BaseURL + patientVoicePath);
                string item = Ocean.GetResponseString(path);
                if (!string.IsNullOrEmpty(item))
                {
                    list = JsonConvert.DeserializeObject<RequestResponse2>(item);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return list;
        }

        /// <summary>
        /// The QR code text is put into the query through ReplaceValue, so any escaping depends on
        /// that helper.
        /// </summary>
        public RequestResponse2 SignInPatientFromQRCode(string qr_code, string location_id)
        {
            RequestResponse2 list = null;            
            try
            {
                string patientVoicePath = "/PatientSignIn/SignInPatientFromQRCode?qrCode={qrCode}&locationId={locationId}";
                patientVoicePath = ReplaceValue(patientVoicePath, "qrCode", qr_code);
                patientVoicePath = ReplaceValue(patientVoicePath, "locationId", location_id);
                Uri path = new Uri(Ocean.BaseURL + patientVoicePath);
                string item = Ocean.GetResponseString(path);
                if (!string.IsNullOrEmpty(item))
                {
                    list = JsonConvert.DeserializeObject<RequestResponse2>(item);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return list;
        }

        /// <summary>
        /// The recognizer enum is sent as its integer value, so the server's numbering must match
        /// enumFaceRecognizer.
        /// </summary>
        public ResponseMessage StartModelTraining(enumFaceRecognizer faceRecognizer, DateTime scheduleDay, int hoursBefore, int hoursAfter, string locationIds)
        {
            ResponseMessage list = null;            
            try
            {
                string patientVoicePath = "/Images/StartModelTraining?faceRecognizer={faceRecognizer}&scheduleDay={scheduleDay}&hoursBefore={hoursBefore}&hoursAfter={hoursAfter}&locationIds={locationIds}&runBackgoundThread={runBackgoundThread}";
                patientVoicePath = ReplaceValue(patientVoicePath, "faceRecognizer", (int)faceRecognizer);
                patientVoicePath = ReplaceValue(patientVoicePath, "scheduleDay", DataHelpers.ToUTCTimeStringNoOffset(scheduleDay));
                patientVoicePath = ReplaceValue(patientVoicePath, "hoursBefore", hoursBefore);
                patientVoicePath = ReplaceValue(patientVoicePath, "hoursAfter", hoursAfter);
                patientVoicePath = ReplaceValue(patientVoicePath, "locationIds", locationIds);
                patientVoicePath = ReplaceValue(patientVoicePath, "locationIds", locationIds);
                // runBackgoundThread is always sent as true.ToString(), which is "True". The
                // spelling of the parameter name must match the server's template.
                patientVoicePath = ReplaceValue(patientVoicePath, "runBackgoundThread", true.ToString());
                Uri path = new Uri(Ocean.BaseURL + patientVoicePath);
                string item = Ocean.GetResponseString(path);

                if (!string.IsNullOrEmpty(item))
                {
                    list = JsonConvert.DeserializeObject<ResponseMessage>(item);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return list;
        }

        /// <summary>
        /// The job id is sent in "B" format, with braces, for example
        /// {00000000-0000-0000-0000-000000000000} in shape.
        /// </summary>
        public ResponseMessage GetBackGroundJobStatus(Guid jobId)
        {
            ResponseMessage list = null;            
            try
            {
                string patientVoicePath = "/Images/GetBackGroundJobStatus?jobId={jobId}";
                patientVoicePath = ReplaceValue(patientVoicePath, "jobId", jobId.ToString("B"));
                Uri path = new Uri(Ocean.BaseURL + patientVoicePath);
                string item = Ocean.GetResponseString(path);
                if (!string.IsNullOrEmpty(item))
                {
                    list = JsonConvert.DeserializeObject<ResponseMessage>(item);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return list;
        }

        /// <summary>
        /// Sends the raw face bytes as the request body with a 30000 timeout. Returns false on an
        /// empty reply or on any failure, so false does not tell a rejection apart from an error.
        /// </summary>
        public bool AugmentPatientTrainingData(byte[] face_data, string patient_id)
        {
            bool aug_data = false;            
            try
            {
                string patientVoicePath = "/Images/AugmentPatientTrainingData?patId={patId}";
                patientVoicePath = ReplaceValue(patientVoicePath, "patId", patient_id);
                Uri path = new Uri(Ocean.BaseURL + patientVoicePath);
                string item = Ocean.GetResponseString(path, face_data, 30000);

                if (!string.IsNullOrEmpty(item))
                {
                    aug_data = JsonConvert.DeserializeObject<bool>(item);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return aug_data;
        }

        /// <summary>
        /// Face bytes are posted with the same 30000 timeout. location_ids is passed as one
        /// preformatted string.
        /// </summary>
        public FaceRecognitionResult RecognizePatient(byte[] face_data, string location_ids)
        {
            FaceRecognitionResult list = null;           
            try
            {
                string patientVoicePath = "/Images/RecognizePatient?locationIds={locationIds}";
                patientVoicePath = ReplaceValue(patientVoicePath, "locationIds", location_ids);
                Uri path = new Uri(Ocean.BaseURL + patientVoicePath);
                string item = Ocean.GetResponseString(path, face_data, 30000);

                if (!string.IsNullOrEmpty(item))
                {
                    list = JsonConvert.DeserializeObject<FaceRecognitionResult>(item);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return list;
        }

        #endregion

    }
}
