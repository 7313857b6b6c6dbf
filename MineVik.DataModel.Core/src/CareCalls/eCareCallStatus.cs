namespace MineVik.DataModel.Core.CareCalls
{
    /// <summary>
    /// All is a query filter for both states, not a stored status.
    /// </summary>
    public enum eCareCallStatus
    {
        Open = 0,
        Closed = 1,
        All = 2,
        // Names the app uses for the members above.
        Active = Open,
        Inactive = Closed,
        Both = All
    }
}
