/*
 * Looks up entities, and the relationships, email addresses and phone numbers attached to them, by
 * running select commands through a CommandExecutorProxy built on an OceanBase. It also converts
 * between enumEntityType values and short record-type codes. Each query method builds a CmdParams
 * filter, runs at most one select command, and walks the returned Recordset from the EOF check to
 * MoveNext. It maps the columns it finds onto objects from DataModelFactory, then closes and
 * disposes the recordset. Exceptions go to ExceptionHandler.HandleException and the list built so
 * far is returned. Each query method has an Async twin that queues it through
 * ThreadPool.QueueUserWorkItem and passes an OceanAsyncResult to the callback; no state is kept
 * between calls.
 */
using MineVik.Data.Core.Ocean;
using MineVik.Data.Ocean;
using MineVik.DataModel;
using MineVik.DataModel.Core;
using MineVik.DataModel.Core.Doctors;
using MineVik.DataModel.Core.Entities;
using MineVik.DataModel.Entities;
using MineVik.Utility;
using System;
using System.Collections.Generic;

namespace MineVik.Data.Entities
{
    public class DataFactory
    {
        /// <summary>
        /// Produces the code that GetEntityRelationships sends as its RecordType filter. For
        /// example, Client gives "bill" rather than "client". Any enumEntityType value without a
        /// case here returns string.Empty.
        /// </summary>
        public static string GetRecordTypeFromEntityType(enumEntityType entityType)
        {
            string recordType = string.Empty;
            // Nine types are listed. Every code produced here is also recognised by
            // GetEntityTypeFromRecordType, so a round trip such as School to "school" to School
            // returns the same type.
            switch (entityType)
            {
                case enumEntityType.Patient:
                    recordType = "pat";
                    break;
                case enumEntityType.Client:
                    recordType = "bill";
                    break;
                case enumEntityType.Doctor:
                    recordType = "doc";
                    break;
                case enumEntityType.Employee:
                    recordType = "emp";
                    break;
                case enumEntityType.Person:
                    recordType = "pers";
                    break;
                case enumEntityType.School:
                    recordType = "school";
                    break;
                case enumEntityType.Other:
                    recordType = "other";
                    break;
                case enumEntityType.PersonalAddressBook:
                    recordType = "abook";
                    break;
                case enumEntityType.EntityContact:
                    recordType = "entcon";
                    break;
            }
            return recordType;
        }
        /// <summary>
        /// Reverses GetRecordTypeFromEntityType for the same nine codes. The code is lowered before
        /// matching, so "BILL" and "bill" both give Client.
        /// </summary>
        public static enumEntityType GetEntityTypeFromRecordType(string recordType)
        {
            // This starting value is also the result for any unrecognised code. For example, "xyz"
            // matches no case and comes back as Patient, so callers cannot tell it apart from a
            // real "pat".
            enumEntityType et = enumEntityType.Patient;
            switch (recordType.ToLower())
            {
                case "pat":
                    et = enumEntityType.Patient;
                    break;
                case "bill":
                    et = enumEntityType.Client;
                    break;
                case "pers":
                    et = enumEntityType.Person;
                    break;
                case "doc":
                    et = enumEntityType.Doctor;
                    break;
                case "abook":
                    et = enumEntityType.PersonalAddressBook;
                    break;
                case "emp":
                    et = enumEntityType.Employee;
                    break;
                case "school":
                    et = enumEntityType.School;
                    break;
                case "other":
                    et = enumEntityType.Other;
                    break;
                case "entcon":
                    et = enumEntityType.EntityContact;
                    break;
            }
            return et;
        }
        /// <summary>
        /// Runs GetEntityRelationships off the calling path and delivers the list only through
        /// callback, wrapped in an OceanAsyncResult.
        /// </summary>
        public static void GetEntityRelationshipsAsync(OceanBase ocean, string entityID, enumEntityType entityType,
            OceanAsyncCallback<List<IRelationship>> callback)
        {
            ThreadPool.QueueUserWorkItem(() =>
            {
                // Starts as null so that, if an exception escapes before the result is built, the
                // finally block still calls back, with a null result.
                OceanAsyncResult<List<IRelationship>> result = null;
                try
                {
                    //Get the entity relationships
                    result = new OceanAsyncResult<List<IRelationship>>(GetEntityRelationships(ocean, entityID, entityType));
                }
                finally
                {
                    // Because this sits in finally, the callback is invoked whether or not the
                    // work succeeded. The exception itself still leaves the queued work item
                    // afterwards.
                    callback(result);
                }
            });
        }
        /// <summary>
        /// Returns one IRelationship per row of the GetRelationships command, filtered by the
        /// entity's ID and record-type code. Returns an empty list if the command gives no
        /// recordset, and a partial list if an exception is handled part way through.
        /// </summary>
        public static List<IRelationship> GetEntityRelationships(OceanBase ocean, string entityID, enumEntityType entityType)
        {
            var results = new List<IRelationship>();
            try
            {
                var prx = new CommandExecutorProxy(ocean);
                //Set the filter
                var cParams = new CmdParams();
                var cParam = new CmdParam();
                cParam.Name = "PersonID";
                cParam.Value = entityID;
                cParams.Add(cParam);
                cParam = new CmdParam();
                cParam.Name = "RecordType";
                // The filter uses the short code, e.g. Doctor is sent as "doc". Types with no code
                // send string.Empty.
                cParam.Value = DataFactory.GetRecordTypeFromEntityType(entityType);
                cParams.Add(cParam);
                //Get the selector
                Recordset rs = prx.ExecuteSelectCommand(enumSelectCommandType.GetRelationships, cParams);
                if (rs != null)
                {
                    // Standard cursor loop: every path through the body must call MoveNext before
                    // repeating, or the same row would be read forever.
                    while (!rs.EOF)
                    {
                        IRelationship relationship = DataModelFactory.GetRelationship();
                        // Each column is read only if the recordset contains it. A missing column
                        // leaves that property at whatever DataModelFactory.GetRelationship set.
                        if (rs.ContainsColumn("Description"))
                        {
                            relationship.Description = rs["Description"].ValueString;
                        }
                        if (rs.ContainsColumn("PersonID"))
                        {
                            relationship.EntityID = rs["PersonID"].ValueString;
                        }
                        if (rs.ContainsColumn("IndexName"))
                        {
                            relationship.IndexName = rs["IndexName"].ValueString;
                        }
                        if (rs.ContainsColumn("Name"))
                        {
                            relationship.Name = rs["Name"].ValueString;
                        }
                        // If PersonType is absent the row is still added, with EntityType left at
                        // its factory value. Only when the column is present is it used as a
                        // filter.
                        if (rs.ContainsColumn("PersonType"))
                        {
                            // Only six codes are accepted here. "abook", "school" and "other",
                            // which GetEntityTypeFromRecordType does recognise, fall to the
                            // default branch.
                            switch (rs["PersonType"].ValueString.ToLower())
                            {
                                case "bill":
                                    relationship.EntityType = enumEntityType.Client;
                                    break;
                                case "pat":
                                    relationship.EntityType = enumEntityType.Patient;
                                    break;
                                case "pers":
                                    relationship.EntityType = enumEntityType.Person;
                                    break;
                                case "doc":
                                    relationship.EntityType = enumEntityType.Doctor;
                                    break;
                                case "emp":
                                    relationship.EntityType = enumEntityType.Employee;
                                    break;
                                case "entcon":
                                    relationship.EntityType = enumEntityType.EntityContact;
                                    break;
                                // Rows with an unaccepted PersonType are dropped. The cursor is
                                // advanced before continue because continue skips the MoveNext at
                                // the bottom of the loop.
                                default:
                                    rs.MoveNext();
                                    continue;
                            }
                        }
                        results.Add(relationship);
                        rs.MoveNext();
                    }
                    // Close and Dispose run only after the loop reaches EOF without an exception.
                    rs.Close();
                    rs.Dispose();
                    rs = null;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return results;
        }
        /// <summary>
        /// Unlike the relationship and entity-list versions there is no try/finally here, so the
        /// callback is reached only if nothing escapes GetEntityEmailAddresses or the
        /// OceanAsyncResult constructor.
        /// </summary>
        public static void GetEntityEmailAddressesAsync(OceanBase ocean, string entityID, OceanAsyncCallback<List<IEmailAddress>> callback)
        {
            ThreadPool.QueueUserWorkItem(() =>
            {
                OceanAsyncResult<List<IEmailAddress>> result = new OceanAsyncResult<List<IEmailAddress>>(GetEntityEmailAddresses(ocean, entityID));
                callback(result);
            });
        }
        /// <summary>
        /// Fetches the addresses linked to one entity ID through GetEmailsSQL. It takes no entity
        /// type, so only PersonID is sent as a filter.
        /// </summary>
        public static List<IEmailAddress> GetEntityEmailAddresses(OceanBase ocean, string entityID)
        {
            var results = new List<IEmailAddress>();
            try
            {
                //Get the email addresses
                var prx = new CommandExecutorProxy(ocean);
                //Set the filter
                var cParams = new CmdParams();
                var cParam = new CmdParam();
                cParam.Name = "PersonID";
                cParam.Value = entityID;
                cParams.Add(cParam);
                //Get the selector
                Recordset rs = prx.ExecuteSelectCommand(enumSelectCommandType.GetEmailsSQL, cParams);
                if (rs != null)
                {
                    while (!rs.EOF)
                    {
                        IEmailAddress emailAddress = DataModelFactory.GetEmailAddress();
                        // A row without an EMailAddress column is still added, carrying whatever
                        // Address GetEmailAddress gave it.
                        if (rs.ContainsColumn("EMailAddress"))
                        {
                            emailAddress.Address = rs["EMailAddress"].ValueString;
                        }
                        results.Add(emailAddress);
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
            return results;
        }
        /// <summary>
        /// Same calling pattern as GetEntityEmailAddressesAsync: the callback runs only when no
        /// exception escapes the work item.
        /// </summary>
        public static void GetEntityPhoneNumbersAsync(OceanBase ocean, string entityID, enumEntityType entityType,
            OceanAsyncCallback<List<IPhoneNumber>> callback)
        {
            ThreadPool.QueueUserWorkItem(() =>
            {
                OceanAsyncResult<List<IPhoneNumber>> result = new OceanAsyncResult<List<IPhoneNumber>>(GetEntityPhoneNumbers(ocean, entityID, entityType));
                callback(result);
            });
        }
        /// <summary>
        /// Fetches phone numbers for an entity through GetPhoneNumbersSQL, filtered by PersonID and
        /// a PhoneType code derived from the entity type.
        /// </summary>
        public static List<IPhoneNumber> GetEntityPhoneNumbers(OceanBase ocean, string entityID, enumEntityType entityType)
        {
            var results = new List<IPhoneNumber>();
            try
            {
                var prx = new CommandExecutorProxy(ocean);
                //Set the filter
                var cParams = new CmdParams();
                var cParam = new CmdParam();
                cParam.Name = "PersonID";
                cParam.Value = entityID;
                cParams.Add(cParam);
                cParam = new CmdParam();
                cParam.Name = "PhoneType";
                // The phone codes differ from the record-type codes, e.g. Client is "BP" here but
                // "bill" in GetRecordTypeFromEntityType, and Doctor is "DT" rather than "doc".
                switch (entityType)
                {
                    case enumEntityType.Patient:
                        cParam.Value = "PT";
                        break;
                    case enumEntityType.Client:
                        cParam.Value = "BP";
                        break;
                    case enumEntityType.Doctor:
                        cParam.Value = "DT";
                        break;
                    case enumEntityType.Person:
                        cParam.Value = "PS";
                        break;
                    case enumEntityType.EntityContact:
                        cParam.Value = "ENTCON";
                        break;
                    // Employee, and every type with no case such as School or PersonalAddressBook,
                    // leaves Value as a fresh CmdParam left it. The PhoneType parameter is still
                    // added to the filter.
                    case enumEntityType.Employee:
                        break;
                }
                cParams.Add(cParam);
                //Get the selector
                Recordset rs = prx.ExecuteSelectCommand(enumSelectCommandType.GetPhoneNumbersSQL, cParams);
                if (rs != null)
                {
                    while (!rs.EOF)
                    {
                        IPhoneNumber phoneNumber = DataModelFactory.GetPhoneNumber();
                        if (rs.ContainsColumn("Description"))
                        {
                            phoneNumber.Description = rs["Description"].ValueString;
                        }
                        // Index is read as an Int32, unlike the string columns around it.
                        if (rs.ContainsColumn("Index"))
                        {
                            phoneNumber.Index = rs["Index"].ValueInt32;
                        }
                        if (rs.ContainsColumn("Number"))
                        {
                            phoneNumber.Number = rs["Number"].ValueString;
                        }
                        // Rows are added even when none of the three columns exists, giving an
                        // IPhoneNumber with only factory values.
                        results.Add(phoneNumber);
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
            return results;
        }
        /// <summary>
        /// Queues GetEntityPhoneNumbers2 and hands its list to callback. The callback is skipped if
        /// an exception escapes.
        /// </summary>
        public static void GetEntityPhoneNumbers2Async(OceanBase ocean, string entityID, enumEntityType entityType,
    OceanAsyncCallback<List<IPhoneNumber>> callback)
        {
            ThreadPool.QueueUserWorkItem(() =>
            {
                OceanAsyncResult<List<IPhoneNumber>> result = new OceanAsyncResult<List<IPhoneNumber>>(GetEntityPhoneNumbers2(ocean, entityID, entityType));
                callback(result);
            });
        }
        /// <summary>
        /// Same filter as GetEntityPhoneNumbers, including the PhoneType codes, but it runs
        /// GetPhoneNumbers2SQL and also reads UseForSMS.
        /// </summary>
        public static List<IPhoneNumber> GetEntityPhoneNumbers2(OceanBase ocean, string entityID, enumEntityType entityType)
        {
            var results = new List<IPhoneNumber>();
            try
            {
                var prx = new CommandExecutorProxy(ocean);
                //Set the filter
                var cParams = new CmdParams();
                var cParam = new CmdParam();
                cParam.Name = "PersonID";
                cParam.Value = entityID;
                cParams.Add(cParam);
                cParam = new CmdParam();
                cParam.Name = "PhoneType";
                switch (entityType)
                {
                    case enumEntityType.Patient:
                        cParam.Value = "PT";
                        break;
                    case enumEntityType.Client:
                        cParam.Value = "BP";
                        break;
                    case enumEntityType.Doctor:
                        cParam.Value = "DT";
                        break;
                    case enumEntityType.Person:
                        cParam.Value = "PS";
                        break;
                    case enumEntityType.EntityContact:
                        cParam.Value = "ENTCON";
                        break;
                    case enumEntityType.Employee:
                        break;
                }
                cParams.Add(cParam);
                //Get the selector
                Recordset rs = prx.ExecuteSelectCommand(enumSelectCommandType.GetPhoneNumbers2SQL, cParams);
                if (rs != null)
                {
                    while (!rs.EOF)
                    {
                        // Each row becomes an IPhoneNumber2 stored in the List<IPhoneNumber>.
                        // Callers that need UseForSMS must cast the items back to IPhoneNumber2.
                        IPhoneNumber2 phoneNumber = DataModelFactory.GetPhoneNumber2();
                        if (rs.ContainsColumn("Description"))
                        {
                            phoneNumber.Description = rs["Description"].ValueString;
                        }
                        if (rs.ContainsColumn("Index"))
                        {
                            phoneNumber.Index = rs["Index"].ValueInt32;
                        }
                        if (rs.ContainsColumn("Number"))
                        {
                            phoneNumber.Number = rs["Number"].ValueString;
                        }
                        // UseForSMS is read as a bool and only when the column is present.
                        // Otherwise it keeps the factory value.
                        if (rs.ContainsColumn("UseForSMS"))
                        {
                            phoneNumber.UseForSMS = rs["UseForSMS"].ValueBool;
                        }

                        results.Add(phoneNumber);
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
            return results;
        }
        /// <summary>
        /// Fills an existing entity from the recordset's current row only. It does not advance or
        /// close the recordset, so the caller keeps ownership of rs and its position.
        /// </summary>
        internal static void LoadEntityInfo(IEntity entity, Recordset rs)
        {
            try
            {
                //Get the info
                if (rs != null && !rs.EOF)
                {
                    if (entity != null)
                    {
                        // The base columns here are read without ContainsColumn checks. Whatever
                        // the indexer does for a missing name ends in the catch below, leaving the
                        // entity partly filled up to that column.
                        entity.ID = rs["PersonID"].ValueString;
                        //Address
                        entity.Address = DataModelFactory.GetAddress();
                        entity.Address.Street = rs["Street"].ValueString;
                        entity.Address.City = rs["City"].ValueString;
                        entity.Address.State = rs["State"].ValueString;
                        entity.Address.PostalCode = rs["PostalCode"].ValueString;
                        entity.Address.Country = rs["Country"].ValueString;
                        //Other Info
                        entity.BirthDate = rs["BirthDate"].ValueDateTime;
                        entity.BirthDateFormatted = rs["BirthDateFormatted"].ValueString;
                        entity.Called = rs["Called"].ValueString;
                        entity.DefaultEmail = rs["DefaultEmail"].ValueString;
                        entity.DefaultPhoneNumber = rs["DefaultPhoneNumber"].ValueString;
                        entity.Gender = rs["Gender"].ValueString;
                        entity.IndexName = rs["IndexName"].ValueString;
                        entity.Name = rs["Name"].ValueString;
                        //Doctor Info
                        if (rs.ContainsColumn("PracticeName") && entity is IDoctor)
                        {
                            (entity as IDoctor).PracticeName = rs["PracticeName"].ValueString;
                        }
                        if (rs.ContainsColumn("Website") && entity is IDoctor)
                        {
                            (entity as IDoctor).Website = rs["Website"].ValueString;
                        }
                        if (rs.ContainsColumn("Spouse") && entity is IDoctor)
                        {
                            (entity as IDoctor).Spouse = rs["Spouse"].ValueString;
                        }
                        if (rs.ContainsColumn("Notes") && entity is IDoctor)
                        {
                            (entity as IDoctor).Notes = rs["Notes"].ValueString;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
        }

        /// <summary>
        /// Queues GetEntityList and reports through callback. Like the relationship version, the
        /// finally block calls back with a null result if an exception escapes.
        /// </summary>
        public static void GetEntityListAsync(OceanBase ocean, enumEntityType entityType,string searchText,
            OceanAsyncCallback<List<IEntity>> callback)
        {
            ThreadPool.QueueUserWorkItem(() =>
            {
                OceanAsyncResult<List<IEntity>> result = null;
                try
                {
                    //Get the entity list
                    result = new OceanAsyncResult<List<IEntity>>(GetEntityList(ocean, entityType, searchText));
                }
                finally
                {
                    callback(result);
                }
            });
        }
        /// <summary>
        /// Returns lightweight entities whose names match searchText, using the select command
        /// chosen for entityType. Only ID, Name, IndexName and BirthDate are filled; LoadEntityInfo
        /// is the method that fills the full record.
        /// </summary>
        public static List<IEntity> GetEntityList(OceanBase ocean, enumEntityType entityType,string searchText)
        {
            var results = new List<IEntity>();
            try
            {
                var prx = new CommandExecutorProxy(ocean);
                Recordset rs = null;
                //Set the filter
                var cParams = new CmdParams();
                var cParam = new CmdParam();
                cParam.Name = "FilterName";
                // The same FilterName parameter is sent for every entity type. The search text is
                // passed as given, with no trimming or null check here.
                cParam.Value = searchText;
                cParams.Add(cParam);

                //Get the selector
                switch (entityType)
                {
                    // Only Patient, Client, Doctor, Employee and Person have list commands. Any
                    // other type leaves rs null, so the method returns an empty list without
                    // querying.
                    case enumEntityType.Patient:
                        rs = prx.ExecuteSelectCommand(enumSelectCommandType.GetPatientsSQL, cParams);
                        break;
                    case enumEntityType.Client:
                        rs = prx.ExecuteSelectCommand(enumSelectCommandType.GetClientsSQL, cParams);
                        break;
                    case enumEntityType.Doctor:
                        rs = prx.ExecuteSelectCommand(enumSelectCommandType.GetDoctorsSQL, cParams);
                        break;
                    case enumEntityType.Employee:
                        rs = prx.ExecuteSelectCommand(enumSelectCommandType.GetEmployeesSQL, cParams);
                        break;
                    case enumEntityType.Person:
                        rs = prx.ExecuteSelectCommand(enumSelectCommandType.GetPersonsSQL, cParams);
                        break;
                }
                if (rs != null)
                {
                    while (!rs.EOF)
                    {
                        // A new object of the requested type is created for each row, so e.g. a
                        // Doctor search yields whatever DataModelFactory returns for Doctor.
                        IEntity entity = DataModelFactory.GetEntity(entityType);
                        if (rs.ContainsColumn("PersonID"))
                        {
                            entity.ID = rs["PersonID"].ValueString;
                        }
                        if (rs.ContainsColumn("Name"))
                        {
                            entity.Name = rs["Name"].ValueString;
                        }
                        if (rs.ContainsColumn("IndexName"))
                        {
                            entity.IndexName = rs["IndexName"].ValueString;
                        }
                        // BirthDate is read as a DateTime only when present. Rows without it keep
                        // the factory's value.
                        if (rs.ContainsColumn("BirthDate"))
                        {
                            entity.BirthDate = rs["BirthDate"].ValueDateTime;
                        }
                        results.Add(entity);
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
            return results;
        }

    }
}
