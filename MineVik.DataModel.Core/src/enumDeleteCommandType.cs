/*
 * Kinds of delete command; the only member, PatientByPatientID, has the value 0.
 */
namespace MineVik.DataModel.Core
{
    public enum enumDeleteCommandType
    {
        PatientByPatientID
    }
}
