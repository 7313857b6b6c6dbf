// Stands in for the server's CommandExecutor area (notes/server.md §2.3): the named select commands
// the data layer runs (commandType is the int of enumSelectCommandType, the parameters an
// <ArrayOfCmdParam> body), each answered as a one-table DataSet in the System.Data.Pcl wire format
// (string values encrypted under the session key). Also /Schedule/AddDayNote and
// /TreatmentCard/AddEntry, whose rows those commands return next time. Texts shown for dates,
// counts, balances and statistics are worked out here from the rows.
//
// Seed tables read and written here (ids are GUID strings and match in any case or brace form):
//   Patients, BillingParties, Doctors, Employees, Persons: entity columns (PersonID, Name, IndexName,
//     Called, BirthDate, Gender, Street, City, State, PostalCode, Country, DefaultEmail,
//     DefaultPhoneNumber, PracticeName, Spouse, Notes, Website); Patients.ReferredByID names whoever
//     referred the patient (a doctor, a patient, ...); Patients.PatAmount/InsAmount are due now, of
//     which PatPastDue/InsPastDue are past due.
//   PhoneNumbers {PersonID, Description, Number, UseForSMS}; Emails {PersonID, EMailAddress}
//   Relationships {PersonID, RelatedID, Description}: RelatedID is PersonID's <Description>; billing
//     parties and their patients are related through BillingPartyIDs/PatientIDs too.
//   PatientDoctors {PatientID, DoctorID, Role: Professional | ReferredOut}
//   Treatments {PatientID, ContractFee, Charged, InsBenefit, InsBilled, patEstimatedCompletionDate,
//     patDebandDate, patRecallDate, patRecallDescription}
//   Appointments {..., Start, Minutes, DateEntered?, PatSpecialty?}; ApptStatuses {Name, ForeColor}
//   ScheduleLayouts {slID, slDescription, LocationID, StartTime, EndTime, SlotUnit, HeaderColor}
//   ScheduleColumns {scID, slID, scName}; ScheduleTemplates {stmpID, slID, stmpName, stmpColor,
//     Days: [weekday names it applies to], Columns: [{scID, stcName}]}
//   DayNotes {LocationID, EmployeeID, Start, Minutes (0 = full day), DayNote}
//   Timepoints {PatientID, TimepointID, Code, Description, DateTime}
//   Documents {RecordID, RecordType (PAT, BP, ...), Path (folder\...\name), DocShareID?, Content (Base64)}:
//     folders, names and sizes come from Path and Content.
//   TxCardLayouts {ptclID, ptclName, ptclDescription, ptclIndex}; TxCardFields {ID, LayoutID, Code,
//     Description, Type, Width, the true flags, LookupItems: [..]}; TxCardEntries {ptceID, PatientID,
//     ptclID, EmployeeID, Start, EntryType (V/N/E/C), Text, Fields: [{FieldID, Value, BackColor?, ForeColor?}]};
//     TxCardColors {EntryType, Color}; ToothChartViews {ToothChartViewID, ToothChartViewName}
// Start comes from the seed's Day/Time (see Store). Colours are kept as #RRGGBB and sent as Windows
// colour ints (0x00BBGGRR); a template colour of 0 marks a closed day.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using MineVik.DataModel.Schedule;
using MineVik.DataModel.TreatmentCard;
using MineVik.Utility;
using C = MineVik.DataModel.Core.enumSelectCommandType;
using PclTable = System.Data.Pcl.DataTable;

namespace OceanServer
{
    public static class CommandExecutor
    {
        static readonly CultureInfo Shown = CultureInfo.GetCultureInfo("en-US");
        /// <summary>The entity tables: record-type code, referral source and phone type of each.</summary>
        static readonly (string Table, string Code, string Source, string PhoneType)[] Entities =
        {
            ("Patients", "pat", "Patient", "PT"), ("BillingParties", "bill", "Billing Party", "BP"), ("Doctors", "doc", "Doctor", "DT"),
            ("Employees", "emp", "Employee", ""), ("Persons", "pers", "Non-Patient", "PS")
        };
        /// <summary>Treatment card entry codes by enumTxCardEntryType value.</summary>
        const string EntryCodes = " VNEC";

