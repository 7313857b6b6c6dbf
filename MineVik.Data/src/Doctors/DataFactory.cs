/*
 * Doctor-related reads: patient lists from the GetSeenPatients and GetReferredPatients commands,
 * the doctor's own record, per-doctor statistics, history, contacts, and a single contact's
 * details. Patient lists, the doctor record and statistics run named select commands through
 * CommandExecutorProxy with one DoctorID parameter, then map recordset rows by hand or through
 * Entities.DataFactory.LoadEntityInfo. History and contacts delegate to EntityProxy. Each
 * synchronous method catches exceptions, passes them to ExceptionHandler and returns whatever it
 * had built. Each Async twin runs the synchronous call on a thread-pool thread and hands the
 * result to the callback wrapped in OceanAsyncResult.
 */
using MineVik.Data.Core.Ocean;
using MineVik.Data.Entities;
using MineVik.Data.Ocean;
using MineVik.DataModel;
using MineVik.DataModel.Core;
using MineVik.DataModel.Core.Entities;
using MineVik.DataModel.Core.Doctors;
using MineVik.Utility;
using System;
using System.Collections.Generic;
using MineVik.DataModel.Patients;
using MineVik.DataModel.Core.Patients;

namespace MineVik.Data.Doctors
{
    public class DataFactory
    {
        #region "基于主治医生查找患者"

        /// <summary>
        /// There is no try/finally, so the callback runs only when GetDoctorReferralsIn returns
        /// normally. It is invoked on the pool thread and is not null-checked.
        /// </summary>
        public static void GetDoctorReferralsInAsync(
            OceanBase ocean,
            String doctorID,
            OceanAsyncCallback<List<IPatient>> callback)
        {
            ThreadPool.QueueUserWorkItem(delegate()
            {
                OceanAsyncResult<List<IPatient>> result = new OceanAsyncResult<List<IPatient>>(
                    GetDoctorReferralsIn(ocean, doctorID));
                callback(result);
            });
        }

        public static List<IPatient> GetDoctorReferralsIn(OceanBase ocean,
            String doctorID)
        {
            // Starts empty, so the caller gets an empty list, not null, when no rows come back or
            // the query fails partway.
            List<IPatient> patients = new List<IPatient>();
            try
            {
                CommandExecutorProxy proxy = new CommandExecutorProxy(ocean);
                CmdParams parameters = new CmdParams();
                CmdParam parameter = new CmdParam();
                // The parameter name must match what the GetSeenPatients command expects; the
                // value is the doctor ID as given.
                parameter.Name = "DoctorID";
                parameter.Value = doctorID;
                parameters.Add(parameter);

                // Each row of this recordset becomes one IPatient, and patients are added in
                // recordset order.
                Recordset r = proxy.ExecuteSelectCommand(
                    enumSelectCommandType.GetSeenPatients, parameters);

                if (r != null)
                {
                    if (!r.EOF)
                    {
                        while (!r.EOF)
                        {
                            IPatient patient = DataModel.Patients.DataModelFactory.GetPatient();

                            // Each column is copied only when the recordset has it, so an absent
                            // column leaves that property at the factory default instead of
                            // failing. For example, rows with PersonID and Name but no IndexName
                            // yield patients whose IndexName is unset.
                            if (r.ContainsColumn("PersonID"))
                                patient.ID = r["PersonID"].ValueString;

                            if (r.ContainsColumn("Name"))
                                patient.Name = r["Name"].ValueString;

                            if (r.ContainsColumn("IndexName"))
                                patient.IndexName = r["IndexName"].ValueString;

                            patients.Add(patient);
                            // MoveNext advances the cursor; without it EOF would never become true
                            // and the loop would not end.
                            r.MoveNext();
                        }
                    }
                }

                // The recordset is closed and disposed once all rows are read, releasing it before
                // the list is returned.
                r.Close();
                r.Dispose();
                r = null;
            }
            catch (Exception e)
            {
                // Patients already added stay in the list, so after a failure mid-loop the caller
                // gets a partial list.
                ExceptionHandler.HandleException(e, true);
            }
            return patients;
        }

        #endregion

        #region "基于检验医生查找患者"

        /// <summary>
        /// Same shape as GetDoctorReferralsInAsync: no null check on the callback, and no callback
        /// if the query throws.
        /// </summary>
        public static void GetDoctorReferralsOutAsync(
            OceanBase ocean,
            String doctorID,
            OceanAsyncCallback<List<IPatient>> callback)
        {
            ThreadPool.QueueUserWorkItem(delegate()
            {
                OceanAsyncResult<List<IPatient>> result = new OceanAsyncResult<List<IPatient>>(
                    GetDoctorReferralsOut(ocean, doctorID));
                callback(result);
            });
        }

