namespace MineVik.MobileShared.Resources.SVG
{
	/// <summary>
	/// Marks the assembly and namespace of the embedded SVG images
	/// (typeof(ResourceLoader).Namespace + ".name.svg").
	/// </summary>
	public class ResourceLoader
	{
	}
}