        public static void Map(IEndpointRouteBuilder app)
        {
            app.MapPost("/CommandExecutor/ExecuteSelectCommand", async (HttpContext c, Store store) =>
            {
                Client client = store.Client(c);
                string body = await new StreamReader(c.Request.Body).ReadToEndAsync();
                if (client?.Employee == null || !int.TryParse(Wire.Query(c, "commandType"), out int command))
                    return Wire.Text(string.Empty);
                var p = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (XElement param in XDocument.Parse(body).Descendants("CmdParam"))
                    p[(string)param.Element("Name") ?? string.Empty] = (string)param.Element("Value");
                PclTable table;
                lock (store.Sync)
                    table = Select(store, (C)command, name => p.GetValueOrDefault(name));
                if (table == null)
                    return Wire.Text(string.Empty);
                var set = new System.Data.Pcl.DataSet();
                set.Tables.Add(table);
                string xml = new System.Data.Pcl.DataSetSerialization().ToXml(set, SessionCrypto.Key(client.ActivationCode, client.ClientID), SessionCrypto.IV(client.ClientID));
                return Results.Text(xml, "text/xml", Encoding.UTF8);
            });

            // Body: the DayNote's attributes, Note encrypted; a note whose start and end times are
            // equal lasts the whole day.
            app.MapPost("/Schedule/AddDayNote", async (HttpContext c, Store store) =>
            {
                Client client = store.Client(c);
                string body = await new StreamReader(c.Request.Body).ReadToEndAsync();
                DayNote note = client?.Employee == null ? null : SerializationHelpers.DeserializeObjectFromXmlString<DayNote>(body);
                string text = note == null ? null : SessionCrypto.Decrypt(client, note.Text ?? string.Empty);
                lock (store.Sync)
                {
                    if (text == null || !store.Rows("Locations").Any(l => l.Is("LocationID", note.LocationID)))
                        return Wire.Xml(false);
                    store.Rows("DayNotes").Add(new JsonObject
                    {
                        ["LocationID"] = note.LocationID, ["EmployeeID"] = note.EmployeeID, ["DayNote"] = text,
                        ["Start"] = (note.Date.Date + note.StartTime.TimeOfDay).ToString("s"),
                        ["Minutes"] = Math.Max(0, (int)(note.EndTime.TimeOfDay - note.StartTime.TimeOfDay).TotalMinutes)
                    });
                }
                return Wire.Xml(true);
            });

            // Body: a TxCardEntry, Comment and each field value encrypted.
            app.MapPost("/TreatmentCard/AddEntry", async (HttpContext c, Store store) =>
            {
                Client client = store.Client(c);
                string body = await new StreamReader(c.Request.Body).ReadToEndAsync();
                TxCardEntry entry = client?.Employee == null ? null : SerializationHelpers.DeserializeObjectFromXmlString<TxCardEntry>(body);
                string comment = entry == null ? null : SessionCrypto.Decrypt(client, entry.Comment ?? string.Empty);
                var values = (entry?.FieldValues ?? new TxCardFieldValue[0])
                    .Select(v => new JsonObject { ["FieldID"] = v.FieldID, ["Value"] = SessionCrypto.Decrypt(client, v.Value ?? string.Empty) }).ToArray();
                int type = entry == null ? 0 : (int)entry.EntryType;
                lock (store.Sync)
                {
                    if (comment == null || values.Any(v => v["Value"] == null) || type < 0 || type >= EntryCodes.Length
                        || !store.Rows("Patients").Any(r => r.Is("PersonID", entry.PatientID)) || !store.Rows("TxCardLayouts").Any(r => r.Is("ptclID", entry.LayoutID)))
                        return Wire.Xml(false);
                    store.Rows("TxCardEntries").Add(new JsonObject
                    {
                        ["ptceID"] = Guid.NewGuid().ToString("B").ToUpper(), ["PatientID"] = entry.PatientID, ["ptclID"] = entry.LayoutID,
                        ["EmployeeID"] = entry.EmployeeID, ["Start"] = DateTime.Now.ToString("s"), ["EntryType"] = EntryCodes[type].ToString().Trim(),
                        ["Text"] = comment, ["Fields"] = new JsonArray(values)
                    });
                }
                return Wire.Xml(true);
            });
        }

