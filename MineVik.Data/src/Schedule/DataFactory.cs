/*
 * Reads and writes scheduling data through an OceanBase connection: appointments, appointment
 * types and classes, schedule layouts and columns, applied templates, day notes, appointment
 * counts and summaries, chairs, schedule days, open-slot searches and light bar chair state. Each
 * operation has a synchronous method and an Async wrapper. The wrapper runs the synchronous method
 * inside a work item queued with ThreadPool.QueueUserWorkItem and passes the outcome, wrapped in
 * OceanAsyncResult, to an optional callback. A synchronous method either builds CmdParams, runs a
 * select command through CommandExecutorProxy and maps each recordset row into a DataModelFactory
 * object, or forwards to one ScheduleProxy call. Every synchronous method creates its own proxy
 * and routes caught exceptions to ExceptionHandler.HandleException before returning whatever value
 * it holds at that point.
 */
using System;
using System.Collections.Generic;

using MineVik.Data.Core;
using MineVik.Data.Core.Ocean;

using MineVik.Data.Ocean;
using MineVik.DataModel;
using MineVik.DataModel.Core;
using MineVik.DataModel.Core.Schedule;
using MineVik.DataModel.Schedule;
using MineVik.Utility;

namespace MineVik.Data.Schedule
{
	/// <summary>
	/// Has only static methods and no fields, so calls share no state inside this class; whatever a
	/// caller sees in common comes through the OceanBase instance it passes in.
	/// </summary>
	public class DataFactory
	{
		#region Appointment

		/// <summary>
		/// Returns at once after queuing the work; the patient's appointments reach the caller only
		/// through the callback, which runs inside the queued work item rather than on the calling
		/// thread.
		/// </summary>
		public static void GetPatientAppointmentsAsync(Data.Ocean.OceanBase ocean, string patientID, OceanAsyncCallback<List<IAppointment>> callback,
			OceanProgressCallback progressCallback)
		{
			ThreadPool.QueueUserWorkItem(() =>
			{
				// Starts as null, so if building the result throws, the finally block still calls
				// the callback, but with null instead of an OceanAsyncResult; callers need to
				// handle a null result.
				OceanAsyncResult<List<IAppointment>> result = null;
				try
				{
					result = new OceanAsyncResult<List<IAppointment>>(GetPatientAppointments(ocean, patientID, progressCallback));
				}
				finally
				{
					// A null callback is allowed: the query still runs, and its result is
					// discarded.
					if (callback != null)
						callback(result);
				}

			});
		}

		/// <summary>
		/// Sends one PatientID parameter to the GetPatientAppointments select command and turns
		/// every returned row into an IAppointment, keeping the order of the rows.
		/// </summary>
		public static List<IAppointment> GetPatientAppointments(Data.Ocean.OceanBase ocean, string patientID, OceanProgressCallback progressCallback)
		{
			// Created before the try block, so a null recordset or a handled exception gives back
			// an empty list rather than null.
			var ret = new List<IAppointment>();

			try
			{
				var proxy = new CommandExecutorProxy(ocean);
				var cmdParams = new CmdParams();
				var cmdParam = new CmdParam();
				cmdParam.Name = @"PatientID";
				cmdParam.Value = patientID;
				cmdParams.Add(cmdParam);

				// A null recordset skips mapping entirely, so the caller gets the empty list from
				// above.
				var recordset = proxy.ExecuteSelectCommand(enumSelectCommandType.GetPatientAppointments, cmdParams, progressCallback);
				if (recordset != null)
				{

					// Maps the current row and then advances; with three rows the loop runs three
					// times and adds three appointments. A recordset that starts at EOF adds none.
					// Removing the MoveNext call would leave EOF false and the loop would never
					// end.
					while (!recordset.EOF)
					{
						// Each row gets a fresh object from DataModelFactory, so no two list
						// entries share one instance.
						var obj = DataModelFactory.GetAppointment();
						obj.ID = recordset[@"AppointmentID"].ValueString;
						obj.Date = recordset[@"AppointmentDate"].ValueDateTime;
						obj.DateFormatted = recordset[@"AppointmentDateFormatted"].ValueString;
						obj.Time = recordset[@"AppointmentTime"].ValueDateTime;
						obj.TimeFormatted = recordset[@"AppointmentTimeFormatted"].ValueString;
						obj.StartDateTime = recordset[@"ApptStartDateTime"].ValueDateTime;
						obj.StartDateTimeFormatted = recordset[@"ApptStartDateTimeFormatted"].ValueString;
						// Writes into obj.Status and obj.Type directly, so this relies on
						// GetAppointment returning an object whose Status and Type are already
						// set; a null there throws and ends the loop.
						obj.Status.Description = recordset[@"ApptStatus"].ValueString;
						// The patient query supplies this colour in a column named
						// ApptStatusForeColor, while the location-and-day query below uses
						// StatusForeColor; keep each name matched to its own command.
						obj.Status.ForeColor = recordset[@"ApptStatusForeColor"].ValueInt32;
						obj.Type.Code = recordset[@"ApptTypeCode"].ValueString;
						obj.Type.Description = recordset[@"ApptTypeDescription"].ValueString;
						obj.Type.BackColor = recordset[@"ApptTypeBackColor"].ValueInt32;
						obj.Assistant = recordset[@"Assistant"].ValueString;
						obj.DateEntered = recordset[@"DateEntered"].ValueDateTime;
						obj.DateEnteredFormatted = recordset[@"DateEnteredFormatted"].ValueString;
						obj.LocationCode = recordset[@"LocationCode"].ValueString;
						obj.Minutes = recordset[@"Minutes"].ValueInt32;
						obj.Orthodontist = recordset[@"Orthodontist"].ValueString;
						obj.PatientName = recordset[@"PatientName"].ValueString;
						obj.PatientIndexName = recordset[@"PatientIndexName"].ValueString;
						obj.PatientID = recordset[@"PatientID"].ValueString;

						// PatSpecialty is the only column this mapping checks before reading; when
						// the command leaves it out, the property keeps whatever value
						// GetAppointment gave it.
						if (recordset.ContainsColumn(@"PatSpecialty"))
						{
							obj.PatSpecialty = recordset[@"PatSpecialty"].ValueString;
						}
						ret.Add(obj);
						recordset.MoveNext();
					}
					// Reached only when the loop finishes normally. If a row throws and
					// HandleException returns, the method returns the appointments mapped before
					// the failing row.
					recordset.Close();
					recordset.Dispose();
				}
			}
			catch (Exception exception)
			{
				// The true argument is passed through to the handler unchanged. If the handler
				// rethrows, the exception reaches the Async wrapper and the callback receives
				// null.
				ExceptionHandler.HandleException(exception, true);
			}

			return ret;
		}

