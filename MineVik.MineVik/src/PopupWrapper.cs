/*
 * Hosts a page's content in an AbsoluteLayout and overlays one popup view at a time on it, above a
 * shared BoxView that either dims the page or only catches taps. ShowPopup and ShowMenuPopup first
 * clear any current popup through SwitchPopup and style the background and the new view. They then
 * hand off to ShowLayout or ShowMenuLayout, which add both views, raise Show and animate them in.
 * DismissLayout fades both out, removes them and raises Dismiss. A background tap does the same
 * after raising BackgroundExit, but only while EnableBackgroundGesture is set. The _popup field is
 * the state every method shares.
 */
using System;
using System.Threading.Tasks;
using MineVik.MobileShared.Popups;
using MineVik.Utility;
using Xamarin.Forms;

namespace MineVik.MineVik
{
	public class PopupWrapper : ContentView
	{
		#region Variables
		View _content;
		View _popup;

		readonly AbsoluteLayout _layout;
		#endregion

		#region Properties
		View Background { get; set; }
		public bool EnableBackgroundGesture { get; set; }
		public bool EnableAnimation { get; set; }
		#endregion

		#region Event handler
		public event EventHandler<EventArgs> Show;
		public event EventHandler<EventArgs> Dismiss;
        public event EventHandler<EventArgs> BackgroundExit;
		#endregion

		#region Constructors
		public PopupWrapper()
		{
			base.Content = _layout = new AbsoluteLayout();

			EnableAnimation = true;
			EnableBackgroundGesture = true;
			Background = new BoxView
			{
				BackgroundColor = Color.Black,
				Opacity = 0
			};

			// The flag is read at tap time, so callers can switch the gesture off or on at any
			// point; BackgroundExit is raised before the dismissal starts.
			Background.GestureRecognizers.Add(new TapGestureRecognizer
			{
				Command = new Command(() =>
				{
					if (EnableBackgroundGesture){
                        OnBackgroundExit();
						DismissLayout();
                    }
				})
			});
		}
		#endregion

		#region Misc Methods
        public bool IsPopupActive
        {
            get
            {
                return (_popup != null);
            }
        }

        public BasePopup Popup
        {
            get
            {
                // A direct cast: null when no popup is shown, and an InvalidCastException if the
                // current view is not a BasePopup.
                return (BasePopup)_popup;
            }
        }

        public View Content
		{
			get { return _content; }
			set
			{
				// Only the previous content view is swapped out. Background and any popup stay in
				// the layout, though new content added while a popup is open comes after them in
				// child order and so is drawn above them.
				if (_content != null)
					_layout.Children.Remove(_content);

				_content = value;
				_layout.Children.Add(_content, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
			}
		}

        public void ShowMenuPopup(View popupView)
        {
            try
            {
                SwitchPopup();

                // A transparent background at full opacity still receives taps, so a tap anywhere
                // outside the menu closes it without dimming the page; the gesture is forced on,
                // overriding any earlier setting.
                Background.BackgroundColor = Color.Transparent;
                Background.Opacity = 1;
                EnableBackgroundGesture = true;
                _popup = popupView;

                _popup.Opacity = 0.1;
                _popup.HorizontalOptions = LayoutOptions.EndAndExpand;
                _popup.VerticalOptions = LayoutOptions.StartAndExpand;

                ShowMenuLayout();

            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        public void ShowPopup(View popupView)
		{

            try
            {
                SwitchPopup();

                // Unlike ShowMenuPopup, this leaves EnableBackgroundGesture as the caller set it.
                Background.BackgroundColor = Color.Black;
                Background.Opacity = 0.5;
                _popup = popupView;
                _popup.HorizontalOptions = LayoutOptions.CenterAndExpand;
                _popup.VerticalOptions = LayoutOptions.CenterAndExpand;

                if (EnableAnimation)
                {
                    _popup.Opacity = 0.1;
                    _popup.Scale = 0.9;
                }

                ShowLayout();

            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
		}

        /// <summary>
        /// Only the popup fades in; Background keeps the opacity ShowMenuPopup gave it. Being async
        /// void, this returns to callers before the fade ends, so errors are handled here.
        /// </summary>
        async void ShowMenuLayout()
        {
            try
            {
                _layout.Children.Add(Background, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
                _layout.Children.Add(_popup, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
                OnShow();
                await Task.WhenAll(
                    _popup.FadeTo(1, 150, Easing.Linear)
                );


            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

		async void ShowLayout()
		{
			try
			{
				_layout.Children.Add(Background, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
				_layout.Children.Add(_popup, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
				OnShow();
				if (EnableAnimation)
				{
					await Task.WhenAll(
						Background.FadeTo(.5, 150, Easing.Linear),
						_popup.FadeTo(1, 150, Easing.Linear),
						_popup.ScaleTo(1, 150, Easing.Linear));
				}
				else
				{
					Background.Opacity = .5;
					_popup.Opacity = 1;
					_popup.Scale = 1;
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex);
			}
		}

		/// <summary>
		/// The old popup's fade is started but not awaited, because the view is removed and its
		/// animations cancelled right away. Background stays in the layout, and _popup keeps the
		/// old view until the caller replaces it.
		/// </summary>
		void SwitchPopup()
		{
			try
			{
				if (_popup != null)
				{
					_popup.FadeTo(0, 75, Easing.Linear);
					_layout.Children.Remove(_popup);
					_popup.CancelAnimations();
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex);
			}
		}

		/// <summary>
		/// With no popup showing, this still clears _popup and raises Dismiss. The popup is
		/// captured before awaiting so the removal below targets the view that was faded.
		/// </summary>
		public async void DismissLayout()
		{
			try
			{
				View popup = _popup;
				if (_popup != null)
				{
					if (EnableAnimation)
					{
						await Task.WhenAll(
							Background.FadeTo(0, 75, Easing.Linear),
							_popup.FadeTo(0, 75, Easing.Linear)
						);
					}
					else
					{
						Background.Opacity = 0;
						_popup.Opacity = 0;
					}

					// A popup shown (or a dismiss finished) during the awaited fade keeps the layer.
					if (_popup != popup)
						return;
					_layout.Children.Remove(Background);
					_layout.Children.Remove(popup);
				}

				_popup = null;

				OnDismiss();
			}
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
		}

		void OnShow()
		{
			if (Show != null)
				Show(this, EventArgs.Empty);
		}

		void OnDismiss()
		{
			if (Dismiss != null)
				Dismiss(this, EventArgs.Empty);
		}

        void OnBackgroundExit()
        {
            if (BackgroundExit != null)
                BackgroundExit(this, EventArgs.Empty);
        }

		#endregion
	}
}