        static PclTable Select(Store s, C command, Func<string, string> p)
        {
            switch (command)
            {
                case C.GetPatientsSQL: return Search(s, "Patients", p("FilterName"));
                case C.GetClientsSQL: return Search(s, "BillingParties", p("FilterName"));
                case C.GetDoctorsSQL: return Search(s, "Doctors", p("FilterName"));
                case C.GetEmployeesSQL: return Search(s, "Employees", p("FilterName"));
                case C.GetPersonsSQL: return Search(s, "Persons", p("FilterName"));
                case C.GetBillingPartyInfo: return EntityInfo(Find(s, "BillingParties", p("BillingPartyID")));
                case C.Emp_UserInfo: return EntityInfo(Find(s, "Employees", p("EmployeeID")));
                case C.GetPersonInfo2: return EntityInfo(People(s, p("DoctorID")).Select(x => x.Row));
                case C.PersonByPersonId: return EntityInfo(People(s, p("PersonID")).Select(x => x.Row));
                case C.Patient: return PatientInfo(s, Find(s, "Patients", p("PatientID")).ToList());

                case C.Emp_LocationsInfo:
                    return Table(Find(s, "Employees", p("EmployeeID")).SelectMany(e => e.Ids("LocationIDs"))
                        .SelectMany(id => s.Rows("Locations").Where(l => l.Is("LocationID", id)))
                        .Select(l => new { LocationID = l.S("LocationID"), Name = l.S("Name") }));
                case C.GetRelationships: return Relationships(s, p("PersonID"), p("RecordType"));
                case C.GetEmailsSQL:
                    return Table(s.Rows("Emails").Where(r => r.Is("PersonID", p("PersonID"))).Select(r => new { EMailAddress = r.S("EMailAddress") }));
                case C.GetPhoneNumbersSQL:
                case C.GetPhoneNumbers2SQL:
                    string table = Entities.FirstOrDefault(e => e.PhoneType == (p("PhoneType") ?? string.Empty)).Table;
                    bool known = table != null && Find(s, table, p("PersonID")).Any();
                    return Table(s.Rows("PhoneNumbers").Where(r => known && r.Is("PersonID", p("PersonID")))
                        .Select((r, i) => new { Index = i + 1, Description = r.S("Description"), Number = r.S("Number"), UseForSMS = r.B("UseForSMS") }));

                case C.PatientProfessionalsByPatId: return Doctors(s, p("PatientID"), "Professional");
                case C.PatientReferralsOutByPatId: return Doctors(s, p("PatientID"), "ReferredOut");
                case C.PatientReferralsInByPatId:
                    return Table(Find(s, "Patients", p("PatientID")).SelectMany(r => People(s, r.S("ReferredByID")))
                        .Select(x => new { PersonID = x.Row.S("PersonID"), Name = x.Row.S("Name"), DoctorType = x.Row.S("DoctorType"), ReferralSource = x.Source }));
                case C.PatientReferralsByPatId: return PatientList(s.Rows("Patients").Where(r => r.Is("ReferredByID", p("PatientID"))));
                case C.GetSeenPatients: return PatientList(s.Rows("Patients").Where(r => r.Is("ReferredByID", p("DoctorID"))));
                case C.GetReferredPatients:
                    return PatientList(s.Rows("PatientDoctors").Where(r => r.Is("DoctorID", p("DoctorID")) && r.S("Role") == "ReferredOut")
                        .SelectMany(r => Find(s, "Patients", r.S("PatientID"))));
                case C.ListDoctorStatistics: return DoctorStatistics(s, p("DoctorID"));

                case C.Financial_BalanceSummaryByPatientID: return Balances(Find(s, "Patients", p("PatientID")));
                case C.Financial_BalanceSummaryByBillingPartyID:
                    return AccountBalances(s, s.Rows("Patients").Where(r => r.Ids("BillingPartyIDs").Any(id => Same(id, p("BillingID")))));

                case C.Select_GetPTPimageTimepointList:
                    return Table(s.Rows("Timepoints").Where(r => r.Is("PatientID", p("PatientID"))).OrderBy(r => r.D("DateTime")).Select(r => new
                    {
                        TimepointID = r.S("TimepointID"), Code = r.S("Code"), Description = r.S("Description"),
                        DateTime = r.D("DateTime"), DateTimeFormatted = Format(r.D("DateTime"), "d")
                    }));
                case C.Doc_DocumentBrowserDir: return Documents(s, p("Path"), p("RecordID"), p("RecordType"));

                case C.GetPatientAppointments: return Appointments(s, s.Rows("Appointments").Where(r => r.Is("PatientID", p("PatientID"))));
                case C.GetAppointments: return Appointments(s, AppointmentsAt(s, p("LocationID"), p("ScheduleDate"), p("ScheduleDate")));
                case C.GetAppointmentTypeSummary:
                    return Table(AppointmentsAt(s, p("LocationID"), p("ScheduleDate"), p("ScheduleDate")).GroupBy(r => r.S("ApptTypeCode")).Select(g => new
                    {
                        ApptTypeCode = g.Key, ApptTypeDescription = g.First().S("ApptTypeDescription"), ApptTypeBackColor = g.First().Color("ApptTypeBackColor"), ApptCount = g.Count()
                    }));
                case C.GetAppointmentCounts:
                    return Table(AppointmentsAt(s, p("LocationID"), p("StartDate"), p("EndDate")).GroupBy(r => r.D("Start").Value.Date).OrderBy(g => g.Key)
                        .Select(g => new { ScheduleDate = g.Key, AppointmentCount = g.Count() }));
                case C.GetDayNotesForDateRange:
                    return Table(Between(s.Rows("DayNotes").Where(r => r.Is("LocationID", p("LocationID"))), p("StartDate"), p("EndDate")).Select(r => new
                    {
                        ScheduleDate = r.D("Start").Value.Date, DayNote = r.S("DayNote"), IsFullDayNote = r.I("Minutes") == 0,
                        StartTime = r.D("Start").Value, EndTime = r.D("Start").Value.AddMinutes(r.I("Minutes"))
                    }));
                case C.GetLayouts:
                    return Table(s.Rows("ScheduleLayouts").Select(r => new
                    {
                        slID = r.S("slID"), slDescription = r.S("slDescription"), locID = r.S("LocationID"), slStartTime = r.D("StartTime"),
                        slEndTime = r.D("EndTime"), slSlotUnit = r.I("SlotUnit"), slHeaderColor = r.Color("HeaderColor")
                    }));
                case C.GetTemplateScheduleColumns:
                    return Table(s.Rows("ScheduleColumns").Where(r => r.Is("slID", p("ScheduleLayoutID"))).Select(r => new { scID = r.S("scID"), scName = r.S("scName") }));
                case C.GetTemplateScheduleColumnsForLayoutAndDay:
                    JsonObject applied = Template(s, p("ScheduleLayoutID"), Day(p("ScheduleDate")));
                    return Table(s.Rows("ScheduleColumns").Where(r => r.Is("slID", p("ScheduleLayoutID"))).Select(r => new
                    {
                        scID = r.S("scID"), scName = r.S("scName"),
                        stcName = applied?["Columns"]?.AsArray().Select(x => x.AsObject()).FirstOrDefault(x => x.Is("scID", r.S("scID")))?.S("stcName")
                    }));
                case C.GetTemplateAppliedTemplates:
                    DateTime from = Day(p("StartDate"));
                    return Table(Enumerable.Range(0, Math.Max(0, (Day(p("EndDate")) - from).Days + 1)).Select(d => from.AddDays(d))
                        .Select(d => (Date: d, Template: Template(s, p("ScheduleLayoutID"), d))).Where(x => x.Template != null)
                        .Select(x => new { staDate = x.Date, stmpName = x.Template.S("stmpName"), stmpColor = x.Template.Color("stmpColor") }));

                case C.DataColumnsTreatmentCardLayout:
                    return Table(s.Rows("TxCardLayouts").OrderBy(r => r.I("ptclIndex")).Select(r => new
                    {
                        ptclID = r.S("ptclID"), ptclName = r.S("ptclName"), ptclDescription = r.S("ptclDescription"), ptclIndex = r.I("ptclIndex")
                    }));
                case C.DataColumnsTreatmentCardLayoutFields2:
                    return Table(s.Rows("TxCardFields").Where(r => r.Is("LayoutID", p("LayoutID"))).Select(r => new
                    {
                        ID = r.S("ID"), Code = r.S("Code"), Description = r.S("Description"), Type = r.S("Type"), Width = r.I("Width"),
                        IsRequired = r.B("IsRequired"), IsRichText = r.B("IsRichText"), IsSecurityRestricted = r.B("IsSecurityRestricted"),
                        LookupDisplay = r.I("LookupDisplay"), LookupSelection = r.I("LookupSelection"), PrefillWithApptTypeDesc = r.B("PrefillWithApptTypeDesc"),
                        PromptForOverride = r.B("PromptForOverride"), RequireFingerprint = r.B("RequireFingerprint"), ShowInDoMo = r.B("ShowInDoMo"), Continue = r.B("Continue")
                    }));
                case C.DataColumnsTreatmentCardLayoutFields:
                    return Table(s.Rows("TxCardFields").Where(r => r.Is("LayoutID", p("LayoutID"))).Select(r => new
                    {
                        cfldid = r.S("ID"), cfldcode = r.S("Code"), cflddescription = r.S("Description"), cfldType = r.S("Type"), cfldwidth = r.I("Width")
                    }));
                case C.DataColumnsTreatmentCardEntry: return Entries(s, CardEntries(s, p));
                case C.DataColumnsTreatmentCardLastEntries2:
                    string types = p("EntryTypes") ?? string.Empty;
                    return Entries(s, s.Rows("TxCardEntries").Where(r => r.Is("PatientID", p("PatientID")) && (types.Length == 0 || types.Contains(r.S("EntryType"))))
                        .GroupBy(r => Store.NormalizeID(r.S("ptclID"))).Select(g => g.OrderByDescending(r => r.D("Start")).First()));
                case C.DataColumnsTreatmentCardFieldsByEntryID: return EntryFields(s.Rows("TxCardEntries").Where(r => r.Is("ptceID", p("EntryID"))));
                case C.DataColumnsTreatmentCardEntryFields: return EntryFields(CardEntries(s, p));
                case C.DataColumnsTreatmentCardLookupItems:
                    return Table(s.Rows("TxCardFields").Where(r => r.Is("ID", p("TreatmentCardFieldID"))).SelectMany(r => r.Ids("LookupItems")).Select(v => new { Value = v }));
                case C.DataColumnsTreatmentCardColors:
                    return Table(s.Rows("TxCardColors").Select(r => new { EntryType = EntryCodes.IndexOf(r.S("EntryType")), Color = r.Color("Color") }));
                case C.DataColumnsToothChartView:
                    return Table(s.Rows("ToothChartViews").Select(r => new { ToothChartViewID = r.S("ToothChartViewID"), ToothChartViewName = r.S("ToothChartViewName") }));
                default:
                    return null;
            }
        }

