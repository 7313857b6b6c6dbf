/*
 * Contract with a single call that hides the on-screen keyboard.
 */
namespace MineVik.MobileShared.Interfaces
{
	public interface IKeyboard
	{
		void HideKeyboard();
	}
}
