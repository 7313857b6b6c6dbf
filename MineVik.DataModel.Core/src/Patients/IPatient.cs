/*
 * A patient extends IEntity with status text and colours, the status start, deband, recall and
 * estimated completion dates, treatment months, and provider names.
 */
using System;
using MineVik.DataModel.Core.Entities;

namespace MineVik.DataModel.Core.Patients
{
    public interface IPatient : IEntity
    {
        string StatusDescription { get; set; }
        int StatusBackColor { get; set; }  //  0-black, 1-red, 2-yellow, 3-blue, 4-white, 5-green, 6-gray
        int StatusForeColor { get; set; }  //  0-black, 1-red, 2-yellow, 3-blue, 4-white, 5-green, 6-gray

        DateTime StatusStartDate { get; set; }
        /// <summary>
        /// Each date comes with its own settable formatted string, and the interface does not keep
        /// the two in step.
        /// </summary>
        string StatusStartDateFormatted { get; set; }

        DateTime DebandDate { get; set; }
        string DebandDateFormatted { get; set; }

        int TreatmentMonths { get; set; }

        string RecallDescription { get; set; }
        string RecallApptTypeCode { get; set; }
        DateTime RecallDate { get; set; }
        string RecallDateFormatted { get; set; }

        DateTime EstimatedCompletionDate { get; set; }
        string EstimatedCompletionDateFormatted { get; set; }

        string ProviderName { get; set; }

        string ProviderLocName { get; set; }
    }
}