        /// <summary>
        /// FilterName as the user typed it, read as a SQL LIKE pattern (% and _) that the start of
        /// the index name ("Berg, Anna") or the name ("Anna Berg") must match; "%" lists all.
        /// </summary>
        static PclTable Search(Store s, string table, string filter)
        {
            var like = new Regex("^" + Regex.Escape(filter ?? string.Empty).Replace("%", ".*").Replace("_", "."), RegexOptions.IgnoreCase);
            return Table(s.Rows(table).Where(r => like.IsMatch(r.S("IndexName") ?? string.Empty) || like.IsMatch(r.S("Name") ?? string.Empty))
                .OrderBy(r => r.S("IndexName")).Select(r => new { PersonID = r.S("PersonID"), Name = r.S("Name"), IndexName = r.S("IndexName"), BirthDate = r.D("BirthDate") }));
        }

        static PclTable EntityInfo(IEnumerable<JsonObject> rows)
        {
            return Table(rows.Select(r => new
            {
                PersonID = r.S("PersonID"), Name = r.S("Name"), IndexName = r.S("IndexName"), Called = r.S("Called"),
                BirthDate = r.D("BirthDate"), BirthDateFormatted = Format(r.D("BirthDate"), "d"), Gender = r.S("Gender"),
                Street = r.S("Street"), City = r.S("City"), State = r.S("State"), PostalCode = r.S("PostalCode"), Country = r.S("Country"),
                DefaultEmail = r.S("DefaultEmail"), DefaultPhoneNumber = r.S("DefaultPhoneNumber"),
                PracticeName = r.S("PracticeName"), Spouse = r.S("Spouse"), Notes = r.S("Notes"), Website = r.S("Website")
            }));
        }

