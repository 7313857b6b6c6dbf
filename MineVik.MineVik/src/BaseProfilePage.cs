/*
 * Base class for profile pages: a header card that can be collapsed to a minimum height or
 * stretched to nearly the full page, with a slide indicator strip that moves along its lower edge.
 * Taps on the indicator and up or down swipes drive this through ShowPullDown, ClosePullDown and
 * OnSwiped, which share _currentHeight and min to track the state. Left and right swipes are
 * passed to the view model. The BindingContext must be a BaseProfileViewModel and header_card must
 * be assigned before any of these run. A captured image leads to a save prompt, and a failed send
 * leads to a resend confirmation.
 */
using System;
using System.Linq;
using Xamarin.Forms;

using MineVik.DataModel;
using MineVik.DataModel.Core;
using MineVik.DataModel.Settings;

using MineVik.MobileShared;
using MineVik.MobileShared.Views;
using MineVik.Utility;

using MineVik.MineVik.Resources;
using MineVik.MineVik.ViewModels;
using MineVik.MobileShared.Popups;
using MineVik.Data.Core.Ocean;
using MineVik.VoiceCommand;

namespace MineVik.MineVik
{
	public class BaseProfilePage : BaseContentPage
	{

		/// <summary>
		/// The header values feed min and _currentHeight below; ios_head_min and droid_head_min are
		/// not read in this class.
		/// </summary>
		protected static int ios_head_min = 150;
		protected static int droid_head_min = 150;
		protected static int ios_header_height = 225;
		protected static int droid_header_height = 225;

		private static int ios_max_peak = 700;
		private static int android_max_peak = 40;
		private static int ios_min_peak = -700;
		private static int android_min_peak = -40;

		private static uint animation_time = 300; // miliseconds

		/// <summary>
		/// Device.OnPlatform takes iOS, Android and Windows Phone values in that order, so this is
		/// 15 on iOS and Android.
		/// </summary>
		public static int slide_image_height = Device.OnPlatform<int>(15, 15, 0);

		protected Image slide_image = new Image () { 

			Source = "pull_down.png",
			WidthRequest = 35,
			HeightRequest = slide_image_height - Device.OnPlatform<int>(0, 1, 0),
			Opacity = .54,
			HorizontalOptions = LayoutOptions.Center

		};

		protected AbsoluteLayout slide_indicator = new AbsoluteLayout () {
			
			BackgroundColor = Color.FromHex(Colors.pulldown_bg_color)

		};

		protected ProfileMugshotView vwProfileMugshot;

		protected ContactButtons _contact_buttons;

		public string EntityID { get; protected set; }

		protected Card header_card;

		/// <summary>
		/// All four recognizers are wired to OnSwiped, but they only fire once they are added to a
		/// view's GestureRecognizers.
		/// </summary>
		protected SwipeGestureRecognizer _up_gesture;
		protected SwipeGestureRecognizer _down_gesture;
		protected SwipeGestureRecognizer _left_gesture;
		protected SwipeGestureRecognizer _right_gesture;

		public BaseProfilePage ()
		{

			slide_indicator.GestureRecognizers.Add (new TapGestureRecognizer { Command = new Command(() =>
				{
					// _currentHeight starts at min, so the first tap expands the header, and the
					// next tap collapses it.
					if(_currentHeight <= min) {
						ShowPullDown();
					}
					else {
						ClosePullDown();
					}

				})
			});

			// The proportional rectangle with AbsoluteLayoutFlags.All stretches the image over the
			// whole indicator.
			slide_indicator.Children.Add (slide_image,
				new Rectangle (0, 0, 1, 1),
				AbsoluteLayoutFlags.All);

			_contact_buttons = new ContactButtons ();

			if (Device.RuntimePlatform == Device.Android) {

				var bottom_border = new BoxView () {
					Color = Color.Gray,
					HeightRequest = 1,
					MinimumHeightRequest = 1,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.EndAndExpand
		
				};

				slide_indicator.Children.Add (bottom_border,
					new Rectangle (0, 0, 1, 1),
					AbsoluteLayoutFlags.All);

			}
	

			_up_gesture = new SwipeGestureRecognizer { Direction = SwipeDirection.Up };
			_up_gesture.Swiped += OnSwiped;

			_down_gesture = new SwipeGestureRecognizer { Direction = SwipeDirection.Down };
			_down_gesture.Swiped += OnSwiped;

			_left_gesture = new SwipeGestureRecognizer { Direction = SwipeDirection.Left };
			_left_gesture.Swiped += OnSwiped;

			_right_gesture = new SwipeGestureRecognizer { Direction = SwipeDirection.Right };
			_right_gesture.Swiped += OnSwiped;


		}

		/// <summary>
		/// Field initializers run before the constructor body, so the tap handler above already
		/// sees these values; both start at 225 on iOS and Android.
		/// </summary>
		protected double min = Device.OnPlatform<int> (ios_header_height, droid_header_height, 0);
		protected double _currentHeight = Device.OnPlatform<int> (ios_header_height, droid_header_height, 0);


