/*
 * Holds a note attached to a schedule day for a location and an employee, covering a start and an
 * end time, with a full-day flag. It serializes itself to XML as attributes of a single element,
 * with Text stored under the attribute name Note. IsFullDayNote is neither written nor read, so it
 * comes back false after a round trip.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using MineVik.DataModel.Core.Schedule;
using MineVik.Utility;

namespace MineVik.DataModel.Schedule
{
    public class DayNote : IDayNote, IXmlSerializable
    {
        private string _LocationID = string.Empty;
        private string _EmployeeID = string.Empty;

        public string LocationID
        {
            get { return _LocationID; }
            set { _LocationID = value; }
        }

        public string EmployeeID
        {
            get { return _EmployeeID; }
            set { _EmployeeID = value; }
        }

        public DateTime Date { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        public string Text { get; set; }

        public bool IsFullDayNote
        { get; set; }

        #region -IXMLSerializable-
        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            try
            {
                reader.MoveToContent(); //Moves reader to root node of this chunk

                // Reads attributes only; the element is then skipped so the reader moves past it.
                _EmployeeID = reader.GetAttribute("EmployeeID");
                // GetAttribute returns null for a missing attribute, so either ID can end up null
                // despite the empty-string initializers on the fields.
                _LocationID = reader.GetAttribute("LocationID");
                // DateTime.Parse throws on a missing or unparsable value, and fields assigned
                // before the failing line keep their new values. For example, a bad StartTime
                // leaves EmployeeID, LocationID and Date updated but EndTime and Text untouched.
                this.Date = DateTime.Parse(reader.GetAttribute("Date"));
                this.StartTime = DateTime.Parse(reader.GetAttribute("StartTime"));
                this.EndTime = DateTime.Parse(reader.GetAttribute("EndTime"));
                this.Text = reader.GetAttribute("Note");
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
                return;
            }
            finally
            {
                // Runs even after the catch returns, so the reader moves past the element whether
                // or not parsing succeeded.
                reader.Skip();
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            try
            {
                writer.WriteAttributeString("EmployeeID", _EmployeeID);
                writer.WriteAttributeString("LocationID", _LocationID);
                writer.WriteAttributeString("Date", DataHelpers.ToUTCTimeStringNoOffset(this.Date));
                writer.WriteAttributeString("StartTime", DataHelpers.ToUTCTimeStringNoOffset(this.StartTime));
                writer.WriteAttributeString("EndTime", DataHelpers.ToUTCTimeStringNoOffset(this.EndTime));
                writer.WriteAttributeString("Note", this.Text);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
                return;
            }
        }
        #endregion
    }
}