		/// <summary>
		/// Queues GetAppointmentsForLocationAndDay and reports its list through the callback,
		/// following the same null-result rules as the patient wrapper above.
		/// </summary>
		public static void GetAppointmentsForLocationAndDayAsync(Data.Ocean.OceanBase ocean, string locationID, DateTime scheduleDay, OceanAsyncCallback<List<IAppointment>> callback,
			OceanProgressCallback progressCallback)
		{
			ThreadPool.QueueUserWorkItem(() =>
			{
				OceanAsyncResult<List<IAppointment>> result = null;
				try
				{
					result = new OceanAsyncResult<List<IAppointment>>(GetAppointmentsForLocationAndDay(ocean, locationID, scheduleDay, progressCallback));
				}
				finally
				{
					if (callback != null)
						callback(result);
				}

			});
		}

		/// <summary>
		/// Loads all appointments for one location on one day through the GetAppointments select
		/// command and maps them much like GetPatientAppointments, though with a few different
		/// columns.
		/// </summary>
		public static List<IAppointment> GetAppointmentsForLocationAndDay(Data.Ocean.OceanBase ocean, string locationID, DateTime scheduleDay, OceanProgressCallback progressCallback)
		{
			var ret = new List<IAppointment>();

			try
			{
				var proxy = new CommandExecutorProxy(ocean);
				var cmdParams = new CmdParams();
				var cmdParam = new CmdParam();
				cmdParam.Name = "LocationID";
				cmdParam.Value = locationID;
				cmdParams.Add(cmdParam);
				cmdParam = new CmdParam();
				cmdParam.Name = "ScheduleDate";
				// The day is sent as a string made by DataHelpers.ToUTCTimeStringNoOffset;
				// GetScheduleColumnsForLayoutAndDay uses ToUTCTimeString instead, so the two
				// string forms are not interchangeable between commands.
				cmdParam.Value = DataHelpers.ToUTCTimeStringNoOffset(scheduleDay);
				cmdParams.Add(cmdParam);
				var recordset = proxy.ExecuteSelectCommand(enumSelectCommandType.GetAppointments, cmdParams, progressCallback);
				if (recordset != null)
				{

					while (!recordset.EOF)
					{
						var obj = DataModelFactory.GetAppointment();
						obj.ID = recordset[@"AppointmentID"].ValueString;
						obj.Date = recordset[@"AppointmentDate"].ValueDateTime;
						obj.DateFormatted = recordset[@"AppointmentDateFormatted"].ValueString;
						obj.Time = recordset[@"AppointmentTime"].ValueDateTime;
						obj.TimeFormatted = recordset[@"AppointmentTimeFormatted"].ValueString;
						obj.StartDateTime = recordset[@"ApptStartDateTime"].ValueDateTime;
						obj.StartDateTimeFormatted = recordset[@"ApptStartDateTimeFormatted"].ValueString;
						obj.Status.Description = recordset[@"ApptStatus"].ValueString;
						// This command names the status colour column StatusForeColor, not
						// ApptStatusForeColor.
						obj.Status.ForeColor = recordset[@"StatusForeColor"].ValueInt32;
						obj.Type.Code = recordset[@"ApptTypeCode"].ValueString;
						obj.Type.Description = recordset[@"ApptTypeDescription"].ValueString;
						obj.Type.BackColor = recordset[@"ApptTypeBackColor"].ValueInt32;
						obj.Assistant = recordset[@"Assistant"].ValueString;
						obj.DateEntered = recordset[@"DateEntered"].ValueDateTime;
						obj.DateEnteredFormatted = recordset[@"DateEnteredFormatted"].ValueString;
						obj.LocationCode = recordset[@"LocationCode"].ValueString;
						obj.Minutes = recordset[@"Minutes"].ValueInt32;
						obj.Orthodontist = recordset[@"Orthodontist"].ValueString;
						// This query does not read a patient name; PatientName is set to an empty
						// string, and only PatientIndexName is filled from the row.
						obj.PatientName = "";
						obj.PatientIndexName = recordset[@"PatientIndexName"].ValueString;
						obj.PatientID = recordset[@"PatientID"].ValueString;
						// patOtherID is read here but not in GetPatientAppointments, so
						// PatientOtherID is filled only for appointments loaded by location and
						// day.
						obj.PatientOtherID = recordset[@"patOtherID"].ValueString;

						ret.Add(obj);
						recordset.MoveNext();
					}
					recordset.Close();
					recordset.Dispose();
				}
			}
			catch (Exception exception)
			{
				ExceptionHandler.HandleException(exception, true);
			}

			return ret;
		}


