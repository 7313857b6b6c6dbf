namespace MineVik.DataModel.Core.CareCalls
{
    /// <summary>
    /// Phone option for a care call. The number may belong to a related person rather than the
    /// call's subject.
    /// </summary>
    public interface ICareCallPhoneNumber 
    {
        string EntityID { get; set; }              //from cmn_cctCareCalls.RecID
        string EntityTypeCode { get; set; }        //from cmn_cctCareCalls.RecType

        string PhoneEntityID { get; set; }         //srt_entity.ent_EuId: patient, guarantor, reference, employer
        /// <summary>
        /// Codes such as PAT, BILL, DOC and EMP feed EnumerationHelpers.EntityTypeFromCode; any
        /// other code maps to NonPatient.
        /// </summary>
        string PhoneEntityTypeCode { get; set; }           //from srt_entity.ent_nEntityType: 'PAT', EntityType for general references, BILL, DOC, EMP
        string PhoneEntityName { get; set; }       //from fOmniEntityName function in SQL database
        string PhoneEntityIndexName { get; set; }  //from srt_entity.ent_sSearchName
        string PhoneEntityRelationship { get; set; }
        string PhoneNumberID { get; set; }
        string PhoneNumber { get; set; }
        string PhoneType { get; set; }             //Guarantor.gua_sPhone3Type, Reference.ref_sTypeCode
        string PhoneNumberNotes { get; set; }
        bool UseForSMS { get; set; }
    }
}
