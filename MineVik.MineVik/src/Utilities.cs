using Xamarin.Forms;

namespace MineVik.MineVik
{
	/// <summary>
	/// Small view and colour helpers.
	/// </summary>
	public static class Utilities
	{
		/// <summary>
		/// A one-unit separator line across its container.
		/// </summary>
		public static BoxView Line()
		{
			return new BoxView { Color = Color.FromHex(Resources.Colors.separator_color), HeightRequest = 1, HorizontalOptions = LayoutOptions.FillAndExpand };
		}

		/// <summary>
		/// Lays the relative layout out again whenever the view's size changes, so constraints
		/// that read the view's own size stay right.
		/// </summary>
		public static void UpdateConstraints(this RelativeLayout layout, View view)
		{
			view.SizeChanged += (sender, e) => layout.ForceLayout();
		}

		/// <summary>
		/// A colour the server keeps as a Windows colour value (red in the low byte, 0x00BBGGRR).
		/// </summary>
		public static Color ToColor(this int color)
		{
			return Color.FromRgb(color & 0xFF, (color >> 8) & 0xFF, (color >> 16) & 0xFF);
		}

		/// <summary>
		/// A colour kept as 0xRRGGBB.
		/// </summary>
		public static Color ColorFromRGB(int color)
		{
			return Color.FromRgb((color >> 16) & 0xFF, (color >> 8) & 0xFF, color & 0xFF);
		}

		/// <summary>
		/// Black on light colours, white on dark ones (by perceived brightness).
		/// </summary>
		public static Color GetContrastingColor(this Color color)
		{
			return 0.299 * color.R + 0.587 * color.G + 0.114 * color.B > 0.5 ? Color.Black : Color.White;
		}

		public static string GetContrastingColorHex(Color color)
		{
			return GetContrastingColor(color) == Color.Black ? "#000000" : "#FFFFFF";
		}
	}
}