		/// <summary>
		/// Queues PostAppointment and hands the new Guid to the callback; on failure the callback
		/// receives Guid.Empty inside the result, or a null result if anything escapes.
		/// </summary>
		public static void PostAppointmentAsync(Data.Ocean.OceanBase ocean, AppointmentNew appointment, OceanAsyncCallback<Guid> callback)
		{
			ThreadPool.QueueUserWorkItem(() =>
			{
				OceanAsyncResult<Guid> result = null;
				try
				{
					result = new OceanAsyncResult<Guid>(PostAppointment(ocean, appointment));
				}
				finally
				{
					if (callback != null)
						callback(result);
				}

			});
		}

		/// <summary>
		/// Forwards the appointment to ScheduleProxy.PostAppointment. Guid.Empty is the return
		/// value whenever the proxy throws and the handler returns, so callers can tell a failed
		/// post by comparing with Guid.Empty.
		/// </summary>
		public static Guid PostAppointment(Data.Ocean.OceanBase ocean, AppointmentNew appointment)
		{
			var ret = Guid.Empty;

			try
			{
				var proxy = new ScheduleProxy(ocean);
				ret = proxy.PostAppointment(appointment);
			}
			catch (Exception exception)
			{
				ExceptionHandler.HandleException(exception, true);
			}

			return ret;
		}

		/// <summary>
		/// Queues GetAppointmentTypes and reports its list, which can be null, through the
		/// callback.
		/// </summary>
		public static void GetAppointmentTypesAsync(Data.Ocean.OceanBase ocean, Guid? appointmentClassId,
			OceanAsyncCallback<List<AppointmentType>> callback)
		{
			ThreadPool.QueueUserWorkItem(() =>
			{
				OceanAsyncResult<List<AppointmentType>> result = null;
				try
				{
					result = new OceanAsyncResult<List<AppointmentType>>(GetAppointmentTypes(ocean, appointmentClassId));
				}
				finally
				{
					if (callback != null)
						callback(result);
				}

			});
		}

		/// <summary>
		/// Unlike the recordset-based methods, this starts from null and not an empty list, so a
		/// handled failure returns null; the nullable class id is passed to the proxy as given.
		/// </summary>
		public static List<AppointmentType> GetAppointmentTypes(Data.Ocean.OceanBase ocean, Guid? appointmentClassId)
		{
			List<AppointmentType> ret = null;

			try
			{
				var proxy = new ScheduleProxy(ocean);
				ret = proxy.GetAppointmentTypes(appointmentClassId);
			}
			catch (Exception exception)
			{
				ExceptionHandler.HandleException(exception, true);
			}
			return ret;
		}

		/// <summary>
		/// Queues GetAppointmentClasses and reports its list, which can be null, through the
		/// callback.
		/// </summary>
		public static void GetAppointmentClassesAsync(Data.Ocean.OceanBase ocean, bool? includeAppointmentTypes, OceanAsyncCallback<List<AppointmentClass>> callback)
		{
			ThreadPool.QueueUserWorkItem(() =>
			{
				OceanAsyncResult<List<AppointmentClass>> result = null;
				try
				{
					result = new OceanAsyncResult<List<AppointmentClass>>(GetAppointmentClasses(ocean, includeAppointmentTypes));
				}
				finally
				{
					if (callback != null)
						callback(result);
				}

			});
		}

		/// <summary>
		/// Passes the nullable includeAppointmentTypes flag to ScheduleProxy unchanged; a handled
		/// failure returns null because ret starts as null.
		/// </summary>
		public static List<AppointmentClass> GetAppointmentClasses(Data.Ocean.OceanBase ocean, bool? includeAppointmentTypes)
		{
			List<AppointmentClass> ret = null;

			try
			{
				var proxy = new ScheduleProxy(ocean);
				ret = proxy.GetAppointmentClasses(includeAppointmentTypes);
			}
			catch (Exception exception)
			{
				ExceptionHandler.HandleException(exception, true);
			}
			return ret;
		}

		#endregion

		#region Schedule

		/// <summary>
		/// Queues GetScheduleColumnsForLayoutAndDay and hands its column list to the callback.
		/// </summary>
		public static void GetScheduleColumnsForLayoutAndDayAsync(Data.Ocean.OceanBase ocean, ILayout layout, DateTime day, OceanAsyncCallback<List<IColumn>> callback)
		{
			ThreadPool.QueueUserWorkItem(() =>
			{
				OceanAsyncResult<List<IColumn>> result = null;
				try
				{
					result = new OceanAsyncResult<List<IColumn>>(GetScheduleColumnsForLayoutAndDay(ocean, layout, day));
				}
				finally
				{
					if (callback != null)
						callback(result);
				}

			});
		}

