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
        Comment,
        // Names the data layer gives the server's entry codes V, N, E and C, and to any other.
        Section = Visit,
        Note = NextVisit,
        Entry = Emergency,
        ChartItem = Comment,
        Unkown = None,
        btCommentOnly = Comment
    }
}