		protected virtual void SetupLayout ()
		{
			SetupToast ();

			vwProfileMugshot = new ProfileMugshotView () {

				WidthRequest = 170

			};
			// Casts without a check, so the BindingContext must already be a BaseProfileViewModel
			// when this is called.
			vwProfileMugshot.BindingContext = ((BaseProfileViewModel)this.BindingContext).ProfileMugshot;

			((BaseProfileViewModel)this.BindingContext).ImageSendFailed += (object sender, EventArgs e) => {
				ConfirmResendEntityImage();
			};
		}

		#region Pulldown methods

		void OnSwiped(object sender, SwipedEventArgs e)
		{
			var r = slide_indicator.Bounds;
			if (Device.Idiom != TargetIdiom.Tablet) {
				// On phones this turns off the menu's swipe gesture. Nothing in this class turns
				// it back on.
				HamburgerMenu.mdp.IsGestureEnabled = false;
			}


			switch (e.Direction)
			{
			case SwipeDirection.Up:

				header_card.LayoutTo (new Rectangle(0, 0, this.Width, min), animation_time, Easing.CubicOut);
				// Puts the indicator just above the collapsed header's bottom edge, for example
				// 225 - 15 - 1 = 209.
				r.Y = (min - slide_image_height - 1);
				slide_indicator.LayoutTo (r, animation_time, Easing.CubicOut);

				_currentHeight = min;

				break;
			case SwipeDirection.Down:

				// The expanded header leaves 55 units at the bottom. On a 700-high page it is 645
				// high and the indicator Y is 700 - 55 - 15 - 1 = 629.
				header_card.LayoutTo (new Rectangle(0, 0, this.Width, this.Height-55), animation_time, Easing.CubicOut);
				r.Y = (this.Height - 55 - slide_image_height - 1); 

				slide_indicator.LayoutTo (r, animation_time, Easing.CubicOut);

				// Stores the full page height rather than the card height; the tap check only
				// needs a value above min.
				_currentHeight = this.Height;

				break;
			case SwipeDirection.Left:
				((BaseProfileViewModel)this.BindingContext).SwipedLeft ();
				break;
			case SwipeDirection.Right:
				((BaseProfileViewModel)this.BindingContext).SwipedRight ();
				break;
			default:
				break;
			}
		}

		public void ShowPullDown () {

			var r = slide_indicator.Bounds;

			header_card.LayoutTo (new Rectangle(0, 0, this.Width, this.Height-55), animation_time, Easing.CubicOut);
			r.Y = (this.Height - 55 - slide_image_height - 1); 
			slide_indicator.LayoutTo (r, animation_time, Easing.CubicOut);

			_currentHeight = this.Height;
		}

		public void ClosePullDown () {

			var r = slide_indicator.Bounds;

			header_card.LayoutTo (new Rectangle(0, 0, this.Width, min), animation_time, Easing.CubicOut);
			r.Y = (min - slide_image_height - 1);
			slide_indicator.LayoutTo (r, animation_time, Easing.CubicOut);

			_currentHeight = min;


		}

		#endregion

		#region Image Capture
		public void ImageCaptureCallback(IOceanAsyncResult<byte []> ar) {
			// A cancelled capture shows no prompt.
			if(!ar.Cancel) {

				ProfileImageSavePromptPopup prompt_save = new ProfileImageSavePromptPopup ();
				var vm = (BaseProfileViewModel)this.BindingContext;
				prompt_save.SaveDefault += (object sender, EventArgs e) => {

					// DefaultSave is set before the command runs, so that run sees the choice.
					// Only this path raises ChangedDefaultImage.
					vm.DefaultSave = true;

					vm.ImageCapturedCommand.Execute (ar.Result);

					OnChangedDefaultImage ();

					PopupLayout.DismissLayout ();

				};

				prompt_save.Save += (object sender, EventArgs e) => {

					vm.DefaultSave = false;

					vm.ImageCapturedCommand.Execute (ar.Result);

					PopupLayout.DismissLayout ();

				};

				prompt_save.Cancel += (object sender, EventArgs e) => {
					PopupLayout.DismissLayout ();
				};

				// Showing the popup is moved onto the main thread because the callback's thread
				// isn't fixed here.
				Device.BeginInvokeOnMainThread (() => {

					PopupLayout.EnableBackgroundGesture = false;
					PopupLayout.ShowPopup (prompt_save);

				});
			}
		}

		public void ConfirmResendEntityImage() {

			var vm = (BaseProfileViewModel)this.BindingContext;
			var popup = new ConfirmPopup () {
				Title = Strings.confirm,
				Message = Strings.msg_image_sent_failed
			};

			popup.Confirmed += (object s, ContentEventArgs args) => {

				vm.ResendCapturedImageCommand.Execute(null);

				// Confirming also pops the top modal page of the menu's navigation, without
				// awaiting it.
				HamburgerMenu.mdp.Navigation.PopModalAsync();

				PopupLayout.DismissLayout();

			};

			popup.Cancelled += (object s, ContentEventArgs args) => {
				PopupLayout.DismissLayout();
			};

			PopupLayout.ShowPopup (popup);


		}


		#endregion


		#region Profile changed default image event

		public event EventHandler<EventArgs> ChangedDefaultImage;
		private void OnChangedDefaultImage() {
			if (ChangedDefaultImage != null) {
				ChangedDefaultImage(this, EventArgs.Empty);
			}
		}

		#endregion
	
	}
}
