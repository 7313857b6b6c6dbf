/*
 * Loads treatment-card data from the server: layouts with their field definitions, entries with
 * their field values, lookup items, entry-type colors and tooth chart views, and also adds entries
 * and fetches notes through TreatmentCardProxy. Each synchronous reader puts its arguments into
 * CmdParams and runs one select command through CommandExecutorProxy. It then walks the Recordset
 * row by row, copies only the columns that are present onto objects from DataModelFactory, and
 * closes and disposes the recordset. Layout loading calls field-definition loading once per
 * layout, and both entry readers attach field values to entries by entry ID. Most ...Async methods
 * queue their synchronous counterpart on ThreadPool and pass the result to the callback wrapped in
 * OceanAsyncResult. Errors go to ExceptionHandler.HandleException, and the method then returns
 * whatever it had built so far.
 */
using System;
using System.Collections.Generic;
using MineVik.Data.Core.Ocean;
using MineVik.Data.Ocean;
using MineVik.DataModel;
using MineVik.DataModel.Core;
using MineVik.DataModel.TreatmentCard;
using MineVik.Utility;
using MineVik.DataModel.Core.TreatmentCard;

namespace MineVik.Data.TreatmentCard
{
    //In this class we will put various calls to db
    public class DataFactory
    {
        /// <summary>
        /// Queues GetTreatmentCardLayouts as a work item and returns at once; the callback is
        /// invoked from inside that work item with the finished list wrapped in OceanAsyncResult.
        /// </summary>
        public static void GetTreatmentCardLayoutsAsync(OceanBase ocean, string patientID,
                                                OceanAsyncCallback<List<ITreatmentCardLayout>> callback)
        {
            ThreadPool.QueueUserWorkItem(() =>
            {
                OceanAsyncResult<List<ITreatmentCardLayout>> result = new OceanAsyncResult<List<ITreatmentCardLayout>>(GetTreatmentCardLayouts(ocean, patientID));
                callback(result);
            });
        }

        /// <summary>
        /// Reads every layout row for the patient, then fills each layout's Fields with a separate
        /// query, so N layouts cost N+1 select commands. If anything throws, the layouts gathered
        /// so far are returned, which may be an empty list or one missing later layouts.
        /// </summary>
        public static List<ITreatmentCardLayout> GetTreatmentCardLayouts(OceanBase ocean, string patientID)
        {
            List<ITreatmentCardLayout> layouts = new List<ITreatmentCardLayout>();
            try
            {
                CommandExecutorProxy com = new CommandExecutorProxy(ocean);

                CmdParams cprms = new CmdParams();
                CmdParam p1 = new CmdParam();

                p1.Name = "PatientID";
                p1.Value = patientID;
                cprms.Add(p1);

                Recordset rs = com.ExecuteSelectCommand(enumSelectCommandType.DataColumnsTreatmentCardLayout,
                                                            cprms);
                // A null recordset is treated as no rows, so the method returns an empty list
                // rather than null.
                if (rs != null)
                {
                    while (!rs.EOF)
                    {
                        ITreatmentCardLayout layout = DataModelFactory.GetTreatmentCardLayout();

                        // Each column is copied only if the recordset has it; a missing column
                        // leaves the property at whatever value DataModelFactory gave the new
                        // layout.
                        if (rs.ContainsColumn("ptclID"))
                            layout.ID = rs["ptclID"].ValueString;
                        if (rs.ContainsColumn("ptclIndex"))
                            layout.Index = rs["ptclIndex"].ValueInt32;
                        if (rs.ContainsColumn("ptclName"))
                            layout.Name = rs["ptclName"].ValueString;
                        if (rs.ContainsColumn("ptclDescription"))
                            layout.Description = rs["ptclDescription"].ValueString;

                        // This must come after the ptclID assignment above because the field query
                        // is keyed on layout.ID.
                        layout.Fields = GetTreatmentCardFields(ocean, layout.ID);

                        layouts.Add(layout);
                        rs.MoveNext();
                    }
                    rs.Close();
                    rs.Dispose();
                    rs = null;
                }
            }
            catch (Exception ex)
            {
                // The exception is not rethrown here; control falls through to the return below
                // unless the handler itself throws.
                ExceptionHandler.HandleException(ex, true);
            }
            return layouts;
        }

