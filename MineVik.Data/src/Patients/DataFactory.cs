/*
 * Loads patient data through an Ocean connection and maps it into data model objects: the patient
 * record, three kinds of referral list, comments, comment types, billing parties, specialties and
 * a patient looked up by two IDs. Each synchronous method builds a proxy over the given OceanBase
 * and makes one select command or proxy call. It catches any exception, passes it to
 * ExceptionHandler.HandleException and returns whatever it has built so far instead of throwing.
 * Each Async method queues its synchronous partner through ThreadPool.QueueUserWorkItem and hands
 * the result, wrapped in OceanAsyncResult, to the caller's callback from that work item. No state
 * is shared between calls.
 */
using System;
using System.Collections.Generic;
using MineVik.Data.Core.Ocean;
using MineVik.Data.Ocean;
using MineVik.DataModel;
using MineVik.DataModel.Core;
using MineVik.DataModel.Core.Entities;
using MineVik.DataModel.Core.Patients;
using MineVik.DataModel.Patients;
using MineVik.Utility;

namespace MineVik.Data.Patients
{
    /// <summary>
    /// Has only static members. Each method ending in Async wraps the synchronous method of the
    /// same name without that suffix, so a change to a query belongs in the synchronous method.
    /// </summary>
    public class DataFactory
    {
        /// <summary>
        /// Errors never reach the callback as exceptions, because GetPatientProfessionals handles
        /// its own. The callback gets an empty or partly filled list instead. There is no null
        /// check on callback here, so a caller must always supply one.
        /// </summary>
        public static void GetPatientProfessionalsAsync(
            OceanBase ocean,
            string patientID,
            OceanAsyncCallback<List<IPatientReferral>> callback)
        {
            ThreadPool.QueueUserWorkItem(() =>
            {
                OceanAsyncResult<List<IPatientReferral>> op = new OceanAsyncResult<List<IPatientReferral>>(GetPatientProfessionals(ocean, patientID));
                callback.Invoke(op);
            });
        }