		/// <summary>
		/// Runs GetTemplateScheduleColumnsForLayoutAndDay with the layout's ID and a day, producing
		/// one IColumn per row that carries ID, name and templated name when those columns exist.
		/// </summary>
		public static List<IColumn> GetScheduleColumnsForLayoutAndDay(Data.Ocean.OceanBase ocean, ILayout layout, DateTime day)
		{
			var ret = new List<IColumn>();

			try
			{
				var proxy = new CommandExecutorProxy(ocean);
				var cmdParams = new CmdParams();
				var cmdParam = new CmdParam();
				cmdParam.Name = "ScheduleLayoutID";
				// Reads layout.ID inside the try block, so a null layout raises an exception that
				// goes to HandleException and, if the handler returns, gives an empty list.
				cmdParam.Value = layout.ID;
				cmdParams.Add(cmdParam);
				cmdParam = new CmdParam();
				cmdParam.Name = "ScheduleDate";
				// This is the only call in this class that uses ToUTCTimeString; the others use
				// ToUTCTimeStringNoOffset.
				cmdParam.Value = DataHelpers.ToUTCTimeString(day);
				cmdParams.Add(cmdParam);

				// No progress callback is passed here, unlike the appointment queries.
				var recordset = proxy.ExecuteSelectCommand(enumSelectCommandType.GetTemplateScheduleColumnsForLayoutAndDay, cmdParams);
				if (recordset != null)
				{
					while (!recordset.EOF)
					{
						var obj = DataModelFactory.GetColumn();

						// Each field is read only when its column is present; an absent column
						// leaves the value that DataModelFactory.GetColumn set, so a row with none
						// of these columns still adds a column object.
						if (recordset.ContainsColumn("scID"))
						{
							obj.ID = recordset["scID"].ValueString;
						}
						if (recordset.ContainsColumn("scName"))
						{
							obj.Name = recordset["scName"].ValueString;
						}
						if (recordset.ContainsColumn("stcName"))
						{
							// TemplatedName is filled only by this day-specific query;
							// GetScheduleColumnsForLayout does not read stcName.
							obj.TemplatedName = recordset["stcName"].ValueString;
						}

						ret.Add(obj);
						recordset.MoveNext();
					}
					recordset.Close();
					recordset.Dispose();
					recordset = null;
				}
			}
			catch (Exception exception)
			{
				ExceptionHandler.HandleException(exception, true);
			}

			return ret;
		}

		/// <summary>
		/// Queues GetScheduleColumnsForLayout and hands its column list to the callback.
		/// </summary>
		public static void GetScheduleColumnsForLayoutAsync(Data.Ocean.OceanBase ocean, ILayout layout, OceanAsyncCallback<List<IColumn>> callback)
		{
			ThreadPool.QueueUserWorkItem(() =>
			{
				OceanAsyncResult<List<IColumn>> result = null;
				try
				{
					result = new OceanAsyncResult<List<IColumn>>(GetScheduleColumnsForLayout(ocean, layout));
				}
				finally
				{
					if (callback != null)
						callback(result);
				}

			});
		}

		/// <summary>
		/// Same mapping as the day-specific column query, but it sends only ScheduleLayoutID to
		/// GetTemplateScheduleColumns and reads just ID and name.
		/// </summary>
		public static List<IColumn> GetScheduleColumnsForLayout(Data.Ocean.OceanBase ocean, ILayout layout)
		{
			var ret = new List<IColumn>();

			try
			{
				var proxy = new CommandExecutorProxy(ocean);
				var cmdParams = new CmdParams();
				var cmdParam = new CmdParam();
				cmdParam.Name = "ScheduleLayoutID";
				cmdParam.Value = layout.ID;
				cmdParams.Add(cmdParam);


				var recordset = proxy.ExecuteSelectCommand(enumSelectCommandType.GetTemplateScheduleColumns, cmdParams);
				if (recordset != null)
				{
					while (!recordset.EOF)
					{
						var obj = DataModelFactory.GetColumn();

						if (recordset.ContainsColumn("scID"))
						{
							obj.ID = recordset["scID"].ValueString;
						}
						if (recordset.ContainsColumn("scName"))
						{
							obj.Name = recordset["scName"].ValueString;
						}
						ret.Add(obj);
						recordset.MoveNext();
					}
					recordset.Close();
					recordset.Dispose();
					recordset = null;
				}
			}
			catch (Exception exception)
			{
				ExceptionHandler.HandleException(exception, true);
			}

			return ret;
		}

		/// <summary>
		/// Queues GetScheduleLayouts and hands the layout list to the callback.
		/// </summary>
		public static void GetScheduleLayoutsAsync(Data.Ocean.OceanBase ocean, OceanAsyncCallback<List<ILayout>> callback)
		{
			ThreadPool.QueueUserWorkItem(() =>
			{
				OceanAsyncResult<List<ILayout>> result = null;
				try
				{
					result = new OceanAsyncResult<List<ILayout>>(GetScheduleLayouts(ocean));
				}
				finally
				{
					if (callback != null)
						callback(result);
				}

			});
		}

		/// <summary>
		/// Runs the GetLayouts select command with an empty parameter set and turns each row into
		/// an ILayout.
		/// </summary>
		public static List<ILayout> GetScheduleLayouts(Data.Ocean.OceanBase ocean)
		{
			var ret = new List<ILayout>();

			try
			{
				var proxy = new CommandExecutorProxy(ocean);
				// The command takes no parameters, but an empty CmdParams is still passed in place
				// of null.
				var cmdParams = new CmdParams();

				var recordset = proxy.ExecuteSelectCommand(enumSelectCommandType.GetLayouts, cmdParams);
				if (recordset != null)
				{
					while (!recordset.EOF)
					{
						var obj = DataModelFactory.GetLayout();
						// Every layout field is guarded by ContainsColumn, so a missing column
						// leaves the default value from DataModelFactory.GetLayout rather than
						// stopping the row.
						if (recordset.ContainsColumn("slID"))
						{
							obj.ID = recordset["slID"].ValueString;
						}
						if (recordset.ContainsColumn("locID"))
						{
							obj.LocationID = recordset["locID"].ValueString;
						}
						if (recordset.ContainsColumn("slDescription"))
						{
							obj.Description = recordset["slDescription"].ValueString;
						}
						if (recordset.ContainsColumn("slStartTime"))
						{
							obj.StartTime = recordset["slStartTime"].ValueDateTime;
						}
						if (recordset.ContainsColumn("slEndTime"))
						{
							obj.EndTime = recordset["slEndTime"].ValueDateTime;
						}
						if (recordset.ContainsColumn("slSlotUnit"))
						{
							obj.SlotUnit = recordset["slSlotUnit"].ValueInt32;
						}
						if (recordset.ContainsColumn("slHeaderColor"))
						{
							obj.HeaderColor = recordset["slHeaderColor"].ValueInt32;
						}

						ret.Add(obj);
						recordset.MoveNext();
					}
					recordset.Close();
					recordset.Dispose();
					recordset = null;
				}
			}
			catch (Exception exception)
			{
				ExceptionHandler.HandleException(exception, true);
			}

			return ret;
		}

