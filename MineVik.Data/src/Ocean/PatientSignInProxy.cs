/*
 * Drives patient sign-in at practice locations. It reads a location's sign-in options and a day's
 * appointments, and signs a patient in from the list, from a typed name and birthday, or from a QR
 * code. It also makes the face-recognition calls that start model training, check a background
 * job, add training images and recognize a face. Each call fills a query template, sends it
 * through the shared Ocean connection and deserializes the JSON reply. Unlike the other proxies,
 * results here start as null, so callers must expect null after an empty reply or a handled
 * exception.
 */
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
    public class PatientSignInProxy : ProxyBase
    {
        public PatientSignInProxy(OceanBase ocean)
            : base(ocean)
        {
        }

        #region GET

        public LocationSignInOptions GetPracticeLocationSignInOptionsByLocID(string locId)
        {
            // Null, not an empty object, is the result after an empty reply or a handled
            // exception.
            LocationSignInOptions list = null;            
            try
            {
                string methodPath = "/PatientSignIn/GetPracticeLocationSignInOptionsByLocID?locId={locId}";
                methodPath = ReplaceValue(methodPath, "locId", locId);
                Uri path = new Uri(Ocean.BaseURL + methodPath);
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

        public List<PatientSignInAppointment> GetListOfAppointments(List<string> locIds, DateTime day)
        {
            // Null rather than an empty list, in line with the rest of this class.
            List<PatientSignInAppointment> list = null;            
            try
            {
                string methodPath = "/PatientSignIn/GetListOfAppointments?locIDs={locIds}&day={day}";
                // Location ids are comma-joined into one value: for ids L1 and L2 the query reads
                // locIDs=L1,L2. A null list makes string.Join throw, and that exception lands in
                // the catch below.
                methodPath = ReplaceValue(methodPath, "locIds", string.Join(",", locIds));
                // Only the date part of day is sent, so the time of day is dropped before
                // conversion.
                methodPath = ReplaceValue(methodPath, "day", DataHelpers.ToUTCTimeStringNoOffset(day.Date));
                Uri path = new Uri(Ocean.BaseURL + methodPath);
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
        /// Signs in a patient already picked from the appointment list; the patient, appointment
        /// and location ids are each filled into the query.
        /// </summary>
        public RequestResponse2 SignInPatientFromList(string patientId, string appointmentId, string location_id)
        {
            RequestResponse2 list = null;            
            try
            {
                string methodPath = "/PatientSignIn/SignInPatientFromList?patientId={patientId}&appointmentId={appointmentId}&locationId={locationId}";
                methodPath = ReplaceValue(methodPath, "patientId", patientId);
                methodPath = ReplaceValue(methodPath, "appointmentId", appointmentId);
                methodPath = ReplaceValue(methodPath, "locationId", location_id);
                Uri path = new Uri(Ocean.BaseURL + methodPath);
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

        public RequestResponse2 SignInPatientFromKeyboard(string patientName, DateTime birthday, string location_id)
        {
            RequestResponse2 list = null;            
            try
            {
                string methodPath = "/PatientSignIn/SignInPatientFromKeyboard?patientName={patientName}&birthday={birthday}&locationId={locationId}";
                methodPath = ReplaceValue(methodPath, "patientName", patientName);
                // The birthday is handed to ReplaceValue as a DateTime rather than passed through
                // DataHelpers as in GetListOfAppointments, so its text form is whatever
                // ReplaceValue makes of it.
                methodPath = ReplaceValue(methodPath, "birthday", birthday);
                methodPath = ReplaceValue(methodPath, "locationId", location_id);
                Uri path = new Uri(Ocean.BaseURL + methodPath);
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

        public RequestResponse2 SignInPatientFromQRCode(string qr_code, string location_id)
        {
            RequestResponse2 list = null;            
            try
            {
                string methodPath = "/PatientSignIn/SignInPatientFromQRCode?qrCode={qrCode}&locationId={locationId}";
                // The scanned QR text is placed in the query as qrCode, next to the location it
                // was scanned at.
                methodPath = ReplaceValue(methodPath, "qrCode", qr_code);
                methodPath = ReplaceValue(methodPath, "locationId", location_id);
                Uri path = new Uri(Ocean.BaseURL + methodPath);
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

        public ResponseMessage StartModelTraining(enumFaceRecognizer faceRecognizer, DateTime scheduleDay, int hoursBefore, int hoursAfter, string locationIds)
        {
            ResponseMessage list = null;            
            try
            {
                string methodPath = "/Images/StartModelTraining?faceRecognizer={faceRecognizer}&scheduleDay={scheduleDay}&hoursBefore={hoursBefore}&hoursAfter={hoursAfter}&locationIds={locationIds}&runBackgoundThread={runBackgoundThread}";
                // The recognizer enum is sent as its numeric value, not its name.
                methodPath = ReplaceValue(methodPath, "faceRecognizer", (int)faceRecognizer);
                // Unlike GetListOfAppointments, the full scheduleDay is converted, time included.
                methodPath = ReplaceValue(methodPath, "scheduleDay", DataHelpers.ToUTCTimeStringNoOffset(scheduleDay));
                // The hour windows go in as plain integers.
                methodPath = ReplaceValue(methodPath, "hoursBefore", hoursBefore);
                methodPath = ReplaceValue(methodPath, "hoursAfter", hoursAfter);
                methodPath = ReplaceValue(methodPath, "locationIds", locationIds);
                methodPath = ReplaceValue(methodPath, "locationIds", locationIds);
                // The background flag is always sent as "True", the output of bool's ToString.
                methodPath = ReplaceValue(methodPath, "runBackgoundThread", true.ToString());
                Uri path = new Uri(Ocean.BaseURL + methodPath);
                string item = Ocean.GetResponseString(path);

                if (!string.IsNullOrEmpty(item))
                {
                    // The server's ResponseMessage is returned as is; null means an empty reply or
                    // a handled exception.
                    list = JsonConvert.DeserializeObject<ResponseMessage>(item);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return list;
        }

        public ResponseMessage GetBackGroundJobStatus(Guid jobId)
        {
            ResponseMessage list = null;            
            try
            {
                string methodPath = "/Images/GetBackGroundJobStatus?jobId={jobId}";
                // The job id is sent in "B" format, with braces around the Guid.
                methodPath = ReplaceValue(methodPath, "jobId", jobId.ToString("B"));
                Uri path = new Uri(Ocean.BaseURL + methodPath);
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

        public bool AugmentPatientTrainingData(byte[] face_data, string patient_id)
        {
            bool aug_data = false;            
            try
            {
                string methodPath = "/Images/AugmentPatientTrainingData?patId={patId}";
                methodPath = ReplaceValue(methodPath, "patId", patient_id);
                Uri path = new Uri(Ocean.BaseURL + methodPath);
                // The face image goes as raw bytes through the byte-array overload, with
                // OceanBase.DEFAULT_TIMEOUT passed explicitly.
                string item = Ocean.GetResponseString(path, face_data, OceanBase.DEFAULT_TIMEOUT);

                if (!string.IsNullOrEmpty(item))
                {
                    // False also stands for an empty reply or a handled exception, so callers
                    // cannot tell these apart from a refusal.
                    aug_data = JsonConvert.DeserializeObject<bool>(item);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return aug_data;
        }

        public FaceRecognitionResult RecognizePatient(byte[] face_data, string location_ids)
        {
            FaceRecognitionResult list = null;           
            try
            {
                // Recognition is limited to the locations in location_ids, which arrives as one
                // ready-made string, not as a list as in GetListOfAppointments.
                string methodPath = "/Images/RecognizePatient?locationIds={locationIds}";
                methodPath = ReplaceValue(methodPath, "locationIds", location_ids);
                Uri path = new Uri(Ocean.BaseURL + methodPath);
                // Uses the same byte-array request and default timeout as
                // AugmentPatientTrainingData.
                string item = Ocean.GetResponseString(path, face_data, OceanBase.DEFAULT_TIMEOUT);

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
