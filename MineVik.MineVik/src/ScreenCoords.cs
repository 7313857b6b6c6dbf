using Xamarin.Forms;

namespace MineVik.MineVik
{
	public static class ScreenCoords
	{
		/// <summary>
		/// The view's bounds relative to its page: its position plus that of every parent up to
		/// the page.
		/// </summary>
		public static Rectangle GetScreenCoordinates(View view)
		{
			double x = view.X, y = view.Y;
			for (var parent = view.Parent as VisualElement; parent != null && !(parent is Page); parent = parent.Parent as VisualElement)
			{
				x += parent.X;
				y += parent.Y;
			}
			return new Rectangle(x, y, view.Width, view.Height);
		}
	}
}
