/*
 * Wraps the patient sign-in proxy calls for location options, appointment lists, sign-in by list,
 * typed entry or QR code, face-model training, background job status, training-data augmentation
 * and face recognition. Each operation has a synchronous method and an Async twin. The synchronous
 * method builds a fresh PatientSignInProxy from the given OceanBase, forwards its arguments
 * unchanged and hands any exception to ExceptionHandler. The Async twin queues that synchronous
 * method with ThreadPool.QueueUserWorkItem and passes its value to the callback inside an
 * OceanAsyncResult. No state is shared between calls, so the methods need no particular order.
 */
using MineVik.Data.Core.Ocean;
using MineVik.Data.Ocean;
using MineVik.DataModel;
using MineVik.DataModel.Images;
using MineVik.DataModel.PatientSignIn;
using MineVik.Utility;
using System;
using System.Collections.Generic;

namespace MineVik.Data.PatientSignIn
{
    /// <summary>
    /// Holds no fields; every member is static and takes the OceanBase to talk through as its first
    /// argument.
    /// </summary>
    public class DataFactory
    {
        #region get sign-in options
        /// <summary>
        /// Callers get the options only through the callback, which runs from the queued work item,
        /// not on the calling thread's stack.
        /// </summary>
        public static void GetPracticeLocationSignInOptionsByLocIDAsync(OceanBase ocean, string locId,
            OceanAsyncCallback<LocationSignInOptions> callback)
        {
            ThreadPool.QueueUserWorkItem(() =>
            {
                // Starts as null so that, if building the result throws, the callback still runs
                // and receives null rather than a wrapped value.
                OceanAsyncResult<LocationSignInOptions> result = null;
                try
                {
                    result = new OceanAsyncResult<LocationSignInOptions>(GetPracticeLocationSignInOptionsByLocID(ocean, locId));
                }
                finally
                {
                    // Sits in finally so the callback is reached on both the normal and the
                    // throwing path; callers therefore must handle a null result as well as a
                    // result wrapping null.
                    callback(result);
                }
            });
        }
        /// <summary>
        /// Returns null when the proxy call throws, because the catch leaves response at its
        /// initial value.
        /// </summary>
        public static LocationSignInOptions GetPracticeLocationSignInOptionsByLocID(OceanBase ocean, string locId)
        {
            LocationSignInOptions response = null;
            try
            {
                // A new proxy is built for each call, so no proxy object is shared between
                // concurrent requests started through the Async methods.
                PatientSignInProxy proxy = new PatientSignInProxy(ocean);
                response = proxy.GetPracticeLocationSignInOptionsByLocID(locId);
            }
            catch (Exception ex)
            {
                // The exception is passed on with the flag set to true, and this method then
                // returns normally if the handler does.
                ExceptionHandler.HandleException(ex, true);
            }
            return response;
        }
        #endregion
    