		/// <summary>
		/// Queues GetAppliedTemplates and hands the template list to the callback; result is typed
		/// as the IOceanAsyncResult interface here, but the object created is still
		/// OceanAsyncResult.
		/// </summary>
		public static void GetAppliedTemplatesAsync(Data.Ocean.OceanBase ocean, ILayout layout, DateTime startDate, DateTime endDate, OceanAsyncCallback<List<ITemplate>> callback)
		{
			ThreadPool.QueueUserWorkItem(() =>
			{
				IOceanAsyncResult<List<ITemplate>> result = null;
				try
				{
					result = new OceanAsyncResult<List<ITemplate>>(GetAppliedTemplates(ocean, layout, startDate, endDate));
				}
				finally
				{
					if (callback != null)
						callback(result);
				}

			});
		}

		/// <summary>
		/// Lists the templates applied to one layout between two dates, each with the date applied,
		/// colour and name when those columns exist.
		/// </summary>
		public static List<ITemplate> GetAppliedTemplates(Data.Ocean.OceanBase ocean, ILayout layout, DateTime startDate, DateTime endDate)
		{
			var ret = new List<ITemplate>();

			try
			{
				var proxy = new CommandExecutorProxy(ocean);
				var cmdParams = new CmdParams();
				var cmdParam = new CmdParam();
				cmdParam.Name = "ScheduleLayoutID";
				// The layout ID is upper-cased only here; the column queries pass layout.ID
				// unchanged. A null ID throws inside the try block and leads to an empty list.
				cmdParam.Value = layout.ID.ToUpper();
				cmdParams.Add(cmdParam);
				cmdParam = new CmdParam();
				cmdParam.Name = "StartDate";
				// Both range ends are converted with ToUTCTimeStringNoOffset; the code does not
				// check that startDate is on or before endDate.
				cmdParam.Value = DataHelpers.ToUTCTimeStringNoOffset(startDate);
				cmdParams.Add(cmdParam);
				cmdParam = new CmdParam();
				cmdParam.Name = "EndDate";
				cmdParam.Value = DataHelpers.ToUTCTimeStringNoOffset(endDate);
				cmdParams.Add(cmdParam);

				var recordset = proxy.ExecuteSelectCommand(enumSelectCommandType.GetTemplateAppliedTemplates, cmdParams);
				if (recordset != null)
				{
					while (!recordset.EOF)
					{
						var obj = DataModelFactory.GetTemplate();
						if (recordset.ContainsColumn("staDate"))
						{
							obj.DateApplied = recordset["staDate"].ValueDateTime;
						}
						if (recordset.ContainsColumn("stmpColor"))
						{
							obj.Color = recordset["stmpColor"].ValueInt32;
						}
						if (recordset.ContainsColumn("stmpName"))
						{
							obj.Name = recordset["stmpName"].ValueString;
						}

						ret.Add(obj);
						recordset.MoveNext();
					}
					recordset.Close();
					recordset.Dispose();
					recordset = null;
				}
			}
			catch (Exception exception)
			{
				ExceptionHandler.HandleException(exception, true);
			}

			return ret;
		}
		#endregion

		#region Appointment Summary

		/// <summary>
		/// Queues GetAppointmentSummaryForLocationAndDay and hands the summary list to the
		/// callback, passing the progress callback through.
		/// </summary>
		public static void GetAppointmentSummaryForLocationAndDayAsync(Data.Ocean.OceanBase ocean, string locationID, DateTime scheduleDay, OceanAsyncCallback<List<IAppointmentTypeSummary>> callback,
			OceanProgressCallback progressCallback)
		{
			ThreadPool.QueueUserWorkItem(() =>
			{
				OceanAsyncResult<List<IAppointmentTypeSummary>> result = null;
				try
				{
					result = new OceanAsyncResult<List<IAppointmentTypeSummary>>(GetAppointmentSummaryForLocationAndDay(ocean, locationID, scheduleDay, progressCallback));
				}
				finally
				{
					if (callback != null)
						callback(result);
				}

			});
		}