        /// <summary>The entity columns and the patient's treatment; its months run from the start to the deband date or today.</summary>
        static PclTable PatientInfo(Store s, List<JsonObject> patients)
        {
            PclTable table = EntityInfo(patients);
            PclTable more = Table(patients.Select(r =>
            {
                JsonObject t = Treatment(s, r);
                DateTime? start = r.D("patStartDate"), deband = t.D("patDebandDate"), completion = t.D("patEstimatedCompletionDate"), recall = t.D("patRecallDate");
                DateTime end = deband ?? DateTime.Today;
                return new
                {
                    patOtherID = r.S("patOtherID"), patStartDate = start, patStartDateFormatted = Format(start, "d"),
                    patDebandDate = deband, patDebandDateFormatted = Format(deband, "d"),
                    patEstimatedCompletionDate = completion, patEstimatedCompletionDateFormatted = Format(completion, "d"),
                    patRecallDate = recall, patRecallDateFormatted = Format(recall, "d"), patRecallDescription = t.S("patRecallDescription"),
                    patTreatmentMonths = start == null ? (int?)null : Math.Max(0, (end.Year - start.Value.Year) * 12 + end.Month - start.Value.Month - (end.Day < start.Value.Day ? 1 : 0)),
                    statDescription = r.S("statDescription"), statBackColor = r.Color("statBackColor"), statForeColor = r.Color("statForeColor")
                };
            }));
            foreach (DataColumn column in more.Columns)
            {
                table.Columns.Add(column.ColumnName, column.DataType);
                for (int i = 0; i < table.Rows.Count; i++)
                    table.Rows[i][column.ColumnName] = more.Rows[i][column];
            }
            return table;
        }

        static JsonObject Treatment(Store s, JsonObject patient)
        {
            return s.Rows("Treatments").FirstOrDefault(t => t.Is("PatientID", patient.S("PersonID"))) ?? new JsonObject();
        }

