/*
 * An empty ViewCell subclass that adds no views, bindings or behavior.
 */
using Xamarin.Forms;

namespace MineVik.MineVik
{
	public class BaseHeaderViewCell : ViewCell
	{
		public BaseHeaderViewCell()
		{
		}
	}
}
