namespace MineVik.MineVik.Resources.SVG
{
    /// <summary>
    /// Marker type: the embedded SVG files are named after its namespace
    /// (typeof(ResourceLoader).Namespace + ".name.svg") and read from its assembly.
    /// </summary>
    public class ResourceLoader
    {
    }
}
