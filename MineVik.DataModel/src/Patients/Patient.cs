using System;
using MineVik.DataModel.Core.Patients;
using MineVik.DataModel.Entities;

namespace MineVik.DataModel.Patients
{
    /// <summary>
    /// A patient: the Entity fields plus treatment status, recall and completion dates. Read from
    /// a recordset or, per specialty, from JSON.
    /// </summary>
    public class Patient : Entity, IPatient
    {
        public string StatusDescription { get; set; }
        public int StatusBackColor { get; set; }
        public int StatusForeColor { get; set; }
        public DateTime StatusStartDate { get; set; }
        public string StatusStartDateFormatted { get; set; }
        public DateTime DebandDate { get; set; }
        public string DebandDateFormatted { get; set; }
        public int TreatmentMonths { get; set; }
        public string RecallDescription { get; set; }
        public string RecallApptTypeCode { get; set; }
        public DateTime RecallDate { get; set; }
        public string RecallDateFormatted { get; set; }
        public DateTime EstimatedCompletionDate { get; set; }
        public string EstimatedCompletionDateFormatted { get; set; }
        public string ProviderName { get; set; }
        public string ProviderLocName { get; set; }
    }
}
