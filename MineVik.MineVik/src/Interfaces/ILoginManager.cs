/*
 * Session actions: show the home page or log out.
 */
namespace MineVik.MineVik.Interfaces
{
    public interface ILoginManager
    {
        void ShowHomePage();
		void Logout();
    }
}
