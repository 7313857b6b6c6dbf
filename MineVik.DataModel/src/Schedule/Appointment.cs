/*
 * Holds one scheduled appointment for display: dates and times each kept both as a DateTime and as
 * a separately assigned formatted string, type and status objects, staff and location codes, and
 * patient details. Setting a DateTime does not update its formatted string. Among its properties,
 * only ThumbImage raises PropertyChanged, so a bound view refreshes for a new picture but not for
 * other edits. EntityID and EntityType fit the appointment to the thumbnail-profile contract, with
 * EntityID reusing PatientID.
 */
using System;
using System.ComponentModel;
using MineVik.DataModel.Core;
using MineVik.DataModel.Core.Schedule;

namespace MineVik.DataModel.Schedule
{
	public class Appointment : IAppointment, IProfileThumbnail, INotifyPropertyChanged
	{
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged only when a handler is attached; with no subscribers the call
        /// does nothing.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private byte[] thumbimage;
        public byte[] ThumbImage
        {
            get
            {
                return this.thumbimage;
            }
            set
            {
                // Compares array references, so assigning a different array with identical bytes
                // still raises the event, while reassigning the same array does not.
                if (this.thumbimage != value)
                {
                    this.thumbimage = value;
                    OnPropertyChanged("ThumbImage");
                }
            }
        }

        public string EntityID 
        {
            get { return this.PatientID; }
            set { this.PatientID = value; }
        }

        public enumEntityType EntityType
        {
            get
            {
                // Always reports Appointment; the setter discards what is assigned.
                return enumEntityType.Appointment;
            }
            set
            { }
        }
		public string ID { get; set; }

        public DateTime Date { get; set; }
		public string DateFormatted { get; set; }

		public DateTime Time { get; set; }
		public string TimeFormatted { get; set; }

		public DateTime StartDateTime { get; set; }
		public string StartDateTimeFormatted { get; set; }

        public IAppointmentType Type { get; set; }
        public IAppointmentStatus Status { get; set; }

		public string Assistant { get; set; }
		public DateTime DateEntered { get; set; }
		public string DateEnteredFormatted { get; set; }

		public string LocationCode { get; set; }

		public int Minutes { get; set; }
		public string Orthodontist { get; set; }

		// -- PATIENT --
		public string PatientName { get; set; }
		public string PatientIndexName { get; set; }
		public string PatientID { get; set; }
		public string PatientOtherID { get; set; }
		public string PatSpecialty { get; set; }
	}
}