        /// <summary>
        /// Chooses between two select commands depending on whether the server supports
        /// Treatment_Card_Layout_Fields2. The newer command also supplies required, lookup,
        /// security, override, fingerprint, rich-text, continue and prefill settings. The older one
        /// supplies only ID, code, description, width and type, so the other properties keep their
        /// factory defaults.
        /// </summary>
        public static List<ITreatmentCardField> GetTreatmentCardFields(OceanBase ocean, string layoutID)
        {
            List<ITreatmentCardField> fields = new List<ITreatmentCardField>();
            try
            {
                CommandExecutorProxy com = new CommandExecutorProxy(ocean);

                CmdParams cprms = new CmdParams();

                CmdParam p1 = new CmdParam();
                Recordset rs = null;
                p1.Name = "LayoutID";
                p1.Value = layoutID;
                cprms.Add(p1);

                // The same feature test is repeated for every row below to pick the column names;
                // the two tests must agree, because the Fields2 command uses names such as "Code"
                // and the older one uses names such as "cfldcode".
                if (ocean.FeatureSupported(OceanFeature.Treatment_Card_Layout_Fields2))
                {
                    rs = com.ExecuteSelectCommand(enumSelectCommandType.DataColumnsTreatmentCardLayoutFields2,
                                                  cprms);
                }
                else
                {
                    rs = com.ExecuteSelectCommand(enumSelectCommandType.DataColumnsTreatmentCardLayoutFields,
                                                  cprms);
                }

                if (rs != null)
                {
                    while (!rs.EOF)
                    {
                        ITreatmentCardField field = DataModelFactory.GetTreatmentCardField();
                        if (ocean.FeatureSupported(OceanFeature.Treatment_Card_Layout_Fields2))
                        {
                            if (rs.ContainsColumn("ID"))
                                field.ID = rs["ID"].ValueString;
                            if (rs.ContainsColumn("Code"))
                                field.Code = rs["Code"].ValueString;
                            if (rs.ContainsColumn("Description"))
                                field.Description = rs["Description"].ValueString;
                            if (rs.ContainsColumn("Width"))
                                field.Width = rs["Width"].ValueInt32;
                            if (rs.ContainsColumn("Type"))
                                field.Type = rs["Type"].ValueString;
                            // The column is spelled ShowInDoMo while the property is ShowInDOMO;
                            // this is the only place where the two spellings differ.
                            if (rs.ContainsColumn("ShowInDoMo"))
                                field.ShowInDOMO = rs["ShowInDoMo"].ValueBool;
                            if (rs.ContainsColumn("IsRequired"))
                                field.IsRequired = rs["IsRequired"].ValueBool;
                            // LookupSelection and LookupDisplay are read as integers and stored
                            // without any range check.
                            if (rs.ContainsColumn("LookupSelection"))
                                field.LookupSelection = rs["LookupSelection"].ValueInt32;
                            if (rs.ContainsColumn("LookupDisplay"))
                                field.LookupDisplay = rs["LookupDisplay"].ValueInt32;
                            if (rs.ContainsColumn("IsSecurityRestricted"))
                                field.IsSecurityRestricted = rs["IsSecurityRestricted"].ValueBool;
                            if (rs.ContainsColumn("PromptForOverride"))
                                field.PromptForOverride = rs["PromptForOverride"].ValueBool;
                            if (rs.ContainsColumn("RequireFingerprint"))
                                field.RequireFingerprint = rs["RequireFingerprint"].ValueBool;
                            if (rs.ContainsColumn("IsRichText"))
                                field.IsRichText = rs["IsRichText"].ValueBool;
                            if (rs.ContainsColumn("Continue"))
                                field.Continue = rs["Continue"].ValueBool;
                            if (rs.ContainsColumn("PrefillWithApptTypeDesc"))
                                field.PrefillWithApptTypeDesc = rs["PrefillWithApptTypeDesc"].ValueBool;
                        }
                        else
                        {
                            // Older column layout: only these five columns are mapped, all under
                            // the "cfld" prefix.
                            if (rs.ContainsColumn("cfldid"))
                                field.ID = rs["cfldid"].ValueString;
                            if (rs.ContainsColumn("cfldcode"))
                                field.Code = rs["cfldcode"].ValueString;
                            if (rs.ContainsColumn("cflddescription"))
                                field.Description = rs["cflddescription"].ValueString;
                            if (rs.ContainsColumn("cfldwidth"))
                                field.Width = rs["cfldwidth"].ValueInt32;
                            if (rs.ContainsColumn("cfldType"))
                                field.Type = rs["cfldType"].ValueString;
                        }

                        // Fields are added in the order the command returns them; nothing here
                        // sorts them.
                        fields.Add(field);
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
            return fields;
        }

        /// <summary>
        /// Queues GetTreatmentCardEntries. filterNumber defaults to -1, which means no FilterNumber
        /// parameter is sent with the query.
        /// </summary>
        public static void GetTreatmentCardEntriesAsync(OceanBase ocean, string patientID, string layoutID, OceanAsyncCallback<List<ITreatmentCardEntry>> callback, int filterNumber = -1)
        {
            ThreadPool.QueueUserWorkItem(() =>
            {
                OceanAsyncResult<List<ITreatmentCardEntry>> result = new OceanAsyncResult<List<ITreatmentCardEntry>>(GetTreatmentCardEntries(ocean, patientID, layoutID, filterNumber));
                callback(result);
            });
        }

        /// <summary>
        /// Loads the entry rows for one patient and layout. It then fetches the field values for
        /// the same patient and layout in one more query and attaches each value to the entry whose
        /// ID matches. On an exception, the entries read so far are returned, possibly with no
        /// fields attached.
        /// </summary>
        public static List<ITreatmentCardEntry> GetTreatmentCardEntries(OceanBase ocean, string patientID, string layoutID, int filterNumber)
        {
            List<ITreatmentCardEntry> entries = new List<ITreatmentCardEntry>();
            try
            {
                CommandExecutorProxy com = new CommandExecutorProxy(ocean);

                CmdParams cprms = new CmdParams();
                CmdParam p1 = new CmdParam();
                p1.Name = "PatientID";
                p1.Value = patientID;
                cprms.Add(p1);

                // Reassigning p1 to a new CmdParam keeps each parameter a separate object; reusing
                // the old one would change the parameter already added.
                p1 = new CmdParam();
                p1.Name = "ptclID";
                p1.Value = layoutID;
                cprms.Add(p1);

                // -1 is the only value that skips the filter; any other value, including 0, is
                // sent as its decimal string. For example, 5 is sent as "5".
                if (filterNumber != -1)
                {
                    p1 = new CmdParam();
                    p1.Name = "FilterNumber";
                    p1.Value = filterNumber.ToString();
                    cprms.Add(p1);
                }

                Recordset rs = com.ExecuteSelectCommand(enumSelectCommandType.DataColumnsTreatmentCardEntry,
                                                        cprms);

                if (rs != null)
                {
                    while (!rs.EOF)
                    {
                        ITreatmentCardEntry entry = DataModelFactory.GetTreatmentCardEntry();

                        if (rs.ContainsColumn("ptceID"))
                            entry.ID = rs["ptceID"].ValueString;
                        if (rs.ContainsColumn("ptceDateTime"))
                            entry.DateTime = rs["ptceDateTime"].ValueDateTime;
                        if (rs.ContainsColumn("FormatDateTime"))
                            entry.DateTimeFormatted = rs["FormatDateTime"].ValueString;
                        if (rs.ContainsColumn("ptceEntryType"))
                            entry.EntryTypeCode = rs["ptceEntryType"].ValueString;

                        // Maps the one-letter code to the enum: "V" Section, "N" Note, "E" Entry,
                        // "C" ChartItem. Any other value, including a lowercase letter or an unset
                        // code, falls to Unkown.
                        switch (entry.EntryTypeCode)
                        {
                            case "V":
                                entry.EntryType = enumTxCardEntryType.Section;
                                break;
                            case "N":
                                entry.EntryType = enumTxCardEntryType.Note;
                                break;
                            case "E":
                                entry.EntryType = enumTxCardEntryType.Entry;
                                break;
                            case "C":
                                entry.EntryType = enumTxCardEntryType.ChartItem;
                                break;
                            default:
                                entry.EntryType = enumTxCardEntryType.Unkown;
                                break;
                        }
                        if (rs.ContainsColumn("ptceText"))
                            entry.Text = rs["ptceText"].ValueString;
                        if (rs.ContainsColumn("schID"))
                            entry.AppointmentID = rs["schID"].ValueString;
                        // Layout and patient IDs come from the method arguments, not from the row.
                        entry.LayoutID = layoutID;
                        entry.PatientID = patientID;

                        entries.Add(entry);
                        rs.MoveNext();
                    }
                    rs.Close();
                    rs.Dispose();
                    rs = null;
                }

                // The field query sends a fixed FilterNumber rather than this method's
                // filterNumber, so it may return values for entries that are not in the list;
                // those values match nothing below and are dropped.
                List<ITreatmentCardEntryField> fields = GetTreatmentCardEntryFields(ocean, patientID, layoutID);

                if (fields != null)
                {
                    foreach (ITreatmentCardEntryField field in fields)
                    {
                        // Every field is compared with every entry, so the cost grows with fields
                        // × entries. A field whose EntryID matches no entry is not kept anywhere.
                        foreach (ITreatmentCardEntry entry in entries)
                        {
                            if (entry.ID == field.EntryID)
                            {
                                // If one entry gets two values with the same FieldID, the first
                                // one stays and the later ones are ignored.
                                if (!entry.Fields.ContainsKey(field.FieldID))
                                    entry.Fields.Add(field.FieldID, field);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return entries;
        }

        /// <summary>
        /// Gets the most recent treatment card entries.  The IDs of the entry types must be passed through in a 
        /// comma delimited string.
        /// </summary>
        public static void GetMostRecentTreatmentCardEntriesAsync(OceanBase ocean, string patientID, string layoutID, OceanAsyncCallback<List<ITreatmentCardEntry>> callback, string entryTypes)
        {
            // Queues GetMostRecentTreatmentCardEntries and passes its list to the callback;
            // entryTypes is forwarded unchanged.
            ThreadPool.QueueUserWorkItem(() =>
            {
                OceanAsyncResult<List<ITreatmentCardEntry>> result = new OceanAsyncResult<List<ITreatmentCardEntry>>(GetMostRecentTreatmentCardEntries(ocean, patientID, layoutID, entryTypes));
                callback(result);
            });
        }

        /// <summary>
        /// Gets the most recent treatment card entries.  The IDs of the entry types must be passed through in a 
        /// comma delimited string.
        /// </summary>
        public static List<ITreatmentCardEntry> GetMostRecentTreatmentCardEntries(OceanBase ocean, string patientID, string layoutID, string entryTypes)
        {
            // Sends only PatientID and EntryTypes to the LastEntries2 command; layoutID is not
            // sent as a parameter. Each entry instead takes its LayoutID from the row's ptclID
            // column.
            List<ITreatmentCardEntry> entries = new List<ITreatmentCardEntry>();
            try
            {
                CommandExecutorProxy com = new CommandExecutorProxy(ocean);

                CmdParams cprms = new CmdParams();
                CmdParam p1 = new CmdParam();
                p1.Name = "PatientID";
                p1.Value = patientID;
                cprms.Add(p1);

                p1 = new CmdParam();
                p1.Name = "EntryTypes";
                // The comma-delimited string is passed through as one parameter value; it is not
                // split or checked here.
                p1.Value = entryTypes;
                cprms.Add(p1);

                Recordset rs = com.ExecuteSelectCommand(enumSelectCommandType.DataColumnsTreatmentCardLastEntries2,
                                                        cprms);

                if (rs != null)
                {
                    while (!rs.EOF)
                    {
                        ITreatmentCardEntry entry = DataModelFactory.GetTreatmentCardEntry();

                        if (rs.ContainsColumn("ptceID"))
                            entry.ID = rs["ptceID"].ValueString;
                        if (rs.ContainsColumn("ptceDateTime"))
                            entry.DateTime = rs["ptceDateTime"].ValueDateTime;
                        if (rs.ContainsColumn("FormatDateTime"))
                            entry.DateTimeFormatted = rs["FormatDateTime"].ValueString;
                        if (rs.ContainsColumn("ptceEntryType"))
                            entry.EntryTypeCode = rs["ptceEntryType"].ValueString;

                        switch (entry.EntryTypeCode)
                        {
                            case "V":
                                entry.EntryType = enumTxCardEntryType.Section;
                                break;
                            case "N":
                                entry.EntryType = enumTxCardEntryType.Note;
                                break;
                            case "E":
                                entry.EntryType = enumTxCardEntryType.Entry;
                                break;
                            case "C":
                                entry.EntryType = enumTxCardEntryType.ChartItem;
                                break;
                            default:
                                entry.EntryType = enumTxCardEntryType.Unkown;
                                break;
                        }
                        if (rs.ContainsColumn("ptceText"))
                            entry.Text = rs["ptceText"].ValueString;
                        if (rs.ContainsColumn("schID"))
                            entry.AppointmentID = rs["schID"].ValueString;
                        // Because the layout comes from each row, the returned entries may belong
                        // to different layouts.
                        if (rs.ContainsColumn("ptclID"))
                            entry.LayoutID = rs["ptclID"].ValueString;
                        entry.PatientID = patientID;

                        entries.Add(entry);
                        rs.MoveNext();
                    }
                    rs.Close();
                    rs.Dispose();
                    rs = null;
                }

                // Field values are loaded with one query per entry, keyed on entry ID, instead of
                // one query for the whole layout as in GetTreatmentCardEntries.
                foreach (ITreatmentCardEntry entry in entries)
                {
                    foreach (ITreatmentCardEntryField field in GetTreatmentCardEntryFieldsByEntryID(ocean, entry.ID))
                    {
                        // There is no ContainsKey check here. If one entry returns the same
                        // FieldID twice, Add throws, the outer catch handles it, and the entries
                        // after that point are returned without their fields.
                        entry.Fields.Add(field.FieldID, field);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return entries;
        }

        /// <summary>
        /// Uses the same row mapping as GetTreatmentCardEntryFields but filters on one entry ID.
        /// Errors are handled inside this method, so a caller gets an empty or partial list rather
        /// than an exception.
        /// </summary>
        public static List<ITreatmentCardEntryField> GetTreatmentCardEntryFieldsByEntryID(OceanBase ocean, string entryID)
        {
            List<ITreatmentCardEntryField> fields = new List<ITreatmentCardEntryField>();
            try
            {
                CommandExecutorProxy com = new CommandExecutorProxy(ocean);

                CmdParams cprms = new CmdParams();

                CmdParam p1 = new CmdParam();
                p1.Name = "EntryID";
                p1.Value = entryID;
                cprms.Add(p1);

                Recordset rs = com.ExecuteSelectCommand(enumSelectCommandType.DataColumnsTreatmentCardFieldsByEntryID,
                                                        cprms);

                if (rs != null)
                {
                    while (!rs.EOF)
                    {
                        ITreatmentCardEntryField field = DataModelFactory.GetTreatmentCardEntryField();

                        if (rs.ContainsColumn("cfldid"))
                            field.FieldID = rs["cfldid"].ValueString;
                        if (rs.ContainsColumn("ptceid"))
                            field.EntryID = rs["ptceid"].ValueString;
                        if (rs.ContainsColumn("ptcefvaluetext"))
                            field.ValueText = rs["ptcefvaluetext"].ValueString;
                        // Fore and back colors are kept as raw integers; this method does not
                        // convert them to any color type.
                        if (rs.ContainsColumn("ptcefforecolor"))
                            field.ForeColor = rs["ptcefforecolor"].ValueInt32;
                        if (rs.ContainsColumn("ptcefbackcolor"))
                            field.BackColor = rs["ptcefbackcolor"].ValueInt32;

                        fields.Add(field);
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
            return fields;
        }

        /// <summary>
        /// Queues GetTreatmentCardEntryFields and passes the raw field-value list, not yet attached
        /// to entries, to the callback.
        /// </summary>
        public static void GetTreatmentCardEntryFieldsAsync(OceanBase ocean, string patientID, string layoutID,
                                                            OceanAsyncCallback<List<ITreatmentCardEntryField>> callback)
        {
            ThreadPool.QueueUserWorkItem(() =>
            {
                OceanAsyncResult<List<ITreatmentCardEntryField>> result = new OceanAsyncResult<List<ITreatmentCardEntryField>>(GetTreatmentCardEntryFields(ocean, patientID, layoutID));
                callback(result);
            });
        }

        /// <summary>
        /// Loads every field value for a patient's entries on one layout. GetTreatmentCardEntries
        /// uses the returned list to attach values to entries through EntryID.
        /// </summary>
        public static List<ITreatmentCardEntryField> GetTreatmentCardEntryFields(OceanBase ocean, string patientID, string layoutID)
        {
            List<ITreatmentCardEntryField> fields = new List<ITreatmentCardEntryField>();
            try
            {
                CommandExecutorProxy com = new CommandExecutorProxy(ocean);

                CmdParams cprms = new CmdParams();
                CmdParam p1 = new CmdParam();
                p1.Name = "PatientID";
                p1.Value = patientID;
                cprms.Add(p1);

                p1 = new CmdParam();
                p1.Name = "ptclID";
                p1.Value = layoutID;
                cprms.Add(p1);

                // do not allow for filtering DM-331
                p1 = new CmdParam();
                // FilterNumber is always sent here with a constant value, independent of any
                // filter the entries query used.
                p1.Name = "FilterNumber";
                p1.Value = "1000";
                cprms.Add(p1);

                Recordset rs = com.ExecuteSelectCommand(enumSelectCommandType.DataColumnsTreatmentCardEntryFields,
                                                        cprms);

                if (rs != null)
                {
                    while (!rs.EOF)
                    {
                        ITreatmentCardEntryField field = DataModelFactory.GetTreatmentCardEntryField();

                        if (rs.ContainsColumn("cfldid"))
                            field.FieldID = rs["cfldid"].ValueString;
                        if (rs.ContainsColumn("ptceid"))
                            field.EntryID = rs["ptceid"].ValueString;
                        if (rs.ContainsColumn("ptcefvaluetext"))
                            field.ValueText = rs["ptcefvaluetext"].ValueString;
                        if (rs.ContainsColumn("ptcefforecolor"))
                            field.ForeColor = rs["ptcefforecolor"].ValueInt32;
                        if (rs.ContainsColumn("ptcefbackcolor"))
                            field.BackColor = rs["ptcefbackcolor"].ValueInt32;

                        fields.Add(field);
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
            return fields;
        }

        /// <summary>
        /// Queues the lookup load. The callback receives the same field object that was passed in,
        /// now with its LookupItems set.
        /// </summary>
        public static void GetTreatmentCardFieldLookupItemsAsync(OceanBase ocean, ITreatmentCardField field,
                                                       OceanAsyncCallback<ITreatmentCardField> callback)
        {
            ThreadPool.QueueUserWorkItem(() =>
            {
                OceanAsyncResult<ITreatmentCardField> result = new OceanAsyncResult<ITreatmentCardField>(GetTreatmentCardFieldLookupItems(ocean, field));
                callback(result);
            });
        }

        /// <summary>
        /// Fills LookupItems on the given field in place and returns that same object. field must
        /// not be null: field.ID is read inside the try, but the assignment after the try would
        /// throw to the caller.
        /// </summary>
        public static ITreatmentCardField GetTreatmentCardFieldLookupItems(OceanBase ocean, ITreatmentCardField field)
        {
            ITreatmentCardFieldLookupItems fields = DataModelFactory.GetTreatmentCardFieldLookupItems();
            try
            {
                CommandExecutorProxy com = new CommandExecutorProxy(ocean);

                CmdParams cprms = new CmdParams();
                CmdParam p1 = new CmdParam();
                p1.Name = "TreatmentCardFieldID";
                p1.Value = field.ID;
                cprms.Add(p1);

                Recordset rs = com.ExecuteSelectCommand(enumSelectCommandType.DataColumnsTreatmentCardLookupItems,
                                                        cprms);
                if (rs != null)
                {
                    while (!rs.EOF)
                    {
                        ITreatmentCardFieldLookupItem item = DataModelFactory.GetTreatmentCardFieldLookupItem();

                        // The value is read by position from the first column, not by name, so the
                        // order of the command's columns matters here.
                        item.Value = rs[0].ValueString;


                        fields.Add(item);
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
            // IsLoaded is set even when the query failed or returned nothing, so after a failure
            // the field looks loaded, with no items or only some of them.
            fields.IsLoaded = true;
            field.LookupItems = fields;
            return field;
        }

        /// <summary>
        /// Queues GetTreatmentCardColors and passes the color map to the callback.
        /// </summary>
        public static void GetTreatmentCardColorsAsync(OceanBase ocean, OceanAsyncCallback<Dictionary<enumTxCardEntryType, TreatmentCardColor>> callback)
        {
            ThreadPool.QueueUserWorkItem(() =>
            {
                OceanAsyncResult<Dictionary<enumTxCardEntryType, TreatmentCardColor>> result = new OceanAsyncResult<Dictionary<enumTxCardEntryType, TreatmentCardColor>>(GetTreatmentCardColors(ocean));
                callback(result);
            });
        }

        /// <summary>
        /// Builds a map from entry type to display color. The query is sent with an empty parameter
        /// list.
        /// </summary>
        public static Dictionary<enumTxCardEntryType, TreatmentCardColor> GetTreatmentCardColors(OceanBase ocean)
        {
            Dictionary<enumTxCardEntryType, TreatmentCardColor> colors = new Dictionary<enumTxCardEntryType, TreatmentCardColor>();
            try
            {
                CommandExecutorProxy com = new CommandExecutorProxy(ocean);

                CmdParams cprms = new CmdParams();

                Recordset rs = com.ExecuteSelectCommand(enumSelectCommandType.DataColumnsTreatmentCardColors,
                                                        cprms);
                if (rs != null)
                {
                    while (!rs.EOF)
                    {
                        TreatmentCardColor color = new TreatmentCardColor();

                        if (rs.ContainsColumn("EntryType"))
                            color.EntryType = (enumTxCardEntryType)rs["EntryType"].ValueInt32;
                        if (rs.ContainsColumn("Color"))
                            color.Color = rs["Color"].ValueInt32;

                        // When several rows share an entry type, the first row's color is kept and
                        // later ones are skipped.
                        if (!colors.ContainsKey(color.EntryType))
                            colors.Add(color.EntryType, color);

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
            return colors;
        }

        /// <summary>
        /// Queues AddEntry; the callback gets true or false in OceanAsyncResult.
        /// </summary>
        public static void AddEntryAsync(OceanBase ocean, TxCardEntry entry,
                              OceanAsyncCallback<bool> callback)
        {
            ThreadPool.QueueUserWorkItem(() =>
            {
                OceanAsyncResult<bool> result = new OceanAsyncResult<bool>(AddEntry(ocean, entry));
                callback(result);
            });
        }

        /// <summary>
        /// Passes the write to TreatmentCardProxy.AddEntry. It returns false when that call throws,
        /// so a false result covers both a rejected add and a failure.
        /// </summary>
        public static bool AddEntry(OceanBase ocean, TxCardEntry entry)
        {
            bool retVal = false;
            try
            {
                TreatmentCardProxy proxy = new TreatmentCardProxy(ocean);
                retVal = proxy.AddEntry(entry);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
            return retVal;
        }

        /// <summary>
        /// The patient's treatment notes as one text (plain or RTF); the callback gets null when
        /// the call fails.
        /// </summary>
        public static void GetPatientTreatmentNotesAsync(OceanBase ocean, Guid patientId, OceanAsyncCallback<string> callback)
        {
            // Unlike the other wrappers, this one has no synchronous counterpart: it calls the
            // proxy and handles the exception inside the work item itself.
            ThreadPool.QueueUserWorkItem(() =>
            {
                // Starts as null so that, if the proxy throws, the callback still runs and
                // receives a result holding null.
                string notes = null;
                try
                {
                    notes = new TreatmentCardProxy(ocean).GetPatientTreatmentNotes(patientId);
                }
                catch (Exception ex)
                {
                    ExceptionHandler.HandleException(ex, true);
                }
                // The null-conditional call makes a null callback a no-op here, while the other
                // wrappers call callback directly.
                callback?.Invoke(new OceanAsyncResult<string>(notes));
            });
        }

        /// <summary>
        /// The callback runs in a finally block, so it is invoked even if building the result
        /// throws.
        /// </summary>
        public static void GetToothChartViewAsync(OceanBase ocean, OceanAsyncCallback<List<ToothChartView>> callback)
        {
            ThreadPool.QueueUserWorkItem(() =>
            {
                // Stays null if GetToothChartViews or the OceanAsyncResult constructor throws; the
                // callback then receives null rather than a result object.
                OceanAsyncResult<List<ToothChartView>> result = null;

                try
                {
                    result = new OceanAsyncResult<List<ToothChartView>>(GetToothChartViews(ocean));
                }
                finally
                {
                    callback(result);
                }
            });
        }

        /// <summary>
        /// Loads each tooth chart view's ID and name. One parameter with an empty name and value is
        /// added before the select runs.
        /// </summary>
        public static List<ToothChartView> GetToothChartViews(OceanBase ocean)
        {
            List<ToothChartView> views = new List<ToothChartView>();
            try
            {
                CommandExecutorProxy com = new CommandExecutorProxy(ocean);
                CmdParams cprms = new CmdParams();

                CmdParam p1 = new CmdParam();
                p1.Name = "";
                p1.Value = "";
                cprms.Add(p1);

                Recordset rs = com.ExecuteSelectCommand(enumSelectCommandType.DataColumnsToothChartView, cprms);

                // An empty but non-null recordset skips the loop; it is still closed by the
                // separate block below.
                if (rs != null && !rs.EOF)
                {
                    while (!rs.EOF)
                    {
                        ToothChartView item = DataModelFactory.GetToothChartView();

                        if (rs.ContainsColumn("ToothChartViewID"))
                            item.ID = rs["ToothChartViewID"].ValueString;
                        if (rs.ContainsColumn("ToothChartViewName"))
                            item.Name = rs["ToothChartViewName"].ValueString;

                        views.Add(item);
                        rs.MoveNext();
                    }
                }
                // Closing is kept apart from the read loop so that a recordset with no rows is
                // still closed and disposed.
                if (rs != null)
                {
                    rs.Close();
                    rs.Dispose();
                    rs = null;
                }

            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }

            return views;
        }

        /// <summary>
        /// Every member shown is static, so an instance made with this constructor holds no state
        /// and is not needed to call them.
        /// </summary>
        public DataFactory() { }
    }
}
