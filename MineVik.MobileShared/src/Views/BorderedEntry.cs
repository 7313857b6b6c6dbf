using Xamarin.Forms;

namespace MineVik.MobileShared.Views
{
	/// <summary>
	/// Entry drawn with a rounded border by the platform BorderedEntryRenderer.
	/// </summary>
	public class BorderedEntry : Entry
	{
		public static readonly BindableProperty PlaceholderTextColorProperty =
			BindableProperty.Create(nameof(PlaceholderTextColor), typeof(Color), typeof(BorderedEntry), Color.Default,
				propertyChanged: (b, o, n) => ((BorderedEntry)b).PlaceholderColor = (Color)n);

		/// <summary>
		/// Colour of the placeholder text.
		/// </summary>
		public Color PlaceholderTextColor
		{
			get { return (Color)GetValue(PlaceholderTextColorProperty); }
			set { SetValue(PlaceholderTextColorProperty, value); }
		}
	}
}