		/// <summary>
		/// Gets per-type appointment totals for a location and day: each row becomes one
		/// IAppointmentTypeSummary holding the type's code, description, back colour and count.
		/// </summary>
		public static List<IAppointmentTypeSummary> GetAppointmentSummaryForLocationAndDay(Data.Ocean.OceanBase ocean, string locationID, DateTime scheduleDay, OceanProgressCallback progressCallback)
		{
			var ret = new List<IAppointmentTypeSummary>();

			try
			{
				var proxy = new CommandExecutorProxy(ocean);
				var cmdParams = new CmdParams();
				var cmdParam = new CmdParam();

				cmdParam.Name = "LocationID";
				cmdParam.Value = locationID;
				cmdParams.Add(cmdParam);

				cmdParam = new CmdParam();
				cmdParam.Name = "ScheduleDate";
				cmdParam.Value = DataHelpers.ToUTCTimeStringNoOffset(scheduleDay);
				cmdParams.Add(cmdParam);

				var recordset = proxy.ExecuteSelectCommand(enumSelectCommandType.GetAppointmentTypeSummary, cmdParams, progressCallback);
				if (recordset != null)
				{
					while (!recordset.EOF)
					{
						var obj = DataModelFactory.GetAppointmentTypeSummary();
						// Like the appointment mapping, this writes into obj.Type, so
						// GetAppointmentTypeSummary has to supply an object whose Type is already
						// set.
						obj.Type.Code = recordset[@"ApptTypeCode"].ValueString;
						obj.Type.Description = recordset[@"ApptTypeDescription"].ValueString;
						obj.Type.BackColor = recordset[@"ApptTypeBackColor"].ValueInt32;
						// For example, a row with ApptCount 4 records that four appointments of
						// that type exist on the day.
						obj.Count = recordset[@"ApptCount"].ValueInt32;

						ret.Add(obj);
						recordset.MoveNext();
					}
					recordset.Close();
					recordset.Dispose();
				}
			}
			catch (Exception exception)
			{
				ExceptionHandler.HandleException(exception, true);
			}

			return ret;
		}
		#endregion

		#region Special Day Notes


		/// <summary>
		/// Queues GetDayNotes and hands the note list to the callback.
		/// </summary>
		public static void GetDayNotesAsync(Data.Ocean.OceanBase ocean, string locationID, DateTime startDate, DateTime endDate, OceanAsyncCallback<List<IDayNote>> callback)
		{
			ThreadPool.QueueUserWorkItem(() =>
			{
				OceanAsyncResult<List<IDayNote>> result = null;
				try
				{
					result = new OceanAsyncResult<List<IDayNote>>(GetDayNotes(ocean, locationID, startDate, endDate));
				}
				finally
				{
					if (callback != null)
						callback(result);
				}

			});
		}

		/// <summary>
		/// Loads the day notes for one location over a date range; the parameters are in the same
		/// order and form as GetAppliedTemplates, but with LocationID instead of ScheduleLayoutID.
		/// </summary>
		public static List<IDayNote> GetDayNotes(Data.Ocean.OceanBase ocean, string locationID, DateTime startDate, DateTime endDate)
		{
			var ret = new List<IDayNote>();

			try
			{
				var proxy = new CommandExecutorProxy(ocean);
				var cmdParams = new CmdParams();
				var cmdParam = new CmdParam();
				cmdParam.Name = "LocationID";
				cmdParam.Value = locationID;
				cmdParams.Add(cmdParam);
				cmdParam = new CmdParam();
				cmdParam.Name = "StartDate";
				cmdParam.Value = DataHelpers.ToUTCTimeStringNoOffset(startDate);
				cmdParams.Add(cmdParam);
				cmdParam = new CmdParam();
				cmdParam.Name = "EndDate";
				cmdParam.Value = DataHelpers.ToUTCTimeStringNoOffset(endDate);
				cmdParams.Add(cmdParam);
				var recordset = proxy.ExecuteSelectCommand(enumSelectCommandType.GetDayNotesForDateRange, cmdParams);
				if (recordset != null)
				{
					while (!recordset.EOF)
					{
						var obj = DataModelFactory.GetDayNote();

						// The ContainsColumn guards let a row without, for example, StartTime or
						// EndTime still produce a note; this matters for full-day notes, which
						// IsFullDayNote marks.
						if (recordset.ContainsColumn("ScheduleDate"))
						{
							obj.Date = recordset[@"ScheduleDate"].ValueDateTime;
						}
						if (recordset.ContainsColumn("StartTime"))
						{
							obj.StartTime = recordset[@"StartTime"].ValueDateTime;
						}
						if (recordset.ContainsColumn("EndTime"))
						{
							obj.EndTime = recordset[@"EndTime"].ValueDateTime;
						}
						if (recordset.ContainsColumn("DayNote"))
						{
							obj.Text = recordset[@"DayNote"].ValueString;
						}
						if (recordset.ContainsColumn("IsFullDayNote"))
						{
							// ValueBool is used only here; every other flag-like value in this
							// class comes from ValueString or ValueInt32.
							obj.IsFullDayNote = recordset[@"IsFullDayNote"].ValueBool;
						}
						ret.Add(obj);
						recordset.MoveNext();
					}
					recordset.Close();
					recordset.Dispose();
				}
			}
			catch (Exception exception)
			{
				ExceptionHandler.HandleException(exception, true);
			}

			return ret;
		}
		#endregion

		#region Appointment Counts

		/// <summary>
		/// Queues GetAppointmentCounts and hands the per-day counts to the callback.
		/// </summary>
		public static void GetAppointmentCountsAsync(Data.Ocean.OceanBase ocean, ILayout layout, DateTime startDate, DateTime endDate, OceanAsyncCallback<List<IAppointmentCount>> callback)
		{
			ThreadPool.QueueUserWorkItem(() =>
			{
				IOceanAsyncResult<List<IAppointmentCount>> result = null;
				try
				{
					result = new OceanAsyncResult<List<IAppointmentCount>>(GetAppointmentCounts(ocean, layout, startDate, endDate));
				}
				finally
				{
					if (callback != null)
						callback(result);
				}

			});
		}