        /// <summary>Who the person of that record type is related to: billing party links and the Relationships rows.</summary>
        static PclTable Relationships(Store s, string id, string recordType)
        {
            JsonObject me = People(s, id).Where(x => x.Code == (recordType ?? string.Empty).ToLower()).Select(x => x.Row).FirstOrDefault();
            var links = new List<(string ID, string Description)>();
            if (me != null)
            {
                links.AddRange(me.Ids("BillingPartyIDs").Concat(me.Ids("PatientIDs")).Select(other => (other, string.Empty)));
                links.AddRange(s.Rows("Relationships").Where(r => r.Is("PersonID", id)).Select(r => (r.S("RelatedID"), r.S("Description"))));
            }
            return Table(links.GroupBy(l => Store.NormalizeID(l.ID)).SelectMany(g => People(s, g.Key).Take(1).Select(x => new
            {
                PersonID = x.Row.S("PersonID"), Name = x.Row.S("Name"), IndexName = x.Row.S("IndexName"),
                Description = g.Select(l => l.Description).FirstOrDefault(d => !string.IsNullOrEmpty(d)) ?? string.Empty, PersonType = x.Code
            })));
        }

        static PclTable Doctors(Store s, string patientID, string role)
        {
            return Table(s.Rows("PatientDoctors").Where(r => r.Is("PatientID", patientID) && r.S("Role") == role)
                .SelectMany(r => Find(s, "Doctors", r.S("DoctorID"))).Select(d => new { PersonID = d.S("PersonID"), Name = d.S("Name"), DoctorType = d.S("DoctorType") }));
        }

        static PclTable PatientList(IEnumerable<JsonObject> patients)
        {
            return Table(patients.OrderBy(r => r.S("IndexName")).Select(r => new { PersonID = r.S("PersonID"), Name = r.S("Name"), IndexName = r.S("IndexName") }));
        }

        /// <summary>
        /// The figures the doctor's profile shows, over the patients the doctor referred: contract
        /// fees of treatments started (all time, last 12 months) and not yet started, what was
        /// charged, paid (charged less still due) and is still due, and what is not yet billed.
        /// </summary>
        static PclTable DoctorStatistics(Store s, string doctorID)
        {
            var referred = s.Rows("Patients").Where(r => r.Is("ReferredByID", doctorID))
                .Select(r => (Patient: r, Tx: Treatment(s, r), Start: r.D("patStartDate"))).ToList();
            var started = referred.Where(x => x.Start <= DateTime.Today).ToList();
            return Table(new[]
            {
                ("TX Starts Last 12 Months", started.Where(x => x.Start > DateTime.Today.AddMonths(-12)).Sum(x => x.Tx.M("ContractFee"))),
                ("TX Starts All Time", started.Sum(x => x.Tx.M("ContractFee"))),
                ("Payments", referred.Sum(x => x.Tx.M("Charged") - x.Patient.M("PatAmount") - x.Patient.M("InsAmount"))),
                ("Charges", referred.Sum(x => x.Tx.M("Charged"))),
                ("Unbilled Contracts", started.Sum(x => x.Tx.M("ContractFee") - x.Tx.M("Charged"))),
                ("Unbilled Benefits", referred.Sum(x => x.Tx.M("InsBenefit") - x.Tx.M("InsBilled"))),
                ("Patient Total Due", referred.Sum(x => x.Patient.M("PatAmount"))),
                ("Ins Total Due", referred.Sum(x => x.Patient.M("InsAmount"))),
                ("Unstarted Treatments", referred.Except(started).Sum(x => x.Tx.M("ContractFee")))
            }.Select(x => new { Description = x.Item1, Amount = x.Item2 }));
        }

        /// <summary>One line per patient: what is due.</summary>
        static PclTable Balances(IEnumerable<JsonObject> patients)
        {
            return BalanceLines(patients.OrderBy(r => r.S("IndexName")).Select(r => (r.S("Name"), r.M("PatAmount"), r.M("InsAmount"))));
        }

        /// <summary>
        /// A billing party's account over its patients, in the lines its profile reads: what is due,
        /// the part of it not yet past due, the part past due (PatPastDue, InsPastDue), and the account
        /// balance: what is due and the contract still to be charged (less the benefit still to be billed,
        /// which the insurance owes).
        /// </summary>
        static PclTable AccountBalances(Store s, IEnumerable<JsonObject> patients)
        {
            var all = patients.Select(r => (Patient: r, Tx: Treatment(s, r))).ToList();
            decimal Sum(Func<JsonObject, JsonObject, decimal> amount) => all.Sum(x => amount(x.Patient, x.Tx));
            decimal pat = Sum((r, t) => r.M("PatAmount")), ins = Sum((r, t) => r.M("InsAmount"));
            decimal patPast = Sum((r, t) => r.M("PatPastDue")), insPast = Sum((r, t) => r.M("InsPastDue"));
            decimal unbilled = Sum((r, t) => t.M("InsBenefit") - t.M("InsBilled"));
            return BalanceLines(new[]
            {
                ("Total Due", pat, ins),
                ("Current w/ Credits", pat - patPast, ins - insPast),
                ("Total Past Due", patPast, insPast),
                ("Account Balance", pat + Sum((r, t) => t.M("ContractFee") - t.M("Charged")) - unbilled, ins + unbilled)
            });
        }

