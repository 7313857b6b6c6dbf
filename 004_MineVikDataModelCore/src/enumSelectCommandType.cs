namespace MineVik.DataModel.Core
{
    /// <summary>
    /// Members have implicit values by position; if these numbers are stored or sent, add new
    /// members only at the end.
    /// </summary>
    public enum enumSelectCommandType
    {
        PersonForPersonID,
        PatientsList,
        PatientForPatID,
        PhoneNumbersForPersonID,
        BillingPartiesList,
        BillingPartiesForPatientID,
        BillingPartyForBillID,
        DoctorsList,
        ProfessionalsForPatientID,
        DoctorForDocID,
        AppointmentsForPatID,
        RelationshipsForPersonID,
        ReferralInsForPatientID,
        ReferralOutsForPatientID,
        PatientReferralsForPatientID,
        PatientSummaryForPatientID,
        DoctorFinancialSummaryByDoctorID,
        PatientSummaryForBillingID,
        EmailsForPersonID,
        DoctorReferralInsforDocID,
        DoctorReferralOutsForDocID,
        TreatmentCardLayoutsForPatientID,
        DescribeTreatmentLayoutByLayoutID,
        TreatmentCardEntryHeadersByPatientID,
        TreatmentCardEntryFieldsByPatientID,
        TimePointsByPatientID,
        TimePointImagesByTimePointID,
        ScheduleLayouts,
        ScheduleLayoutChairs,
        ScheduleLayoutChairsForDay,
        ApptsForLocationAndDay,
        ApptTypeSummaryForLocationAndDay,
        AppliedScheduleTemplatesForMonth,
        DocumentsForRecordID,
        GPSApptsForLocationAndStatus,
        GPSApptSummaryForLocation,
        DayNotesForLocationAndDay,
        DayNotesForLocationAndDateRange,
        EmployeesList,
        NonPatientsList,
        EmployeeForEmployeeID,
        ApptCountForLocationAndDateRange,
        FinancialSummaryForPatientIDAndBillingID,
        FinancialLedgers,
        TreatmentCardLayoutFields,
        TreatmentCardFieldLookupItems,
        TreatmentCardColors,
        DoctorListedAsProfessionalAndAllForDocID,
        /// <summary>
        /// FinancialLedgers2 and PhoneNumbersForPersonID2 sit beside the older members rather than
        /// replacing them, so both positions stay valid.
        /// </summary>
        FinancialLedgers2,
        PatientInsurancePolicies,
        AppointmentScheduledCountForPatID,
        AppointmentsScheduledForPatID,
        AppointmentsPastForPatID,
        EmployeeLocations,
        MostRecentTreatmentCardEntryHeadersByPatientID,
        TreatmentCardEntryFieldsByEntryID,
        PhoneNumbersForPersonID2,
        ToothChartViews,
        /// <summary>
        /// New query kinds belong after this last member so earlier values keep their numbers.
        /// </summary>
        HistoryForPersonID
    }
}
