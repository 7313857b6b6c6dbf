/*
 * Stacks a main view and at most one overlay in an AbsoluteLayout, where each fills the whole area
 * and the overlay is added later so it draws above. ShowOverlay first removes any current overlay,
 * then calls ShowLayout on the new one and adds its Content. The private DismissOverlay also calls
 * DismissLayout, while the public overload only removes the view.
 */
using Xamarin.Forms;

namespace MineVik.MobileShared.Views
{
    public class OverlayLayout : ContentView
    {
        private View _content;
        private View _overlay_content;
        private BaseLayout _overlay;
        private readonly AbsoluteLayout _layout;

        /// <summary>
        /// Hides ContentView.Content so that callers swap the main view inside the inner layout
        /// instead of replacing the layout.
        /// </summary>
        public new View Content {
            get { return _content; }
            set {
                if (_content != null)
                {
                    _layout.Children.Remove(_content);
                }
                _content = value;
                _layout.Children.Add(_content, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            }
        }

        public OverlayLayout()
        {
            base.Content = _layout = new AbsoluteLayout();
        }
		public void ShowOverlay(BaseLayout overlay)
        {
			DismissOverlay();
			_overlay = overlay;
			_overlay.ShowLayout();
			 // Content is read after ShowLayout has run, so the view that gets added is whatever
			 // the overlay holds at that point.
			 _overlay_content = overlay.Content;
			_layout.Children.Add(_overlay_content, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
        }

	   private void DismissOverlay()
        {
            if (_overlay != null)
            {
                _layout.Children.Remove(_overlay_content);
                _overlay.DismissLayout();
                _overlay = null;
                _overlay_content = null;
            }
        }

		public void DismissOverlay(BaseLayout overlay)
        {
            // Acts only when the argument is the overlay currently shown; any other overlay is
            // ignored.
            if (_overlay != null && _overlay == overlay)
            {
                _layout.Children.Remove(_overlay_content);
                _overlay = null;
                _overlay_content = null;
            }
        }
    }
}
