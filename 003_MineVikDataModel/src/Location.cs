namespace MineVik.DataModel
{
    /// <summary>
    /// Internal type with no members; it cannot be used from outside this assembly.
    /// </summary>
    class Location
    {
    }
}
