/*
 * Wraps each call to the questionnaire service in a synchronous method and a thread-pool
 * asynchronous twin. Each synchronous method builds a new QuestionnaireProxy over the given
 * OceanBase, makes one proxy call and returns its result. If the proxy throws, the exception goes
 * to ExceptionHandler.HandleException and a freshly built default is returned instead. Each Async
 * method runs its synchronous twin on a pool thread, wraps the value in an OceanAsyncResult and
 * passes it to the callback on that pool thread, not on the caller's thread. No state is kept
 * between calls.
 */
using System;
using System.Collections.Generic;
using MineVik.Data.Core;
using MineVik.Data.Core.Ocean;
using MineVik.Data.Ocean;
using MineVik.DataModel.Questionnaire;
using MineVik.Utility;
namespace MineVik.Data.Questionnaire
{
    using Questionnaire = MineVik.DataModel.Questionnaire.Questionnaire;

    /// <summary>
    /// All members are static, so callers use the class without creating an instance.
    /// </summary>
    public class DataFactory
    {
        /// <summary>
        /// Returns at once; the employee list arrives later through the callback. A null callback
        /// still runs the fetch but discards the result.
        /// </summary>
        public static void GetEmployeesWithQuestionnaireSignatureRightAsync(OceanBase ocean, OceanAsyncCallback<List<Employee>> callback)
        {
            ThreadPool.QueueUserWorkItem(delegate()
            {
                // Starts as null so that, if the fetch or the wrapping throws, the finally block
                // still calls back with a null result.
                OceanAsyncResult<List<Employee>> result = null;
                try {
                    result = new OceanAsyncResult<List<Employee>>(GetEmployeesWithQuestionnaireSignatureRight(ocean));
                }
                finally {
                    // Being in the finally block, the callback runs on both success and failure,
                    // so a caller waiting on it is not left hanging.
                    if (null != callback) {
                        callback(result);
                    }
                }
            }
            );
        }
        
        /// <summary>
        /// The empty list is returned only when the proxy constructor or call throws. Otherwise
        /// whatever the proxy returns is passed through unchanged, including null.
        /// </summary>
        public static List<Employee> GetEmployeesWithQuestionnaireSignatureRight(OceanBase ocean)
        {
            var employees = new List<Employee>();
            
            try {
                // A new proxy is created per call, so concurrent pool threads each use their own
                // instance.
                QuestionnaireProxy proxy = new QuestionnaireProxy(ocean);
                employees = proxy.GetEmployeesWithQuestionnaireSignatureRight();
            } catch (Exception ex) {
                // The true flag goes to the shared handler. Whatever it does, if it returns, this
                // method falls through and returns the default value.
                ExceptionHandler.HandleException(ex, true);
            }
            return employees;
        }
        
        /// <summary>
        /// Fetches the questionnaire summaries for one patient off the calling thread. patient_id
        /// is passed to the proxy as given, with no check here for null or empty values.
        /// </summary>
        public static void GetQuestionnairesForPatientIDAsync(OceanBase ocean, string patient_id, OceanAsyncCallback<List<PatientQuestionnaireInfo>> callback)
        {
            ThreadPool.QueueUserWorkItem(delegate()
            {
                OceanAsyncResult<List<PatientQuestionnaireInfo>> result = null;
                try {
                    result = new OceanAsyncResult<List<PatientQuestionnaireInfo>>(GetQuestionnairesForPatientID(ocean, patient_id));
                }
                finally {
                    if (null != callback) {
                        callback(result);
                    }
                }
            }
            );
        }
        
        /// <summary>
        /// On failure the caller gets an empty list rather than an exception, so it cannot tell "no
        /// questionnaires" from "lookup failed" by the return value alone.
        /// </summary>
        public static List<PatientQuestionnaireInfo> GetQuestionnairesForPatientID(OceanBase ocean, string patient_id)
        {
            var patientQuestionnaires = new List<PatientQuestionnaireInfo>();
            
            try {
                QuestionnaireProxy proxy = new QuestionnaireProxy(ocean);
                patientQuestionnaires = proxy.GetQuestionnairesForPatientID(patient_id);
            } catch (Exception ex) {
                ExceptionHandler.HandleException(ex, true);
            }
            return patientQuestionnaires;
        }
        