        /// <summary>
        /// Reads the PatientProfessionalsByPatId command with a single PatientID parameter and
        /// turns each row into one IPatientReferral. EntityType is fixed to Doctor for every row. A
        /// null recordset gives an empty list. If a row throws partway through, the exception is
        /// reported and the rows already added are still returned.
        /// </summary>
        public static List<IPatientReferral> GetPatientProfessionals(OceanBase ocean, string patientID)
        {
            var list = new List<IPatientReferral>();
            try
            {
                CommandExecutorProxy proxy = new CommandExecutorProxy(ocean);
                CmdParams cmdparams = new CmdParams();
                // The parameter name must match what the PatientProfessionalsByPatId command
                // expects. The same name, PatientID, is used by every recordset query in this
                // class.
                CmdParam p = new CmdParam();
                p.Name = "PatientID";
                p.Value = patientID;
                cmdparams.Add(p);
                Recordset rs = proxy.ExecuteSelectCommand(enumSelectCommandType.PatientProfessionalsByPatId, cmdparams);
                if (rs != null)
                {
                    // The loop ends only through MoveNext at the bottom. If that call were
                    // removed, the same row would be added again and again forever.
                    while (!rs.EOF)
                    {
                        IPatientReferral referral = DataModelFactory.GetPatientReferral();
                        // Every column is guarded by ContainsColumn, so a result without Name,
                        // PersonID or DoctorType leaves that property at whatever
                        // DataModelFactory.GetPatientReferral set, and does not throw.
                        if (rs.ContainsColumn("Name"))
                            referral.Name = rs["Name"].ValueString;
                        if (rs.ContainsColumn("PersonID"))
                            referral.EntityID = rs["PersonID"].ValueString;
                        referral.EntityType = enumEntityType.Doctor;
                        if (rs.ContainsColumn("DoctorType"))
                            referral.Description = rs["DoctorType"].ValueString;
                        list.Add(referral);
                        rs.MoveNext();
                    }
                    // Close and Dispose run only after the last row has been read and no exception
                    // has been thrown.
                    rs.Close();
                    rs.Dispose();
                    rs = null;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return list;
        }

        /// <summary>
        /// Same pattern as GetPatientProfessionalsAsync: the callback receives the list from
        /// GetPatientReferralsIn and must not be null.
        /// </summary>
        public static void GetPatientReferralsInAsync(
            OceanBase ocean,
            string patientID,
            OceanAsyncCallback<List<IPatientReferral>> callback)
        {
            ThreadPool.QueueUserWorkItem(() =>
            {
                OceanAsyncResult<List<IPatientReferral>> op = new OceanAsyncResult<List<IPatientReferral>>(GetPatientReferralsIn(ocean, patientID));
                callback.Invoke(op);
            });
        }

        /// <summary>
        /// Reads incoming referrals. Unlike the professionals and outgoing lists, EntityType here
        /// comes from each row's ReferralSource text rather than being fixed. When the column is
        /// missing or its text matches none of the six cases, EntityType stays at the default from
        /// DataModelFactory.
        /// </summary>
        public static List<IPatientReferral> GetPatientReferralsIn(OceanBase ocean, string patientID)
        {
            var ret = new List<IPatientReferral>();
            try
            {
                CommandExecutorProxy proxy = new CommandExecutorProxy(ocean);
                CmdParams cmdparams = new CmdParams();
                CmdParam p = new CmdParam();
                p.Name = "PatientID";
                p.Value = patientID;
                cmdparams.Add(p);
                Recordset rs = proxy.ExecuteSelectCommand(enumSelectCommandType.PatientReferralsInByPatId, cmdparams);
                if (rs != null)
                {
                    while (!rs.EOF)
                    {
                        IPatientReferral referral = DataModelFactory.GetPatientReferral();
                        if (rs.ContainsColumn("Name"))
                            referral.Name = rs["Name"].ValueString;
                        if (rs.ContainsColumn("PersonID"))
                            referral.EntityID = rs["PersonID"].ValueString;

                        if (rs.ContainsColumn("ReferralSource"))
                        {
                            // Upper-casing makes the match ignore case. For example, "Billing
                            // Party" becomes "BILLING PARTY" and maps to BillingParty, and
                            // "non-patient" maps to NonPatient. Any spelling outside the six cases
                            // falls through the switch unchanged.
                            string refer = rs["ReferralSource"].ValueString.ToUpper();
                            switch (refer)
                            {
                                case "PATIENT": referral.EntityType = enumEntityType.Patient; break;
                                case "EMPLOYEE": referral.EntityType = enumEntityType.Employee; break;
                                case "DOCTOR": referral.EntityType = enumEntityType.Doctor; break;
                                case "OTHER": referral.EntityType = enumEntityType.Other; break;
                                case "BILLING PARTY": referral.EntityType = enumEntityType.BillingParty; break;
                                case "NON-PATIENT": referral.EntityType = enumEntityType.NonPatient; break;
                            }
                        }

                        // The else binds to this if. A referral mapped to Doctor takes DoctorType
                        // as its Description. Every other referral takes the original
                        // ReferralSource text, which is read again and not upper-cased. For
                        // example, ReferralSource "Employee" gives EntityType Employee and
                        // Description "Employee". ReferralSource "Doctor" with DoctorType
                        // "Orthodontist" gives Description "Orthodontist".
                        if (referral.EntityType == enumEntityType.Doctor && rs.ContainsColumn("DoctorType"))
                            referral.Description = rs["DoctorType"].ValueString;
                        else
                            if (rs.ContainsColumn("ReferralSource"))
                                referral.Description = rs["ReferralSource"].ValueString;
                        ret.Add(referral);
                        rs.MoveNext();
                    }
                    rs.Close();
                    rs.Dispose();
                    rs = null;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return ret;
        }

        /// <summary>
        /// Queues GetPatientReferralsOut and passes its list to callback, which must not be null.
        /// </summary>
        public static void GetPatientReferralsOutAsync(
            OceanBase ocean,
            string patientID,
            OceanAsyncCallback<List<IPatientReferral>> callback)
        {
            ThreadPool.QueueUserWorkItem(() =>
            {
                OceanAsyncResult<List<IPatientReferral>> op = new OceanAsyncResult<List<IPatientReferral>>(GetPatientReferralsOut(ocean, patientID));
                callback.Invoke(op);
            });
        }

        /// <summary>
        /// Same mapping as GetPatientProfessionals, with EntityType fixed to Doctor and Description
        /// taken from DoctorType. Only the command differs: PatientReferralsOutByPatId.
        /// </summary>
        public static List<IPatientReferral> GetPatientReferralsOut(OceanBase ocean, string patientID)
        {
            var list = new List<IPatientReferral>();
            try
            {
                CommandExecutorProxy proxy = new CommandExecutorProxy(ocean);
                CmdParams cmdparams = new CmdParams();
                CmdParam p = new CmdParam();
                p.Name = "PatientID";
                p.Value = patientID;
                cmdparams.Add(p);
                Recordset rs = proxy.ExecuteSelectCommand(enumSelectCommandType.PatientReferralsOutByPatId, cmdparams);
                if (rs != null)
                {
                    while (!rs.EOF)
                    {
                        IPatientReferral referral = DataModelFactory.GetPatientReferral();
                        if (rs.ContainsColumn("Name"))
                            referral.Name = rs["Name"].ValueString;
                        if (rs.ContainsColumn("PersonID"))
                            referral.EntityID = rs["PersonID"].ValueString;
                        referral.EntityType = enumEntityType.Doctor;
                        if (rs.ContainsColumn("DoctorType"))
                            referral.Description = rs["DoctorType"].ValueString;
                        list.Add(referral);
                        rs.MoveNext();
                    }
                    rs.Close();
                    rs.Dispose();
                    rs = null;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return list;
        }
        /// <summary>
        /// Queues GetPatientReferrals and passes its list to callback, which must not be null.
        /// </summary>
        public static void GetPatientReferralsAsync(
          OceanBase ocean,
          string patientID,
          OceanAsyncCallback<List<IPatientReferral>> callback)
        {
            ThreadPool.QueueUserWorkItem(() =>
            {
                OceanAsyncResult<List<IPatientReferral>> op = new OceanAsyncResult<List<IPatientReferral>>(GetPatientReferrals(ocean, patientID));
                callback.Invoke(op);
            });
        }
        /// <summary>
        /// Reads PatientReferralsByPatId. Every row becomes a Patient-type referral with only Name
        /// and EntityID copied. Description is always set to an empty string, so no row-specific
        /// text reaches it even if the result carries extra columns.
        /// </summary>
        public static List<IPatientReferral> GetPatientReferrals(OceanBase ocean, string patientID)
        {
            var list = new List<IPatientReferral>();
            try
            {
                CommandExecutorProxy proxy = new CommandExecutorProxy(ocean);
                CmdParams cmdparams = new CmdParams();
                CmdParam p = new CmdParam();
                p.Name = "PatientID";
                p.Value = patientID;
                cmdparams.Add(p);
                Recordset rs = proxy.ExecuteSelectCommand(enumSelectCommandType.PatientReferralsByPatId, cmdparams);
                if (rs != null)
                {
                    while (!rs.EOF)
                    {
                        IPatientReferral referral = DataModelFactory.GetPatientReferral();
                        if (rs.ContainsColumn("Name"))
                            referral.Name = rs["Name"].ValueString;
                        if (rs.ContainsColumn("PersonID"))
                            referral.EntityID = rs["PersonID"].ValueString;
                        referral.EntityType = enumEntityType.Patient;
                        referral.Description = string.Empty;
                        list.Add(referral);
                        rs.MoveNext();
                    }
                    if (rs != null)
                    {
                        rs.Close();
                        rs.Dispose();
                        rs = null;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return list;
        }
        /// <summary>
        /// Queues GetPatient and passes the patient to callback, which must not be null.
        /// </summary>
        public static void GetPatientAsync(OceanBase ocean, string patientID, OceanAsyncCallback<IPatient> callback)
        {
            ThreadPool.QueueUserWorkItem(() =>
            {
                OceanAsyncResult<IPatient> op = new OceanAsyncResult<IPatient>(GetPatient(ocean, patientID));
                callback.Invoke(op);
            });
        }

        /// <summary>
        /// The patient object is created before the query, so a non-null IPatient is always
        /// returned. If the query fails or finds no rows, its fields stay as LoadEntityInfo and
        /// DataModelFactory left them. Only one row is read.
        /// </summary>
        public static IPatient GetPatient(OceanBase ocean, string patientID)
        {
            IPatient patient = DataModelFactory.GetPatient();
            try
            {
                CommandExecutorProxy proxy = new CommandExecutorProxy(ocean);
                CmdParams cmdparams = new CmdParams();
                CmdParam p = new CmdParam();
                p.Name = "PatientID";
                p.Value = patientID;
                cmdparams.Add(p);

                // The recordset is passed to LoadEntityInfo before the null check below, so that
                // call receives it exactly as ExecuteSelectCommand returned it, null included.
                Recordset rs = proxy.ExecuteSelectCommand(enumSelectCommandType.Patient, cmdparams);
                // Fills the shared entity fields from the same recordset. The patient-specific
                // columns below are layered on top of them.
                MineVik.Data.Entities.DataFactory.LoadEntityInfo(patient, rs);

                // Only the current row is read; this method never calls MoveNext. The inner EOF
                // test repeats this condition.
                if (rs != null && !rs.EOF)
                {
                    if (!rs.EOF)
                    {
                        if (rs.ContainsColumn("patOtherID"))
                            ((IEntity)patient).OtherID = rs["patOtherID"].ValueString;
                        // Dates come in pairs: the raw DateTime and a preformatted string column.
                        // Both are copied so the display text does not need to be rebuilt from the
                        // date.
                        if (rs.ContainsColumn("patDebandDate"))
                            patient.DebandDate = rs["patDebandDate"].ValueDateTime;
                        if (rs.ContainsColumn("patDebandDateFormatted"))
                            patient.DebandDateFormatted = rs["patDebandDateFormatted"].ValueString;
                        if (rs.ContainsColumn("statDescription"))
                            patient.StatusDescription = rs["statDescription"].ValueString;
                        if (rs.ContainsColumn("patStartDate"))
                            patient.StatusStartDate = rs["patStartDate"].ValueDateTime;
                        if (rs.ContainsColumn("patStartDateFormatted"))
                            patient.StatusStartDateFormatted = rs["patStartDateFormatted"].ValueString;
                        if (rs.ContainsColumn("patTreatmentMonths"))
                            patient.TreatmentMonths = rs["patTreatmentMonths"].ValueInt32;
                        if (rs.ContainsColumn("patRecallDescription"))
                            patient.RecallDescription = rs["patRecallDescription"].ValueString;
                        if (rs.ContainsColumn("patRecallDate"))
                            patient.RecallDate = rs["patRecallDate"].ValueDateTime;
                        if (rs.ContainsColumn("patRecallDateFormatted"))
                            patient.RecallDateFormatted = rs["patRecallDateFormatted"].ValueString;
                        // Status colours are read as Int32 values, not as colour objects.
                        if (rs.ContainsColumn("statBackColor"))
                            patient.StatusBackColor = rs["statBackColor"].ValueInt32;
                        if (rs.ContainsColumn("statForeColor"))
                            patient.StatusForeColor = rs["statForeColor"].ValueInt32;
                        if (rs.ContainsColumn("patEstimatedCompletionDate"))
                            patient.EstimatedCompletionDate = rs["patEstimatedCompletionDate"].ValueDateTime;
                        if (rs.ContainsColumn("patEstimatedCompletionDateFormatted"))
                            patient.EstimatedCompletionDateFormatted = rs["patEstimatedCompletionDateFormatted"].ValueString;

                    }
                    // The recordset is closed only when it was non-null and not at EOF. An empty,
                    // non-null recordset skips this block.
                    rs.Close();
                    rs.Dispose();
                    rs = null;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return patient;
        }
        #region new comments

        /// <summary>
        /// The finally block makes sure callback is invoked even if building the result throws, in
        /// which case op is still null. The progress callback is passed straight through to the
        /// proxy.
        /// </summary>
        public static void GetPatientCommentsByPatIdAsync(
            OceanBase ocean,
            string patID,
            OceanAsyncCallback<List<PatientCommentView>> callback,
            OceanProgressCallback progress)
        {
            ThreadPool.QueueUserWorkItem(() =>
            {
                OceanAsyncResult<List<PatientCommentView>> op = null;
                try
                {
                    op = new OceanAsyncResult<List<PatientCommentView>>(GetPatientCommentsByPatId(ocean, patID, progress));
                }
                finally
                {
                    callback.Invoke(op);
                }
            });
        }

        /// <summary>
        /// Returns null, not an empty list, when the proxy call throws, because ret starts as null.
        /// Callers must handle a null list as well as an empty one.
        /// </summary>
        public static List<PatientCommentView> GetPatientCommentsByPatId(
            OceanBase ocean,
            string patID,
            OceanProgressCallback progress)
        {
            List<PatientCommentView> ret = null;
            try
            {
                PatientCommentsProxy proxy = new PatientCommentsProxy(ocean);
                ret = proxy.GetPatientCommentsByPatId(patID, progress);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return ret;
        }

        /// <summary>
        /// This is the only Async method here that checks callback for null. A null callback is
        /// skipped, so the work item just discards the comment types.
        /// </summary>
        public static void GetPatientCommentTypesAsync(
                OceanBase ocean,
                OceanAsyncCallback<List<PatientCommentType>> callback)
        {
            ThreadPool.QueueUserWorkItem(() =>
            {
                OceanAsyncResult<List<PatientCommentType>> op = null;
                try
                {
                    op = new OceanAsyncResult<List<PatientCommentType>>(GetPatientCommentTypes(ocean));
                }
                finally
                {
                    if (callback != null)
                    {
                        callback.Invoke(op);
                    }
                }
            });
        }

        /// <summary>
        /// Starts from an empty list, so a proxy call that throws yields an empty list rather than
        /// null. On success the list returned by GetAllPatientCommentTypes replaces it.
        /// </summary>
        public static List<PatientCommentType> GetPatientCommentTypes(OceanBase ocean)
        {
            List<PatientCommentType> ret = new List<PatientCommentType>();
            try
            {
                PatientCommentsProxy proxy = new PatientCommentsProxy(ocean);
                ret = proxy.GetAllPatientCommentTypes();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }

            return ret;
        }

        /// <summary>
        /// Same try/finally pattern as GetPatientCommentsByPatIdAsync. callback must not be null,
        /// and op reaches it as null if the call throws.
        /// </summary>
        public static void GetPatientBillingPartiesAndPoliciesByPatientIdAsync(
            OceanBase ocean,
            string patID,
             OceanAsyncCallback<List<BillingPartyOrPolicy>> callback)
        {
            ThreadPool.QueueUserWorkItem(() =>
            {
                OceanAsyncResult<List<BillingPartyOrPolicy>> op = null;
                try
                {
                    op = new OceanAsyncResult<List<BillingPartyOrPolicy>>(GetPatientBillingPartiesAndPoliciesByPatientId(ocean, patID));
                }
                finally
                {
                    callback.Invoke(op);
                }
            });
        }

        /// <summary>
        /// Fetches billing parties and policies together through PatientCommentsProxy. Returns null
        /// when the call throws.
        /// </summary>
        public static List<BillingPartyOrPolicy> GetPatientBillingPartiesAndPoliciesByPatientId(OceanBase ocean, string patID)
        {
            List<BillingPartyOrPolicy> arr = null;

            try
            {
                PatientCommentsProxy proxy = new PatientCommentsProxy(ocean);
                arr = proxy.GetPatientBillingPartiesAndPoliciesByPatientId(patID);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }

            return arr;
        }

        /// <summary>
        /// Queues GetPatientBillingParties. callback runs from the finally block and must not be
        /// null.
        /// </summary>
        public static void GetPatientBillingPartiesAsync(
            OceanBase ocean,
            string patID,
             OceanAsyncCallback<List<PatientBillingParty>> callback)
        {
            ThreadPool.QueueUserWorkItem(() =>
            {
                OceanAsyncResult<List<PatientBillingParty>> op = null;
                try
                {
                    op = new OceanAsyncResult<List<PatientBillingParty>>(GetPatientBillingParties(ocean, patID));
                }
                finally
                {
                    callback.Invoke(op);
                }
            });
        }

        /// <summary>
        /// Like GetPatientBillingPartiesAndPoliciesByPatientId, but it calls
        /// GetPatientBillingPartiesByPatId and returns PatientBillingParty items. Returns null on
        /// failure.
        /// </summary>
        public static List<PatientBillingParty> GetPatientBillingParties(OceanBase ocean, string patID)
        {
            List<PatientBillingParty> arr = null;

            try
            {
                PatientCommentsProxy proxy = new PatientCommentsProxy(ocean);
                arr = proxy.GetPatientBillingPartiesByPatId(patID);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }

            return arr;
        }

        /// <summary>
        /// Without a try/finally, callback runs only after the result is built.
        /// AddOrUpdateOrDeletePatientComment catches its own errors, so the callback still fires
        /// with false when the save fails.
        /// </summary>
        public static void AddOrUpdateOrDeletePatientCommentAsync(
        OceanBase ocean,
        PatientCommentView comment,
        OceanAsyncCallback<bool> callback)
        {
            ThreadPool.QueueUserWorkItem(() =>
            {
                OceanAsyncResult<bool> op = new OceanAsyncResult<bool>(AddOrUpdateOrDeletePatientComment(ocean, comment));
                callback.Invoke(op);
            });
        }

        /// <summary>
        /// Passes the comment to the proxy unchanged and returns the proxy's bool. false is
        /// returned both when the proxy reports false and when the call throws, so callers cannot
        /// tell the two apart from the result.
        /// </summary>
        public static bool AddOrUpdateOrDeletePatientComment(OceanBase ocean, PatientCommentView comment)
        {
            bool ret = false;
            try
            {
                PatientCommentsProxy proxy = new PatientCommentsProxy(ocean);
                ret = proxy.AddOrUpdateOrDeletePatientComment(comment);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }

            return ret;
        }

        /// <summary>
        /// Queues GetPatientSpecialtiesByPatId. callback is invoked from the finally block and must
        /// not be null.
        /// </summary>
        public static void GetPatientSpecialtiesByPatIdAsync(
            OceanBase ocean,
            string patID,
             OceanAsyncCallback<List<PatientSpecialty>> callback)
        {
            ThreadPool.QueueUserWorkItem(() =>
            {
                OceanAsyncResult<List<PatientSpecialty>> op = null;
                try
                {
                    op = new OceanAsyncResult<List<PatientSpecialty>>(GetPatientSpecialtiesByPatId(ocean, patID));
                }
                finally
                {
                    callback.Invoke(op);
                }
            });
        }

        /// <summary>
        /// Returns the proxy's specialty list, or null when the call throws, because ret starts as
        /// null.
        /// </summary>
        public static List<PatientSpecialty> GetPatientSpecialtiesByPatId(OceanBase ocean, string patID)
        {
            List<PatientSpecialty> ret = null;

            try
            {
                PatientCommentsProxy proxy = new PatientCommentsProxy(ocean);
                ret = proxy.GetPatientSpecialtiesByPatId(patID);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }

            return ret;
        }
        /// <summary>
        /// The patient and st IDs are passed on in that order to GetPatientByStId. callback has no
        /// null check.
        /// </summary>
        public static void GetPatientByStIdAsync(
        OceanBase ocean,
        string patientID, string stID,
        OceanAsyncCallback<Patient> callback)
        {
            ThreadPool.QueueUserWorkItem(() =>
            {
                OceanAsyncResult<Patient> op = new OceanAsyncResult<Patient>(GetPatientByStId(ocean, patientID, stID));
                callback.Invoke(op);
            });
        }
        /// <summary>
        /// Looks the patient up by both IDs through PatientCommentsProxy and returns the concrete
        /// Patient type, not IPatient. Unlike GetPatient, it returns null when the call throws.
        /// </summary>
        public static Patient GetPatientByStId(OceanBase ocean, string patID, string stID)
        {
            Patient ret = null;

            try
            {
                PatientCommentsProxy proxy = new PatientCommentsProxy(ocean);
                ret = proxy.GetPatientByStId(patID, stID);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }

            return ret;
        }
        #endregion new comments
    }
}