        /// <summary>
        /// Identical row mapping to GetDoctorReferralsIn (PersonID, Name and IndexName, each
        /// optional); only the command differs, GetReferredPatients.
        /// </summary>
        public static List<IPatient> GetDoctorReferralsOut(OceanBase ocean,
            String doctorID)
        {
            List<IPatient> patients = new List<IPatient>();
            try
            {
                CommandExecutorProxy proxy = new CommandExecutorProxy(ocean);
                CmdParams parameters = new CmdParams();
                CmdParam parameter = new CmdParam();
                parameter.Name = "DoctorID";
                parameter.Value = doctorID;
                parameters.Add(parameter);

                Recordset r = proxy.ExecuteSelectCommand(
                    enumSelectCommandType.GetReferredPatients, parameters);

                if (r != null)
                {
                    if (!r.EOF)
                    {
                        while (!r.EOF)
                        {
                            IPatient patient = DataModel.Patients.DataModelFactory.GetPatient();

                            if (r.ContainsColumn("PersonID"))
                                patient.ID = r["PersonID"].ValueString;

                            if (r.ContainsColumn("Name"))
                                patient.Name = r["Name"].ValueString;

                            if (r.ContainsColumn("IndexName"))
                                patient.IndexName = r["IndexName"].ValueString;

                            patients.Add(patient);
                            r.MoveNext();
                        }
                    }
                }
                // Released here as in the seen-patients query, after the loop has consumed every
                // row.
                r.Close();
                r.Dispose();
                r = null;
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e, true);
            }
            return patients;
        }

        #endregion

        #region "医生资料"

        public static void GetDoctorAsync(OceanBase ocean,
            String doctorID,
            OceanAsyncCallback<IDoctor> callback)
        {
            ThreadPool.QueueUserWorkItem(delegate()
            {
                OceanAsyncResult<IDoctor> result
                    = new OceanAsyncResult<IDoctor>(GetDoctor(ocean, doctorID));
                callback(result);
            });
        }

        /// <summary>
        /// Mirrors GetBillingParty: an empty doctor object is created first, then filled from the
        /// GetPersonInfo2 recordset.
        /// </summary>
        public static IDoctor GetDoctor(OceanBase ocean,
            String doctorID)
        {
            // Because this happens before the try, the doctor object is what is returned, unfilled
            // or partly filled, if the command or the load throws.
            IDoctor doctor = DataModel.Doctors.DataModelFactory.GetDoctor();
            try
            {
                CommandExecutorProxy proxy = new CommandExecutorProxy(ocean);
                CmdParams parameters = new CmdParams();
                CmdParam parameter = new CmdParam();
                parameter.Name = "DoctorID";
                parameter.Value = doctorID;
                parameters.Add(parameter);

                Recordset r = proxy.ExecuteSelectCommand(
                    enumSelectCommandType.GetPersonInfo2, parameters);
                // Field mapping is left to the shared LoadEntityInfo loader, which also fills
                // billing parties, rather than done column by column here.
                Entities.DataFactory.LoadEntityInfo(doctor, r);

                r.Close();
                r.Dispose();
                r = null;
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e, true);
            }

