/*
 * Puts a half-transparent black BoxView over a passed-in view and shows it whenever Selected is
 * false. The overlay is input-transparent, so touches still reach the wrapped view.
 */
using System.Linq;
using Xamarin.Forms;

namespace MineVik.MineVik
{
	public class MiniatureImageButton : ContentView
	{
		/// <summary>
		/// The default is true, so a new button starts undimmed. The callback runs only when the
		/// value actually changes.
		/// </summary>
		public static readonly BindableProperty SelectedProperty =
            BindableProperty.Create("Selected", typeof(bool), typeof(MiniatureImageButton), true, BindingMode.OneWay, null, OnSelectedChanged);

		public bool Selected
        {
            get { return (bool)GetValue(SelectedProperty); }
            set { SetValue(SelectedProperty, value); }
        }

		private BoxView foreground;

		public MiniatureImageButton(View view)
		{
			AbsoluteLayout layout = new AbsoluteLayout();

            // Starts hidden to match the default Selected value of true, because the change
            // callback does not run for the default.
            foreground = new BoxView
            {
                Color = Color.Black,
                Opacity = 0.5,
                IsVisible = false,
                InputTransparent = true
            };

			layout.Children.Add(view, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
			layout.Children.Add(foreground, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

			Content = layout;
		}

		private static void OnSelectedChanged(BindableObject obj, object oldValue, object newValue)
		{
            MiniatureImageButton button = obj as MiniatureImageButton;
			if (button != null)
			{
				// The overlay shows for the opposite of Selected: false dims the view and true
				// clears it.
				button.foreground.IsVisible = !(bool)newValue;
			}
		}
	}
}
