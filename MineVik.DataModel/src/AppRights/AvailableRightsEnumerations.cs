/*
 * Defines the integer codes for employee rights and the categories those rights can be grouped
 * under. AvailableRights uses three number ranges: 0 to 133 for the main application rights, 5000
 * to 5003 for login modes, and 10001 to 10017 for the Enum-prefixed rights. Every member has an
 * explicit value, so moving lines around changes no code. A few names are aliases that share a
 * value with another member. RightCategories numbers its eight categories from 0 to 7, and nothing
 * here maps a right to a category.
 */
namespace MineVik.DataModel.AppRights
{
    #region USING STATEMENTS
    using System;
    using DataModel.Core;
    #endregion

    /// <summary>
    /// Enumerations for employee rights.
    /// </summary>
    public class AvailableRightsEnumerations
    {
        #region ENUMERATIONS
        /// <summary>
        /// All possible employee rights.
        /// </summary>
        public enum AvailableRights : int
        {            
            /// <summary>
            /// arNone, 0, is the default value of the enum.
            /// </summary>
            arNone = 0,
            /// <summary>
            /// Values are set by hand. Casting an int gives the member with that value. An int with
            /// no member, such as 23, still casts without error, and ToString then prints the bare
            /// number.
            /// </summary>
            arAddPatient = 1,
            arEditPatient = 2,
            arEditMenu = 3,
            arPostCharge = 4,
            arPostPayment = 5,
            arPostBatch = 6,
            arPostInsCheck = 7,
            arMakeAdjustment = 8,
            arInsuranceClaims = 9,
            arPrintStatements = 10,
            arEndTheDay = 11,
            arClinic = 12,
            arProcessAppointments = 13,
            arResetLocks = 14,
            arRunAScript = 15,
            arOptions = 16,
            arPrintReport = 17,
            arCustomReportWriter = 18,
            arQueryBuilder = 19,
            arMakeAppointment = 20,
            arOverrideReservations = 21,
            arOverrideCloseTime = 22,
            /// <summary>
            /// 23 and 89 are not used.
            /// </summary>
            arBackup = 24,     
            /// <summary>
            /// Numbering picks up at 25 after the unused 23, so
            /// Enum.IsDefined(typeof(AvailableRights), 23) returns false.
            /// </summary>
            arPrintDailyReport = 25,
            /// <summary>
            /// Schedule_Chairside_CanChangeApptLength is defined as this member, so both names hold
            /// 26 and a check against either one tests the same code.
            /// </summary>
            arOverrideApptMinutes = 26,
            arEditAdjustmentTypes = 27,
            arEditAlerts = 28,
            arEditApptStatuses = 29,
            arEditApptTypeClasses = 30,
            arEditApptTypes = 31,
            arEditCharges = 32,
            arEditDoctorTypes = 33,
            arEditDoctors = 34,
            arEditEmployeeTypes = 35,
            arEditEmployers = 36,
            arEditGpsSetup = 37,
            arEditInsCarriers = 38,
            arEditLocations = 39,
            arEditOtherReferrals = 40,
            arEditPatStatuses = 41,
            arEditPaymentTypes = 42,
            arEditPracticeInfo = 43,
            arEditRelationships = 44,
            arEditReports = 45,
            arEditSalutations = 46,
            arEditSchedTemplates = 47,
            arEditSchools = 48,
            arEditTxCardSetup = 49,
            arEditTxDiscounts = 50,
            arEditTxTypes = 51,
            arDeletePatient = 52,
            arOverrideTxDate = 53,
            arCancelAppointment = 54,
            arRescheduleAppointment = 55,
            arSaveTreatmentCardEntry = 56,
            arEditLedgerItem = 57,
            arModifyContracts = 58,
            arDeleteFingerprintFiles = 59,
            arOverrideAppointmentEmployee = 60,
            arViewTimeClockEntries = 61,
            arPracticeAnalysisForm = 62,
            arSchedOpenTime = 63,
            arSchedCloseTime = 64,
            arSchedClearTime = 65,
            arSchedReserveTime = 66,
            arDeleteHistPatComments = 67,
            arTxPlanEdit = 68,
            arGlobalTxPlanEdit = 69,
            arEditCreditCardInfo = 70,
            arPostCreditCardPayments = 71,
            arReverseCreditCardPayments = 72,
            arViewUnencryptedCreditCardNumbers = 73,
            arEditTimeClockEntries = 74,
            arOverrideDoctorTime = 75,
            arEditCustomLetterTokens = 76,
            arChangePatientLocation = 77,
            arChangePatientOrthodontist = 78,
            arTurnAutomaticUpdatesOnOff = 79,
            arEditTxNote = 80,
            arViewArchivedReports = 81,
            arZuelkePracticeInvestigator = 82,
            arZuelkeAccountManager = 83,
            arAddPatientStatusHistory = 84,
            arDeletePatientStatusHistory = 85,
            arDeleteLetterHistory = 86,
            arDeleteStatementHistory = 87,
            arGetCreditRating = 88,
            arViewFinancialBalanceSummaries = 90,
            arZuelkeCollectionActivity = 91,
            arPatientAnalysisPracticeInfo = 92,
            arLightbarAnalysis = 93,
            arGpsAnalysis = 94,
            arImportScheduleTemplate = 95,
            arAccessDirt = 96,
            arViewGovernmentIdNumbers = 97,
            arSendAppointmentReminders = 98,
            /// <summary>
            /// Jumps from 98 to 100 because 99 belongs to arAdministrator, which is declared at the
            /// end of the list.
            /// </summary>
            arRelinkDdoLetterHistory = 100,
            arManageSmsEmailCorrespondence = 101,
            arOceanClientAdministration = 102,
            arHouseCalls = 103,
            arSmsSetup = 104,
            arSignQuestionnaire = 105,
            arZuelkeCaseStartReview = 106,
            arDeletePatientQuestionnaire = 107,
            arUnlockPatientQuestionnaire = 108,
            arChangeLedgerAccountNumbers = 109,
            arChangeLedgerDescription = 110,
            arPostUncapturedCreditCardPayments = 111,
            arLockUnlockNotes = 112,
            arExamsToStartsAnalysis = 113,
            arRecoverDeletedPatient = 114,
            arPatientNetworking = 115,
            arViewLedger = 116,
            arEditPatientCommentTypes = 117,
            arViewAllChatMessages = 118,
            arEditPatientID = 119,
            arManageSessions = 120,
            arOverrideZuelkeValues = 121,
            arDeleteBillingParty = 122,
            arEditChargeWorksheet = 123,
            arModifyProductionEmployee = 124,
            arMergeAndConversionUtilities = 125,
            arReplaceBillingParty = 126,
            arEditAwdMyOrthoSetup = 127,
            arStartTreatmentContractsBenefits = 128,
            arUnstartTreatmentContractsBenefits = 129,
            arLightBarChangePriority = 130,
            /// <summary>
            /// This has the same value, 118, as arViewAllChatMessages. The two compare equal, and
            /// ToString or parsing may give either name.
            /// </summary>
            arViewAllPatientRelatedChatMessages = 118,
            /// <summary>
            /// The alias just above reuses 118 and takes no new number, so the sequence goes on
            /// from 130 to 131.
            /// </summary>
            arEditScheduledJobs = 131,
            arExecuteScheduledJobs = 132,
            arEditBlockNotes = 133,
            /// <summary>The names the app's schedule search and treatment card check rights by.</summary>
            Schedule_Chairside_CanChangeApptLength = arOverrideApptMinutes,
            /// <summary>
            /// Equals 56 through arSaveTreatmentCardEntry, so the two names compare equal and
            /// converting 56 to text may give either one.
            /// </summary>
            AddTxCardNote = arSaveTreatmentCardEntry,