        /// <summary>
        /// Follows the same queue, fetch, wrap and callback pattern for the list of language
        /// styles.
        /// </summary>
        public static void GetLanguageStylesAsync(OceanBase ocean, OceanAsyncCallback<List<LanguageStyle>> callback)
        {
            ThreadPool.QueueUserWorkItem(delegate()
            {
                OceanAsyncResult<List<LanguageStyle>> result = null;
                try {
                    result = new OceanAsyncResult<List<LanguageStyle>>(GetLanguageStyles(ocean));
                }
                finally {
                    if (null != callback) {
                        callback(result);
                    }
                }
            }
            );
        }
        
        /// <summary>
        /// Returns an empty list if creating the proxy or fetching the styles throws.
        /// </summary>
        public static List<LanguageStyle> GetLanguageStyles(OceanBase ocean)
        {
            var languageStyles = new List<LanguageStyle>();
            
            try {
                QuestionnaireProxy proxy = new QuestionnaireProxy(ocean);
                languageStyles = proxy.GetLanguageStyles();
            } catch (Exception ex) {
                ExceptionHandler.HandleException(ex, true);
            }
            return languageStyles;
        }
        
        /// <summary>
        /// Loads one questionnaire layout by its identifier on a pool thread.
        /// </summary>
        public static void GetQuestionnaireLayoutForQuestionnaireIDAsync(OceanBase ocean, string questionnaireID, OceanAsyncCallback<Questionnaire> callback)
        {
            ThreadPool.QueueUserWorkItem(delegate()
            {
                OceanAsyncResult<Questionnaire> result = null;
                try {
                    result = new OceanAsyncResult<Questionnaire>(GetQuestionnaireLayoutForQuestionnaireID(ocean, questionnaireID));
                }
                finally {
                    if (null != callback) {
                        callback(result);
                    }
                }
            }
            );
        }
        
        public static Questionnaire GetQuestionnaireLayoutForQuestionnaireID(OceanBase ocean, string questionnaireID)
        {
            // A blank Questionnaire is returned on failure, so callers should not assume the
            // result holds a real layout.
            var questionnaire = new Questionnaire();
            
            try {
                QuestionnaireProxy proxy = new QuestionnaireProxy(ocean);
                questionnaire = proxy.GetQuestionnaireLayoutForQuestionnaireID(questionnaireID);
            } catch (Exception ex) {
                ExceptionHandler.HandleException(ex, true);
            }
            return questionnaire;
        }
        
        /// <summary>
        /// Like GetQuestionnaireLayoutForQuestionnaireIDAsync, but also passes a date so the layout
        /// is chosen for that date.
        /// </summary>
        public static void GetQuestionnaireLayoutAsync(OceanBase ocean, string questionnaireID, DateTime date, OceanAsyncCallback<Questionnaire> callback)
        {
            ThreadPool.QueueUserWorkItem(delegate()
            {
                OceanAsyncResult<Questionnaire> result = null;
                try {
                    result = new OceanAsyncResult<Questionnaire>(GetQuestionnaireLayout(ocean, questionnaireID, date));
                }
                finally {
                    if (null != callback) {
                        callback(result);
                    }
                }
            }
            );
        }
        
        public static Questionnaire GetQuestionnaireLayout(OceanBase ocean, string questionnaireID, DateTime date)
        {
            var questionnaire = new Questionnaire();
            
            try {
                QuestionnaireProxy proxy = new QuestionnaireProxy(ocean);
                // The date is passed straight to the proxy's ID-and-date lookup. This is the only
                // read here that takes a DateTime.
                questionnaire = proxy.GetQuestionnaireLayoutForQuestionnaireIDAndDate(questionnaireID, date);
            } catch (Exception ex) {
                ExceptionHandler.HandleException(ex, true);
            }
            return questionnaire;
        }
        
        /// <summary>
        /// Loads one filled-in patient questionnaire by its patient-questionnaire identifier, which
        /// is a different key from the layout's questionnaire ID.
        /// </summary>
        public static void GetQuestionnaireDataAsync(OceanBase ocean, string patientQuestionnaireID, OceanAsyncCallback<PatientQuestionnaire> callback)
        {
            ThreadPool.QueueUserWorkItem(delegate()
            {
                OceanAsyncResult<PatientQuestionnaire> result = null;
                try {
                    result = new OceanAsyncResult<PatientQuestionnaire>(GetQuestionnaireData(ocean, patientQuestionnaireID));
                }
                finally {
                    if (null != callback) {
                        callback(result);
                    }
                }
            }
            );
        }
        