        static PclTable BalanceLines(IEnumerable<(string Description, decimal Pat, decimal Ins)> lines)
        {
            return Table(lines.Select(l => new { l.Description, PatAmount = l.Pat, InsAmount = l.Ins, TotalAmount = l.Pat + l.Ins }));
        }

        /// <summary>The files and sub-folders (type D) directly in a folder of an entity's documents.</summary>
        static PclTable Documents(Store s, string path, string recordID, string recordType)
        {
            string dir = (path ?? string.Empty).Trim('\\');
            var items = new List<(string Type, string Path, string Name, string Share, long? Size)>();
            foreach (JsonObject doc in s.Rows("Documents").Where(r => r.Is("RecordID", recordID) && string.Equals(r.S("RecordType"), recordType, StringComparison.OrdinalIgnoreCase)))
            {
                string file = doc.S("Path").Trim('\\');
                string rest = dir.Length == 0 ? file : file.StartsWith(dir + "\\", StringComparison.OrdinalIgnoreCase) ? file.Substring(dir.Length + 1) : null;
                if (rest == null)
                    continue;
                int slash = rest.IndexOf('\\');
                items.Add(slash < 0 ? ("F", file, rest, doc.S("DocShareID"), Convert.FromBase64String(doc.S("Content") ?? string.Empty).Length)
                    : ("D", dir.Length == 0 ? rest.Substring(0, slash) : dir + "\\" + rest.Substring(0, slash), rest.Substring(0, slash), null, null));
            }
            return Table(items.Distinct().OrderBy(i => i.Type).ThenBy(i => i.Name).Select(i => new { i.Type, i.Path, i.Name, DocShareID = i.Share, FileSize = i.Size }));
        }

        static IEnumerable<JsonObject> AppointmentsAt(Store s, string locationID, string from, string to)
        {
            return Between(s.Rows("Appointments").Where(r => r.Is("LocationID", locationID)), from, to);
        }

        /// <summary>Rows whose Start falls on the days from..to (both included), in time order.</summary>
        static IEnumerable<JsonObject> Between(IEnumerable<JsonObject> rows, string from, string to)
        {
            return rows.Where(r => r.D("Start")?.Date >= Day(from) && r.D("Start")?.Date <= Day(to)).OrderBy(r => r.D("Start"));
        }

        static PclTable Appointments(Store s, IEnumerable<JsonObject> rows)
        {
            return Table(rows.OrderBy(r => r.D("Start")).Select(r =>
            {
                JsonObject patient = Find(s, "Patients", r.S("PatientID")).FirstOrDefault() ?? new JsonObject();
                JsonObject location = s.Rows("Locations").FirstOrDefault(l => l.Is("LocationID", r.S("LocationID"))) ?? new JsonObject();
                int? statusColor = s.Rows("ApptStatuses").FirstOrDefault(x => x.S("Name") == r.S("ApptStatus"))?.Color("ForeColor");
                DateTime? start = r.D("Start"), entered = r.D("DateEntered");
                return new
                {
                    AppointmentID = r.S("AppointmentID"), AppointmentDate = start?.Date, AppointmentDateFormatted = Format(start, "d"),
                    AppointmentTime = start, AppointmentTimeFormatted = Format(start, "t"), ApptStartDateTime = start, ApptStartDateTimeFormatted = Format(start, "g"),
                    ApptStatus = r.S("ApptStatus"), ApptStatusForeColor = statusColor, StatusForeColor = statusColor,
                    ApptTypeCode = r.S("ApptTypeCode"), ApptTypeDescription = r.S("ApptTypeDescription"), ApptTypeBackColor = r.Color("ApptTypeBackColor"),
                    Assistant = r.S("Assistant"), DateEntered = entered, DateEnteredFormatted = Format(entered, "d"), LocationCode = location.S("Code"),
                    Minutes = r.I("Minutes"), Orthodontist = r.S("Orthodontist"), PatientName = patient.S("Name"), PatientIndexName = patient.S("IndexName"),
                    PatientID = r.S("PatientID"), patOtherID = patient.S("patOtherID"), PatSpecialty = r.S("PatSpecialty")
                };
            }));
        }