		/// <summary>
		/// Counts appointments per schedule date over a range. The layout is used only for its
		/// LocationID, so two layouts with the same location give the same counts.
		/// </summary>
		public static List<IAppointmentCount> GetAppointmentCounts(Data.Ocean.OceanBase ocean, ILayout layout, DateTime startDate, DateTime endDate)
		{
			var ret = new List<IAppointmentCount>();

			try
			{
				var proxy = new CommandExecutorProxy(ocean);
				var cmdParams = new CmdParams();
				var cmdParam = new CmdParam();
				cmdParam.Name = "LocationID";
				// Sends the layout's LocationID, not its ID; the command's parameter is a
				// location.
				cmdParam.Value = layout.LocationID;
				cmdParams.Add(cmdParam);
				cmdParam = new CmdParam();
				cmdParam.Name = "StartDate";
				cmdParam.Value = DataHelpers.ToUTCTimeStringNoOffset(startDate);
				cmdParams.Add(cmdParam);
				cmdParam = new CmdParam();
				cmdParam.Name = "EndDate";
				cmdParam.Value = DataHelpers.ToUTCTimeStringNoOffset(endDate);
				cmdParams.Add(cmdParam);

				var recordset = proxy.ExecuteSelectCommand(enumSelectCommandType.GetAppointmentCounts, cmdParams);
				if (recordset != null)
				{
					while (!recordset.EOF)
					{
						var obj = DataModelFactory.GetAppointmentCount();
						// One row per date; a row without AppointmentCount keeps the default count
						// from DataModelFactory.GetAppointmentCount.
						if (recordset.ContainsColumn("ScheduleDate"))
						{
							obj.ScheduleDate = recordset["ScheduleDate"].ValueDateTime;
						}
						if (recordset.ContainsColumn("AppointmentCount"))
						{
							obj.Count = recordset["AppointmentCount"].ValueInt32;
						}

						ret.Add(obj);
						recordset.MoveNext();
					}
					recordset.Close();
					recordset.Dispose();
					recordset = null;
				}
			}
			catch (Exception exception)
			{
				ExceptionHandler.HandleException(exception, true);
			}

			return ret;
		}
		#endregion

		#region LightBarChair

		/// <summary>
		/// Queues GetChairs and hands the chair list, which can be null, to the callback.
		/// </summary>
		public static void GetChairsAsync(Data.Ocean.OceanBase ocean, string locationId, DateTime? scheduleDate, OceanAsyncCallback<List<Chair>> callback)
		{
			ThreadPool.QueueUserWorkItem(() =>
			{
				OceanAsyncResult<List<Chair>> result = null;
				try
				{
					result = new OceanAsyncResult<List<Chair>>(GetChairs(ocean, locationId, scheduleDate));
				}
				finally
				{
					if (callback != null)
						callback(result);
				}

			});
		}

		/// <summary>
		/// Forwards the location and optional date to ScheduleProxy.GetChairs; null is returned on
		/// a handled failure, not an empty list.
		/// </summary>
		public static List<Chair> GetChairs(Data.Ocean.OceanBase ocean, string locationId, DateTime? scheduleDate)
		{
			List<Chair> ret = null;

			try
			{
				var proxy = new ScheduleProxy(ocean);
				ret = proxy.GetChairs(locationId, scheduleDate);
			}
			catch (Exception exception)
			{
				ExceptionHandler.HandleException(exception, true);
			}
			return ret;

		}

		#endregion

		#region Schedule Day

		/// <summary>
		/// Queues GetScheduleDays and hands the day list, which can be null, to the callback.
		/// </summary>
		public static void GetScheduleDaysAsync(Data.Ocean.OceanBase ocean, string locationId, DateTime startDate, DateTime endDate, bool includeAppointments, bool includeReservations, OceanAsyncCallback<List<ScheduleDay>> callback)
		{
			ThreadPool.QueueUserWorkItem(() =>
			{
				OceanAsyncResult<List<ScheduleDay>> result = null;
				try
				{
					result = new OceanAsyncResult<List<ScheduleDay>>(GetScheduleDays(ocean, locationId, startDate, endDate, includeAppointments, includeReservations));
				}
				finally
				{
					if (callback != null)
						callback(result);
				}

			});
		}

		/// <summary>
		/// Passes the date range and both include flags straight to ScheduleProxy.GetScheduleDays;
		/// this method does no filtering itself, so what the two flags add depends on the proxy.
		/// </summary>
		public static List<ScheduleDay> GetScheduleDays(Data.Ocean.OceanBase ocean, string locationId, DateTime startDate, DateTime endDate, bool includeAppointments, bool includeReservations)
		{
			List<ScheduleDay> ret = null;

			try
			{
				var proxy = new ScheduleProxy(ocean);
				ret = proxy.GetScheduleDays(locationId, startDate, endDate, includeAppointments, includeReservations);
			}
			catch (Exception exception)
			{
				ExceptionHandler.HandleException(exception, true);
			}
			return ret;
		}

		#endregion

		#region Open Slot Search

		/// <summary>
		/// Queues PostScheduleSearch and hands the open reservations found to the callback.
		/// </summary>
		public static void PostScheduleSearchAsync(Data.Ocean.OceanBase ocean, ScheduleSearchOptions searchOptions, OceanAsyncCallback<List<OpenReservation>> callback)
		{
			ThreadPool.QueueUserWorkItem(() =>
			{
				OceanAsyncResult<List<OpenReservation>> result = null;
				try
				{
					result = new OceanAsyncResult<List<OpenReservation>>(PostScheduleSearch(ocean, searchOptions));
				}
				finally
				{
					if (callback != null)
						callback(result);
				}

			});
		}

