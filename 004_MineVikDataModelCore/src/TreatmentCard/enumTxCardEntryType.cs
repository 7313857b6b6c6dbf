namespace MineVik.DataModel.Core.TreatmentCard
{
    /// <summary>
    /// Kind of treatment card entry; None is the default value.
    /// </summary>
    public enum enumTxCardEntryType
    {
        None,
        Visit,
        NextVisit,
        Emergency,
        Comment
    }
}