            return doctor;
        }

        #endregion

        #region "医生统计信息"

        /// <summary>
        /// The callback is called from finally, so it runs even when GetDoctorStatistics throws,
        /// and then receives a null result. It is not null-checked.
        /// </summary>
        public static void GetDoctorStatisticsAsync(OceanBase ocean,
            String doctorID,
            OceanAsyncCallback<List<IStatisticItem>> callback)
        {
            ThreadPool.QueueUserWorkItem(delegate()
            {
                OceanAsyncResult<List<IStatisticItem>> result = null;
                try
                {
                    result = new OceanAsyncResult<List<IStatisticItem>>(GetDoctorStatistics(ocean, doctorID));
                }
                finally
                {
                    callback(result);
                }
            });
        }

        public static List<IStatisticItem> GetDoctorStatistics(OceanBase ocean,
            String doctorID)
        {
            // An empty list is the result when the command fails or returns no rows.
            List<IStatisticItem> statisticItems = new List<IStatisticItem>();
            try
            {
                CommandExecutorProxy proxy = new CommandExecutorProxy(ocean);
                CmdParams parameters = new CmdParams();
                CmdParam parameter = new CmdParam();
                parameter.Name = "DoctorID";
                parameter.Value = doctorID;
                parameters.Add(parameter);

                Recordset r = proxy.ExecuteSelectCommand(
                    enumSelectCommandType.ListDoctorStatistics, parameters);

                if (r != null)
                {
                    if (!r.EOF)
                    {
                        while (!r.EOF)
                        {
                            // One statistic item is made per row; the result is a list of
                            // description and value pairs in recordset order.
                            IStatisticItem statisticItem = DataModel.Doctors.DataModelFactory.GetStatisticItem();

                            if (r.ContainsColumn("Description"))
                                statisticItem.Description = r["Description"].ValueString;

                            // Amount is read as a decimal into Value, and Description as text. A
                            // row with Description "Visits" and Amount 12 gives an item whose
                            // Description is "Visits" and Value is 12. A row without Amount keeps
                            // the factory default.
                            if (r.ContainsColumn("Amount"))
                                statisticItem.Value = r["Amount"].ValueDecimal;

                            statisticItems.Add(statisticItem);
                            r.MoveNext();
                        }
                    }
                }

                r.Close();
                r.Dispose();
                r = null;
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e, true);
            }
            return statisticItems;
        }

        #endregion

        #region "医生历史诊次"

        /// <summary>
        /// entityType and progress are forwarded untouched to GetDoctorHistory and from there to
        /// EntityProxy.
        /// </summary>
        public static void GetDoctorHistoryAsync(
            OceanBase ocean,
            String doctorID,
            enumEntityType entityType,
            OceanAsyncCallback<List<DataModel.Entities.History>> callback,
            OceanProgressCallback progress)
        {
            ThreadPool.QueueUserWorkItem(delegate()
            {
                OceanAsyncResult<List<DataModel.Entities.History>> result = null;
                try
                {
                    result = new OceanAsyncResult<List<DataModel.Entities.History>>(GetDoctorHistory(ocean, doctorID, entityType, progress));
                }
                finally
                {
                    // Runs even after a failure, passing a null result in that case.
                    callback(result);
                }
            });
        }

        public static List<DataModel.Entities.History> GetDoctorHistory(OceanBase ocean, String doctorID, enumEntityType entityType, OceanProgressCallback progress)
        {
            // Starts null, unlike the recordset-based lists above, so a failed proxy call returns
            // null rather than an empty list.
            List<MineVik.DataModel.Entities.History> histories = null;
            try
            {
                EntityProxy proxy = new EntityProxy(ocean);
                // The doctor ID, entity type and progress callback all go straight to
                // EntityProxy.GetEntityHistory; no row mapping happens in this method.
                histories = proxy.GetEntityHistory(doctorID, entityType, progress);
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e, true);
            }
            return histories;
        }

        #endregion

        #region "医生联系人"

        public static void GetDoctorContactsAsync(
            OceanBase ocean,
            String doctorID,
            enumEntityType entityType,
            OceanAsyncCallback<List<DataModel.Entities.Contact>> callback,
            OceanProgressCallback progress)
        {
            ThreadPool.QueueUserWorkItem(delegate()
            {
                OceanAsyncResult<List<DataModel.Entities.Contact>> result = null;
                try
                {
                    result = new OceanAsyncResult<List<DataModel.Entities.Contact>>(GetDoctorContacts(ocean, doctorID, entityType, progress));
                }
                finally
                {
                    callback(result);
                }
            });
        }

        public static List<DataModel.Entities.Contact> GetDoctorContacts(OceanBase ocean, String doctorID, enumEntityType entityType, OceanProgressCallback progress)
        {
            // Also starts null, so a failure yields null rather than an empty list.
            List<MineVik.DataModel.Entities.Contact> contacts = null;
            try
            {
                EntityProxy proxy = new EntityProxy(ocean);
                // Passes the doctor ID, entity type and progress through to
                // EntityProxy.GetDoctorContacts, which builds the contact list.
                contacts = proxy.GetDoctorContacts(doctorID, entityType, progress);
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e, true);
            }
            return contacts;
        }

        #endregion

        #region "医生联系人信息"

        /// <summary>
        /// Takes an entity-contact ID rather than a doctor ID and fetches a single contact record
        /// instead of a list.
        /// </summary>
        public static void GetDoctorContactInfoAsync(
            OceanBase ocean,
            String entityContactID,
            enumEntityType entityType,
            OceanAsyncCallback<MineVik.DataModel.Entities.Contact> callback,
            OceanProgressCallback progress)
        {
            ThreadPool.QueueUserWorkItem(delegate()
            {
                OceanAsyncResult<MineVik.DataModel.Entities.Contact> result = null;
                try
                {
                    result = new OceanAsyncResult<MineVik.DataModel.Entities.Contact>(GetDoctorContactInfo(ocean, entityContactID, entityType, progress));
                }
                finally
                {
                    callback(result);
                }
            });
        }

        public static DataModel.Entities.Contact GetDoctorContactInfo(OceanBase ocean, String entityContactID, enumEntityType entityType, OceanProgressCallback progress)
        {
            // Null is the result if EntityProxy throws.
            DataModel.Entities.Contact contactInfo = null;
            try
            {
                EntityProxy proxy = new EntityProxy(ocean);
                // The entity type is forwarded with the contact ID, so the proxy looks up that one
                // contact for the given entity kind.
                contactInfo = proxy.GetEntityContactInfo(entityContactID, entityType, progress);
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e, true);
            }
            return contactInfo;
        }

        #endregion
    }
}
