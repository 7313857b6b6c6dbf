/*
 * Record types; Regular is another name for Patient, so both equal 1.
 */
namespace MineVik.DataModel.Core.CareCalls
{
    /// <summary>
    /// No member has the value 0, so default(eRecType) matches no name.
    /// </summary>
    public enum eRecType
    {
        Patient = 1,
        Regular = Patient
    }
}
