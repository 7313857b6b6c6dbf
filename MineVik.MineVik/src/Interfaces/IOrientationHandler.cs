/*
 * Sets landscape or portrait orientation, or returns it to neutral.
 */
namespace MineVik.MineVik.Interfaces
{
    public interface IOrientationHandler
    {
		void SetLandscape();
		void SetPortrait();
		void SetNeutral();
    }
}
