/*
 * Supplies a fixed build date string that the help screen shows.
 */
namespace MineVik.MineVik
{
	public class BuildMetadata
	{
		public static string BuildDate => "7/24/2020";
	}
}
