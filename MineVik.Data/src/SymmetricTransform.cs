/*
 * Declares an internal class that has only an empty constructor.
 */
namespace MineVik.Data
{
	class SymmetricTransform
	{
		public SymmetricTransform()
		{
		}
	}
}
