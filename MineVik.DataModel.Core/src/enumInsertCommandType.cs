/*
 * Kinds of insert command; the only member, Patient, has the value 0.
 */
namespace MineVik.DataModel.Core
{
    public enum enumInsertCommandType
    {
        Patient
    }
}
