
/*
 * Named application features, from base modules to specific patient, schedule, imaging, document
 * and messaging functions. No values are given explicitly, so each member's number is its position
 * counting from zero, and inserting or reordering members changes the numbers of every later one.
 */
namespace MineVik.MineVik
{
    public enum enumAppFeature
    {
        DMBase,
        DIBase,
        Patient,
        BillingParty,
        Doctor,
        Schedule,
        SuperQuestionnaire,
        Aquarium,
        CareCalls,
        TreatmentCardImageCapture,
        CaptureSignature,
        EntityImages,
        Financials,
        TreatmentCard,
        TreatmentCardEnhancements,
        TreatmentCardLastVisit,
        ToothChartViewList,
        LastVisit,
        ChangePassword,
        VoiceCommand,
        AquariumShare,
        Aquarium3,
        PhoneNumbersForPerson,
        TwoWayQuestionnaire,
        ScanPatientBadge,
        CephTracing,
        PatientComments,
        MOBase,
        MultiSpecialty,
        SigningDocuments,
        UploadingDocuments,
        PatientSignIn,
        PatientImageCapture,
        DoctorHistoryContactsExtraInfo,
        UpdateDeviceInfo,
        PatientSignInFacialRecognition,
        DirectConnectWebApi,
        DIDocumentOrganizer,
        ChangeEmployeePasswordUnprotected,
        PatientGPS,
        TxNotes,
        SecureMessage
    }
}
