/*
 * Enumerates application event kinds with fixed numeric values from 0 to 95.
 * ApplicationEventMessage carries the kind as a plain int and Subscription builds its key from the
 * number, so every value must stay stable.
 */
using System;
using System.Linq;

namespace MineVik.MessagingServer.Models
{
    /// <summary>
    /// Members run without gaps from 0 through 95, so an int v has a name exactly when 0 &lt;= v
    /// &lt;= 95.
    /// </summary>
    public enum MessageType
    {
        /// <summary>
        /// Zero is also default(MessageType), so an unset field of this type reads as Unknown.
        /// </summary>
        Unknown = 0,
        CheckForUpdate = 1,
        StartWorkFlowTest = 2,
        StopWorkFlowTest = 3,
        UpdateAlert = 4,
        UpdateLedger = 5,
        SysOptionsChanged = 6,
        IAmAwts = 7,
        AskForWts = 8,
        SupportExit = 9,
        WtsExit = 10,
        CheckVersion = 11,
        /// <summary>
        /// Obsolete and deprecated members keep their numbers, because renumbering would change the
        /// ints carried in ApplicationEventMessage.Type and the keys that Subscription builds.
        /// </summary>
        UpdateChair = 12, //obsolete
        /// <summary>
        /// Message through Message4 take 13 to 16, while Message5 and Message6 sit at 73 and 79, so
        /// numeric order does not follow the name suffixes.
        /// </summary>
        Message = 13,
        Message2 = 14,
        Message3 = 15,
        Message4 = 16,
        Reboot = 17,
        CloseApp = 18,
        ReloadGps = 19,
        UpdateAppointment = 20,
        AddAppointment = 21,
        RemoveAppointment = 22,
        LoadPatAppointments = 23,
        QueryInfo = 24,
        MessageTest = 25,
        RefreshLookupTable = 26,
        Letter = 27,
        UpdateDayNote = 28,
        UpdateReservation = 29,
        UpdateEntityRelationship = 30,
        UpdateQuickChangeLightBar = 31,
        Ping = 32,
        Pong = 33,
        UpdatePromiseToPay = 34,
        ClientConnecting = 35,
        ClientConnected = 36,
        ClientDisconnected = 37,
        KillSession = 38,
        UpdateResourceReservation = 39,
        ReloadFinancial = 40,
        UpdateReport = 41,
        ComputerStatus = 42,
        DeleteDayNote = 43,
        UpdateCareCall = 44,

        TreatmentNoteLocks = 45, //Obsolete

        UpdateAnySlowlyChangingData = 46,
        PatientComments = 47,
        //Prefix used for any ApplicationEvents that are just an example to prove that that they can be sent/recevied
        ApplicationEventExample = 48,
        AppointmentChange = 49,

        ClearCachedItem = 50,
        UpdateMugshot = 51, // deprecated - use UpdateEntityImage
        UpdateEntityImage = 52,
        PatientProfileUpdated = 53,
        NotifyPastDueSignIn = 54,

        EntityDefaultImageUpdated = 55, // deprecated - use UpdateEntityImage
        OceanClientUpdated = 56,
        TxCardImageCaptured = 57,
        TxCardSaved = 58,
        TxCardSetupChanged = 59, // deprecated - use UpdateSetting

        PatientSaved = 60,
        TimepointUpdated = 61,
        PatientQuestionnaireUpdated = 62,
        TrackingDatesAndReminders = 63,
        DoMoSignatureCapture = 64, // deprecated - misario domo

        RecallUpdated = 65,
        SignInPatientRequest = 66,
        CareCallsEditedForPatient = 67,
        TxPlanUpdated = 68,
        MobileVoiceCommand = 69, // deprecated - MineVikBridge
        SmsNotification = 70,
        EpayNotification = 71,
        BadgeScanned = 72,
        Message5 = 73, // deprecated - now part of the first EF message
        PatientCommentsUpdated = 74,
        TapiNotification = 75,
        SmsUnreadCountUpdate = 76,
        SmsInterOfficeNotification = 77,
        PatientStatusUpdate = 78,
        Message6 = 79,
        DocumentSigned = 80,

        RestartDemoTime = 81, // deprecated, not replaced. only used issued from old Misario mobile tethering app

        UpdateRecall = 82,
        LetterTemplateChanged = 83,
        StatementBatchStarted = 84, 
        StatementBatchFinished = 85,
        SystemNotification = 86, // deprecated was never used
        UpdateAppointmentSPA = 87,
        AddAppointmentSPA = 88,
        RemoveAppointmentSPA = 89,
        ElectronicResponseReceived = 90,
        ElectronicResponseReceivedError = 91,
        CustomFieldsChanged = 92,
        ScheduledJobChanged = 93,
        PendingMaintenanceMode = 94,
        /// <summary>
        /// 95 is the highest value; casting a larger int to MessageType gives an unnamed value
        /// without error, and Enum.IsDefined returns false for it.
        /// </summary>
        InsuranceClaimStatusUpdate = 95
    }
}