		/// <summary>
		/// Sends the search options to ScheduleProxy.PostScheduleSearch; null is the result on a
		/// handled failure, so callers need to tell it apart from an empty search.
		/// </summary>
		public static List<OpenReservation> PostScheduleSearch(Data.Ocean.OceanBase ocean, ScheduleSearchOptions searchOptions)
		{
			List<OpenReservation> ret = null;

			try
			{
				var proxy = new ScheduleProxy(ocean);
				ret = proxy.PostScheduleSearch(searchOptions);
			}
			catch (Exception exception)
			{
				ExceptionHandler.HandleException(exception, true);
			}

			return ret;
		}

		#endregion
		#region LightBarChair

		/// <summary>
		/// Queues GetLightBarChair and hands the single chair, or null, to the callback.
		/// </summary>
		public static void GetLightBarChairAsync(Data.Ocean.OceanBase ocean, string chairId, OceanAsyncCallback<LightBarChair> callback)
		{
			ThreadPool.QueueUserWorkItem(() =>
			{
				OceanAsyncResult<LightBarChair> result = null;
				try
				{
					result = new OceanAsyncResult<LightBarChair>(GetLightBarChair(ocean, chairId));
				}
				finally
				{
					if (callback != null)
						callback(result);
				}

			});
		}

		/// <summary>
		/// Looks up one light bar chair by its id through ScheduleProxy; null is returned if the
		/// call fails and the handler returns.
		/// </summary>
		public static LightBarChair GetLightBarChair(Data.Ocean.OceanBase ocean, string chairId)
		{
			LightBarChair ret = null;

			try
			{
				var proxy = new ScheduleProxy(ocean);
				ret = proxy.GetLightBarChair(chairId);
			}
			catch (Exception exception)
			{
				ExceptionHandler.HandleException(exception, true);
			}
			return ret;

		}

		/// <summary>
		/// Queues PutLightBarChair and reports an UpdateChairResult that pairs the chair id and
		/// status id sent with whether the update succeeded.
		/// </summary>
		public static void PutLightBarChairAsync(Data.Ocean.OceanBase ocean, LightBarChairUpdate chair, OceanAsyncCallback<UpdateChairResult> callback)
		{
			ThreadPool.QueueUserWorkItem(() =>
			{
				OceanAsyncResult<UpdateChairResult> result = null;
				try
				{
					// The outcome is the bool from PutLightBarChair, which is false both when the
					// proxy reports failure and when an exception was handled.
					var put_result 
						= PutLightBarChair(ocean, chair);
					// Copies ChairId and LightBarStatusId from the request so the callback can
					// match the answer to the update; a null chair throws here, and the callback
					// then gets a null result.
					result = new OceanAsyncResult<UpdateChairResult>(new UpdateChairResult
						{ ChairId = chair.ChairId, LightBarStatusId = chair.LightBarStatusId, Result = put_result });
				}
				finally
				{
					if (callback != null)
						callback(result);
				}

			});
		}

		/// <summary>
		/// Sends the chair update through ScheduleProxy.PutLightBarChair and returns its bool;
		/// false is both the starting value and the value after a handled exception.
		/// </summary>
		public static bool PutLightBarChair(Data.Ocean.OceanBase ocean, LightBarChairUpdate chair)
		{
			var ret = false;

			try
			{
				var proxy = new ScheduleProxy(ocean);
				ret = proxy.PutLightBarChair(chair);
			}
			catch (Exception exception)
			{
				ExceptionHandler.HandleException(exception, true);
			}
			return ret;

		}

		/// <summary>
		/// Queues GetLightBarChairs and hands the list, which can be null, to the callback.
		/// </summary>
		public static void GetLightBarChairsAsync(Data.Ocean.OceanBase ocean, string locationId, OceanAsyncCallback<List<LightBarChair>> callback)
		{
			ThreadPool.QueueUserWorkItem(() =>
			{
				OceanAsyncResult<List<LightBarChair>> result = null;
				try
				{
					result = new OceanAsyncResult<List<LightBarChair>>(GetLightBarChairs(ocean, locationId));
				}
				finally
				{
					if (callback != null)
						callback(result);
				}

			});
		}

		/// <summary>
		/// Loads all light bar chairs for one location through ScheduleProxy; a handled failure
		/// returns null.
		/// </summary>
		public static List<LightBarChair> GetLightBarChairs(Data.Ocean.OceanBase ocean, string locationId)
		{
			List<LightBarChair> ret = null;

			try
			{
				var proxy = new ScheduleProxy(ocean);
				ret = proxy.GetLightBarChairs(locationId);
			}
			catch (Exception exception)
			{
				ExceptionHandler.HandleException(exception, true);
			}
			return ret;

		}

		/// <summary>
		/// Queues GetLightBarStatuses and hands the status list, which can be null, to the
		/// callback.
		/// </summary>
		public static void GetLightBarStatusesAsync(Data.Ocean.OceanBase ocean, OceanAsyncCallback<List<LightBarStatus>> callback)
		{
			ThreadPool.QueueUserWorkItem(() =>
			{
				OceanAsyncResult<List<LightBarStatus>> result = null;
				try
				{
					result = new OceanAsyncResult<List<LightBarStatus>>(GetLightBarStatuses(ocean));
				}
				finally
				{
					if (callback != null)
						callback(result);
				}

			});
		}

		/// <summary>
		/// Fetches the light bar statuses with no parameters; as with the other ScheduleProxy
		/// calls, null is returned on a handled failure.
		/// </summary>
		public static List<LightBarStatus> GetLightBarStatuses(Data.Ocean.OceanBase ocean)
		{
			List<LightBarStatus> ret = null;

			try
			{
				var proxy = new ScheduleProxy(ocean);
				ret = proxy.GetLightBarStatuses();
			}
			catch (Exception exception)
			{
				ExceptionHandler.HandleException(exception, true);
			}
			return ret;

		}

		#endregion
	}
}
