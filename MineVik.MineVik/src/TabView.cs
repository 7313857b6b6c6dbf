/*
 * Defines a white content view for a tab, with a title and a bold centered label built from that
 * title for a tab header to display.
 */
using Xamarin.Forms;

namespace MineVik.MineVik
{
	public class TabView : ContentView
	{
        public string Title { get; set; }

        public Label TabLabel { get; protected set; }

        public TabView (string title)
		{
            Title = title;

            // The label text is copied from Title once here; setting Title later does not change
            // it.
            TabLabel = new Label {
                Text = Title,
                FontSize = 16,
                Margin = new Thickness(7),
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };

            BackgroundColor = Color.White;
        }

		/// <summary>
		/// No-op hook that subclasses can override.
		/// </summary>
		public virtual void TabFocused ()
		{
        }
    }
}
