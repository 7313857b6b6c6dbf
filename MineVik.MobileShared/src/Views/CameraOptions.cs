/*
 * Selects the rear or the front camera.
 */
namespace MineVik.MobileShared.Views
{
	public enum CameraOptions
	{
		Rear,
		Front
	}
}
