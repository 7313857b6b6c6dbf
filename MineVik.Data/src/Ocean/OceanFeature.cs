/*
 * Declares one enum whose members have no explicit values, so each member's number comes from its
 * position.
 */
namespace MineVik.Data.Ocean
{
    /// <summary>
    /// Members count up from zero in declaration order, so inserting, removing or reordering one
    /// changes the integer value of every member after it. The enum's default value is
    /// MineVik_Android (0).
    /// </summary>
    public enum OceanFeature
    {
        MineVik_Android,
        Authenticate_User_2,
        Entity_Images,
        Appointment_Counts_For_Location_And_Date_Range,
        Image_Info_By_Time_Point,
        Employee_List,
        Non_Patient_List,
        Aquarium,
        Super_Questionnaire,
        Treatment_Card_Field_Lookup_Items,
        Treatment_Card_Add_Comment_Entry,
        Treatment_Card_Layout_Fields2,
        Treatment_Card_Colors,
        Care_Calls,
        Treatment_Card_Image_Capture,
        Treatment_Card_Most_Recent,
        Capture_Signature,
        Update_DeviceInfo,
        /// <summary>
        /// Aquarium3 is a separate member with its own number, 18, and is not an alias of Aquarium
        /// (7).
        /// </summary>
        Aquarium3,
        Authenticate_User_3,
        Voice_Command,
        PhoneNumbers_For_PersonID2,
        Aquarium_Share,
        Ceph_Tracing,
        Tooth_Chart_View_List,
        TwoWay_Questionnaire,
        ScanPatientBadge,
        PatientComments,
        MultiSpecialty,
        SigningDocuments,
        UploadingDocuments,
        PatientSignIn,
        PatientImageCapture,
        PatientProgressImageCapture,
        DoctorHistoryContactsExtraInfo,
        DirectConnectApi,
        PatientSignInFacialRecognition,
        ChangeEmployeePasswordUnprotected,
        SchedulePatientAppointment,
        LightBarChair,
        /// <summary>
        /// As the last member, SecureMessage is 40. Members added after it leave all existing
        /// values unchanged.
        /// </summary>
        SecureMessage
    }
}