        /// <summary>
        /// Returns an empty PatientQuestionnaire on failure.
        /// </summary>
        public static PatientQuestionnaire GetQuestionnaireData(OceanBase ocean, string patientQuestionnaireID)
        {
            var questionnaire = new PatientQuestionnaire();
            
            try {
                QuestionnaireProxy proxy = new QuestionnaireProxy(ocean);
                questionnaire = proxy.GetQuestionnaireData(patientQuestionnaireID);
            } catch (Exception ex) {
                ExceptionHandler.HandleException(ex, true);
            }
            return questionnaire;
        }
        
        /// <summary>
        /// Loads the full set of questionnaire layouts in one call.
        /// </summary>
        public static void GetQuestionnaireLayoutsAsync(OceanBase ocean, OceanAsyncCallback<QuestionnaireLayouts> callback)
        {
            ThreadPool.QueueUserWorkItem(delegate()
            {
                OceanAsyncResult<QuestionnaireLayouts> result = null;
                try {
                    result = new OceanAsyncResult<QuestionnaireLayouts>(GetQuestionnaireLayouts(ocean));
                }
                finally {
                    if (null != callback) {
                        callback(result);
                    }
                }
            }
            );
        }
        
        /// <summary>
        /// Returns an empty QuestionnaireLayouts container on failure.
        /// </summary>
        public static QuestionnaireLayouts GetQuestionnaireLayouts(OceanBase ocean)
        {
            var layouts = new QuestionnaireLayouts();
            
            try {
                QuestionnaireProxy proxy = new QuestionnaireProxy(ocean);
                layouts = proxy.GetQuestionnaireLayouts();
            } catch (Exception ex) {
                ExceptionHandler.HandleException(ex, true);
            }
            return layouts;
        }
        
        /// <summary>
        /// Saves a patient questionnaire on a pool thread. The callback receives whatever
        /// PatientQuestionnaire the service returns for the saved data.
        /// </summary>
        public static void SetQuestionnaireDataAsync(OceanBase ocean, PatientQuestionnaire questionnaire, OceanAsyncCallback<PatientQuestionnaire> callback)
        {
            ThreadPool.QueueUserWorkItem(delegate()
            {
                // There is no try/finally here, unlike the Get wrappers. Any exception that
                // escapes SetQuestionnaireData ends the work item before the callback is called.
                OceanAsyncResult<PatientQuestionnaire> result = new OceanAsyncResult<PatientQuestionnaire>(SetQuestionnaireData(ocean, questionnaire));
                if (null != callback) {
                    callback(result);
                }
            }
            );
        }
        
        /// <summary>
        /// The service's returned object is passed back as the result. On failure the caller gets a
        /// new, empty PatientQuestionnaire, not the one it submitted.
        /// </summary>
        public static PatientQuestionnaire SetQuestionnaireData(OceanBase ocean, PatientQuestionnaire questionnaire)
        {
            var layouts = new PatientQuestionnaire();
            
            try {
                QuestionnaireProxy proxy = new QuestionnaireProxy(ocean);
                layouts = proxy.SetQuestionnaireData(questionnaire);
            } catch (Exception ex) {
                ExceptionHandler.HandleException(ex, true);
            }
            return layouts;
        }
        
        /// <summary>
        /// Stores a questionnaire signature and reports the proxy's boolean result through the
        /// callback.
        /// </summary>
        public static void SetQuestionnaireSignatureAsync(OceanBase ocean, QuestionnaireSignature signature, OceanAsyncCallback<bool> callback)
        {
            ThreadPool.QueueUserWorkItem(delegate()
            {
                // The save runs first and the callback is invoked only afterwards, so the callback
                // sees the final outcome.
                bool result = SetQuestionnaireSignature(ocean, signature);
                OceanAsyncResult<bool> operationResult = new OceanAsyncResult<bool>(result);
                operationResult = new OceanAsyncResult<bool>(result);
                if (null != callback) {
                    callback(operationResult);
                }
            }
            );
        }
        
        public static bool SetQuestionnaireSignature(OceanBase ocean, QuestionnaireSignature signature)
        {
            // Starts as false, so any exception during proxy creation or the call makes the method
            // report failure.
            var success = false;
            
            try {
                QuestionnaireProxy proxy = new QuestionnaireProxy(ocean);
                // The method returns true only when the proxy itself returns true.
                success = proxy.SetQuestionnaireSignature(signature);
            } catch (Exception ex) {
                ExceptionHandler.HandleException(ex, true);
            }
            return success;
        }
    }
}
