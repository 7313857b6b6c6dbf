/*
 * Shows one view at a time, centered over a translucent black backdrop, inside an AbsoluteLayout
 * that fills this layout. ShowPopup stores the view and hands off to OnShow. ShowLayout places the
 * backdrop and the popup, and DismissLayout removes them, clears the stored popup and calls
 * OnDismiss.
 */
using Xamarin.Forms;

namespace MineVik.MobileShared.Views
{
	/// <summary>
	/// This component displays a popup to the user. 
	/// </summary>
	public class PopupLayout : BaseLayout
	{
		View Background { get; set; }

		View _popup = null;
		readonly AbsoluteLayout _layout;

		/// <summary>
		/// Enable closing the layout when tapping the background
		/// </summary>
		public bool EnableBackgroundGesture { get; set; }

		public PopupLayout()
		{
			Content = _layout = new AbsoluteLayout();

			EnableBackgroundGesture = true;

			Background = new BoxView
			{
				BackgroundColor = Color.Black,
				Opacity = 0.38
			};
		}

        public bool IsPopupActive
        {
            get
            {
                return _popup != null;
            }
        }

		public void ShowPopup(View popupView)
		{
			_popup = popupView;
			_popup.HorizontalOptions = LayoutOptions.Center;
			_popup.VerticalOptions = LayoutOptions.Center;

			if (EnableBackgroundGesture)
			{
				// Allow user to tap outside popup to close
				var tgr = new TapGestureRecognizer();
				tgr.Tapped += (s, ev) => DismissLayout();
				Background.GestureRecognizers.Add(tgr);
			}

            OnShow();
		}


		#region implemented abstract members of BaseLayout

		public override void ShowLayout()
		{
			_layout.InputTransparent = false;
			// The unit rectangle with AbsoluteLayoutFlags.All sizes the view proportionally to the
			// whole layout; the backdrop goes in first so the popup draws above it.
			_layout.Children.Add(
				Background,
				new Rectangle(0, 0, 1, 1),
				AbsoluteLayoutFlags.All
			);
			_layout.Children.Add(
				_popup,
				new Rectangle(0, 0, 1, 1),
				AbsoluteLayoutFlags.All
			);
		}

		public override void DismissLayout()
		{
			if (_layout.Children.Count > 0)
			{
				_layout.Children.Remove(Background);
				_layout.Children.Remove(_popup);
			}
			_popup = null;
			// With no popup shown, taps pass through the empty layout.
			_layout.InputTransparent = true;

            OnDismiss();
		}

		#endregion
	}
}