        /// <summary>The template of a layout that applies on the day's weekday, or null.</summary>
        static JsonObject Template(Store s, string layoutID, DateTime day)
        {
            return s.Rows("ScheduleTemplates").FirstOrDefault(t => t.Is("slID", layoutID) && t.Ids("Days").Contains(day.DayOfWeek.ToString()));
        }

        /// <summary>A patient's entries in a layout, newest first, at most FilterNumber of them.</summary>
        static IEnumerable<JsonObject> CardEntries(Store s, Func<string, string> p)
        {
            IEnumerable<JsonObject> entries = s.Rows("TxCardEntries").Where(r => r.Is("PatientID", p("PatientID")) && r.Is("ptclID", p("ptclID")))
                .OrderByDescending(r => r.D("Start"));
            return int.TryParse(p("FilterNumber"), out int count) ? entries.Take(count) : entries;
        }

        /// <summary>Entries, each with the patient's appointment of that day as its visit.</summary>
        static PclTable Entries(Store s, IEnumerable<JsonObject> entries)
        {
            return Table(entries.Select(r => new
            {
                ptceID = r.S("ptceID"), ptceDateTime = r.D("Start"), FormatDateTime = Format(r.D("Start"), "g"), ptceEntryType = r.S("EntryType"), ptceText = r.S("Text"),
                schID = s.Rows("Appointments").FirstOrDefault(a => a.Is("PatientID", r.S("PatientID")) && a.D("Start")?.Date == r.D("Start")?.Date)?.S("AppointmentID"),
                ptclID = r.S("ptclID")
            }));
        }

        static PclTable EntryFields(IEnumerable<JsonObject> entries)
        {
            return Table(entries.SelectMany(e => (e["Fields"] as JsonArray ?? new JsonArray()).Select(f => f.AsObject()).Select(f => new
            {
                ptceid = e.S("ptceID"), cfldid = f.S("FieldID"), ptcefvaluetext = f.S("Value"), ptcefbackcolor = f.Color("BackColor"), ptcefforecolor = f.Color("ForeColor")
            })));
        }

        static IEnumerable<JsonObject> Find(Store s, string table, string id)
        {
            return s.Rows(table).Where(r => r.Is("PersonID", id));
        }

        /// <summary>The person with this id in any entity table.</summary>
        static IEnumerable<(JsonObject Row, string Code, string Source)> People(Store s, string id)
        {
            return Entities.SelectMany(e => Find(s, e.Table, id).Select(r => (r, e.Code, e.Source)));
        }

        /// <summary>A one-table result whose columns are the properties of T, typed; nulls become DBNull.</summary>
        static PclTable Table<T>(IEnumerable<T> rows)
        {
            var table = new PclTable("Table");
            PropertyInfo[] columns = typeof(T).GetProperties();
            foreach (PropertyInfo column in columns)
                table.Columns.Add(column.Name, Nullable.GetUnderlyingType(column.PropertyType) ?? column.PropertyType);
            foreach (T row in rows)
                table.Rows.Add(columns.Select(c => c.GetValue(row) ?? DBNull.Value).ToArray());
            return table;
        }

        static string Format(DateTime? value, string format) => value?.ToString(format, Shown);

        static DateTime Day(string value) => DateTime.Parse(value, CultureInfo.InvariantCulture).Date;

        static bool Same(string a, string b) => Store.NormalizeID(a) is string id && id == Store.NormalizeID(b);

        static bool Is(this JsonObject r, string name, string id) => Same(r.S(name), id);

        static string S(this JsonObject r, string name) => r[name]?.ToString();

        static DateTime? D(this JsonObject r, string name) => r[name] == null ? null : DateTime.Parse(r.S(name), CultureInfo.InvariantCulture);

        static int I(this JsonObject r, string name) => (int?)r[name] ?? 0;

        static decimal M(this JsonObject r, string name) => (decimal?)r[name] ?? 0;

        static bool B(this JsonObject r, string name) => (bool?)r[name] ?? false;

        static IEnumerable<string> Ids(this JsonObject r, string name) => r[name] is JsonArray a ? a.Select(x => x.ToString()) : Enumerable.Empty<string>();

        /// <summary>#RRGGBB as a Windows colour int (0x00BBGGRR).</summary>
        static int? Color(this JsonObject r, string name)
        {
            if (r.S(name) is not string hex)
                return null;
            int rgb = int.Parse(hex.TrimStart('#'), NumberStyles.HexNumber);
            return (rgb >> 16) | (rgb & 0xFF00) | ((rgb & 0xFF) << 16);
        }
    }
}
