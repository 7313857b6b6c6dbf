/*
 * A Xamarin.Forms Label subclass that adds nothing; its constructor is empty.
 */
using Xamarin.Forms;

namespace MineVik.MobileShared.Views
{
	public class BaseLabel: Label
	{
		public BaseLabel ()
		{
		}

	}
}
