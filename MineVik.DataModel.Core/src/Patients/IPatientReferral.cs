/*
 * A referral source: a name, a description, and an entity given by a string ID and enumEntityType.
 */
namespace MineVik.DataModel.Core.Patients
{
    public interface IPatientReferral
    {
        string Name { get; set; }
        string EntityID { get; set; } 
        enumEntityType EntityType { get; set; }
        string Description { get; set; }
    }
}