            // Enum rights
            EnumCapture = 10001,
            /// <summary>
            /// These start at 10001, well above the login mode codes, so small-range codes below
            /// 5000 cannot collide with them. EnumUncloak ends the run at 10017.
            /// </summary>
            EnumDigitize = 10002,
            EnumTxPlans = 10003,
            EnumImplanner = 10004,
            EnumEditModifyImage = 10005,
            EnumExternalTools = 10006,
            EnumMainViewPreferences = 10007,
            EnumSlideShowEdit = 10008,
            EnumCaptureSequencesAndPrefs = 10009,
            EnumQuestionnaire = 10010,
            EnumDataExport = 10011,
            EnumLoad = 10012,
            EnumSave = 10013,
            EnumPrint = 10014,
            EnumViewPatient = 10015,
            EnumEditImagesTimepoints = 10016,
            EnumUncloak = 10017,
            //// login mode rights
			
            arLoginTrainerMode = 5000,
            /// <summary>
            /// Login modes take 5000 to 5003 even though they are declared after the 10001 block,
            /// because declaration order has no effect on explicit values.
            /// </summary>
            arLoginMasterMode = 5001,
            arLoginImpersonationMode = 5002,
            /// <summary>
            /// 5003 is the last login mode, and 5004 is not used by any member.
            /// </summary>
            arLoginSupportMode = 5003,
            
            /// <summary>
            /// 99 sits among the small codes but is listed last; check new codes against it so none
            /// collide.
            /// </summary>
            arAdministrator = 99,
        }
        #endregion

        /// <summary>
        /// Employee rights categories. Could be used in menu displaying.
        /// </summary>
        public enum RightCategories : int
        {

            /// <summary>
            /// Patient
            /// </summary>
            PAT = 0,
            
            /// <summary>
            /// Schedule
            /// </summary>
            SCHED = 1,
            
            /// <summary>
            /// Treatment Card
            /// </summary>
            TXCARD = 2,
            
            /// <summary>
            /// Financial
            /// </summary>
            FIN = 3,
            
            /// <summary>
            /// Reports
            /// </summary>
            REP = 4,
            
            /// <summary>
            /// Images
            /// </summary>
            IMG = 5,
            
            /// <summary>
            /// Setup
            /// </summary>
            SETUP = 6,

            /// <summary>
            /// Misc
            /// </summary>
            MISC = 7,
        }
    }
}