        #region get appointment list
        /// <summary>
        /// The lambda captures the same locIDs list instance the caller passed, not a copy, so the
        /// worker reads whatever the list holds when the proxy uses it.
        /// </summary>
        public static void GetListOfAppointmentsAsync(OceanBase ocean, List<string> locIDs, DateTime day, OceanAsyncCallback<List<PatientSignInAppointment>> callback)
        {
            ThreadPool.QueueUserWorkItem(() =>
            {
                OceanAsyncResult<List<PatientSignInAppointment>> result = null;
                try
                {
                    result = new OceanAsyncResult<List<PatientSignInAppointment>>(GetListOfAppointments(ocean, locIDs, day));
                }
                finally
                {
                    callback(result);
                }
            });
        }
        /// <summary>
        /// The list and the day are passed to the proxy unchanged, with no validation or filtering
        /// here; a proxy failure yields null, not an empty list.
        /// </summary>
        public static List<PatientSignInAppointment> GetListOfAppointments(OceanBase ocean, List<string> locIDs, DateTime day)
        {
            List<PatientSignInAppointment> response = null;
            try
            {
                PatientSignInProxy proxy = new PatientSignInProxy(ocean);
                response = proxy.GetListOfAppointments(locIDs, day);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return response;
        }
        #endregion

        #region sign-in methods
        /// <summary>
        /// Same queue-and-callback shape as the other Async methods: one work item per call, one
        /// callback per work item.
        /// </summary>
        public static void SignInPatientFromListAsync(OceanBase ocean, string patient_id, string appointment_id, string location_id, OceanAsyncCallback<RequestResponse2> callback)
        {
            ThreadPool.QueueUserWorkItem(() =>
            {
                OceanAsyncResult<RequestResponse2> result = null;
                try
                {
                    result = new OceanAsyncResult<RequestResponse2>(SignInPatientFromList(ocean, patient_id, appointment_id, location_id));
                }
                finally
                {
                    callback(result);
                }
            });
        }
        /// <summary>
        /// The three identifiers go to the proxy in the order patient, appointment, location;
        /// swapping arguments here would not be caught at compile time because all three are
        /// strings.
        /// </summary>
        public static RequestResponse2 SignInPatientFromList(OceanBase ocean, string patient_id, string appointment_id, string location_id)
        {
            RequestResponse2 response = null;
            try
            {
                PatientSignInProxy proxy = new PatientSignInProxy(ocean);
                response = proxy.SignInPatientFromList(patient_id, appointment_id, location_id);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return response;
        }
        /// <summary>
        /// The name and birthday are forwarded as given; any matching of them to a patient happens
        /// beyond this class.
        /// </summary>
        public static void SignInPatientFromKeyboardAsync(OceanBase ocean, string patient_name, DateTime birthday, string location_id, OceanAsyncCallback<RequestResponse2> callback)
        {
            ThreadPool.QueueUserWorkItem(() =>
            {
                OceanAsyncResult<RequestResponse2> result = null;
                try
                {
                    result = new OceanAsyncResult<RequestResponse2>(SignInPatientFromKeyboard(ocean, patient_name, birthday, location_id));
                }
                finally
                {
                    callback(result);
                }
            });
        }
        /// <summary>
        /// On failure the caller receives null instead of a RequestResponse2, so callers must check
        /// for null before reading the response.
        /// </summary>
        public static RequestResponse2 SignInPatientFromKeyboard(OceanBase ocean, string patient_name, DateTime birthday, string location_id)
        {
            RequestResponse2 response = null;
            try
            {
                PatientSignInProxy proxy = new PatientSignInProxy(ocean);
                response = proxy.SignInPatientFromKeyboard(patient_name, birthday, location_id);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return response;
        }
        /// <summary>
        /// The QR code text is passed through untouched, so any decoding or validation of it lies
        /// outside this class.
        /// </summary>
        public static void SignInPatientFromQRCodeAsync(OceanBase ocean, string qr_code, string location_id, OceanAsyncCallback<RequestResponse2> callback)
        {
            ThreadPool.QueueUserWorkItem(() =>
            {
                OceanAsyncResult<RequestResponse2> result = null;
                try
                {
                    result = new OceanAsyncResult<RequestResponse2>(SignInPatientFromQRCode(ocean, qr_code, location_id));
                }
                finally
                {
                    callback(result);
                }
            });
        }
        /// <summary>
        /// Follows the same contract as the other sign-in methods: a RequestResponse2 from the
        /// proxy, or null after a caught exception.
        /// </summary>
        public static RequestResponse2 SignInPatientFromQRCode(OceanBase ocean, string qr_code, string location_id)
        {
            RequestResponse2 response = null;
            try
            {
                PatientSignInProxy proxy = new PatientSignInProxy(ocean);
                response = proxy.SignInPatientFromQRCode(qr_code, location_id);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return response;
        }
        #endregion
    
        #region face recognition
        /// <summary>
        /// hoursBefore and hoursAfter are plain integers forwarded without range checks, and
        /// locationIds is a single string, unlike the List used for appointments.
        /// </summary>
        public static void StartModelTrainingAsync(OceanBase ocean, enumFaceRecognizer faceRecognizer, DateTime scheduleDay, int hoursBefore, int hoursAfter, string locationIds, OceanAsyncCallback<ResponseMessage> callback)
        {
            ThreadPool.QueueUserWorkItem(() =>
            {
                OceanAsyncResult<ResponseMessage> result = null;
                try
                {
                    result = new OceanAsyncResult<ResponseMessage>(StartModelTraining(ocean, faceRecognizer, scheduleDay, hoursBefore, hoursAfter, locationIds));
                }
                finally
                {
                    callback(result);
                }
            });
        }
        /// <summary>
        /// Returns the proxy's ResponseMessage, or null if starting the training throws.
        /// </summary>
        public static ResponseMessage StartModelTraining(OceanBase ocean, enumFaceRecognizer faceRecognizer, DateTime scheduleDay, int hoursBefore, int hoursAfter, string locationIds)
        {
            ResponseMessage response = null;
            try
            {
                PatientSignInProxy proxy = new PatientSignInProxy(ocean);
                response = proxy.StartModelTraining(faceRecognizer, scheduleDay, hoursBefore, hoursAfter, locationIds);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return response;
        }
        /// <summary>
        /// Takes a Guid naming a job; this method keeps no record of jobs, so the caller must keep
        /// that identifier between calls.
        /// </summary>
        public static void GetBackGroundJobStatusAsync(OceanBase ocean, Guid jobId, OceanAsyncCallback<ResponseMessage> callback)
        {
            ThreadPool.QueueUserWorkItem(() =>
            {
                OceanAsyncResult<ResponseMessage> result = null;
                try
                {
                    result = new OceanAsyncResult<ResponseMessage>(GetBackGroundJobStatus(ocean, jobId));
                }
                finally
                {
                    callback(result);
                }
            });
        }
        /// <summary>
        /// A failed lookup returns null, which callers cannot tell apart from a proxy that itself
        /// returned null.
        /// </summary>
        public static ResponseMessage GetBackGroundJobStatus(OceanBase ocean, Guid jobId)
        {
            ResponseMessage response = null;
            try
            {
                PatientSignInProxy proxy = new PatientSignInProxy(ocean);
                response = proxy.GetBackGroundJobStatus(jobId);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return response;
        }

        /// <summary>
        /// The byte array is captured by reference, so changing it after this call but before the
        /// work item runs changes what is sent.
        /// </summary>
        public static void AugmentPatientTrainingDataAsync(OceanBase ocean, byte[] face_data, string patient_id, OceanAsyncCallback<bool> callback)
        {
            ThreadPool.QueueUserWorkItem(() =>
            {
                OceanAsyncResult<bool> result = null;
                try
                {
                    result = new OceanAsyncResult<bool>(AugmentPatientTrainingData(ocean, face_data, patient_id));
                }
                finally
                {
                    callback(result);
                }
            });
        }
        /// <summary>
        /// Because response starts as false and stays false after a caught exception, a false
        /// result may mean either a proxy answer of false or a failed call.
        /// </summary>
        public static bool AugmentPatientTrainingData(OceanBase ocean, byte[] face_data, string patient_id)
        {
            bool response = false;
            try
            {
                PatientSignInProxy proxy = new PatientSignInProxy(ocean);
                response = proxy.AugmentPatientTrainingData(face_data, patient_id);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return response;
        }

        /// <summary>
        /// Same shape as the other Async methods; the callback's result wraps null if recognition
        /// fails inside RecognizePatient.
        /// </summary>
        public static void RecognizePatientAsync(OceanBase ocean, byte[] face_data, string location_ids, OceanAsyncCallback<FaceRecognitionResult> callback)
        {
            ThreadPool.QueueUserWorkItem(() =>
            {
                OceanAsyncResult<FaceRecognitionResult> result = null;
                try
                {
                    result = new OceanAsyncResult<FaceRecognitionResult>(RecognizePatient(ocean, face_data, location_ids));
                }
                finally
                {
                    callback(result);
                }
            });
        }
        /// <summary>
        /// The face bytes and location string are forwarded as is; the FaceRecognitionResult is
        /// null after a caught exception.
        /// </summary>
        public static FaceRecognitionResult RecognizePatient(OceanBase ocean, byte[] face_data, string location_ids)
        {
            FaceRecognitionResult response = null;
            try
            {
                PatientSignInProxy proxy = new PatientSignInProxy(ocean);
                response = proxy.RecognizePatient(face_data, location_ids);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return response;
        }
        #endregion
    }
}
