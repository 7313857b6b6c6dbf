using System;
using Xamarin.Forms;
using MineVik.MobileShared.Resources;

namespace MineVik.MobileShared.Views
{
	/// <summary>
	/// Actvity indicator layout used to show an activity indicator.
	/// If any content is added to this view it will be shown as an overlay.
	/// No content will cause a simple activity indicator with a text message to be shown.
	/// </summary>
	public class ActivityIndicatorLayout : BaseLayout
	{
		/// <summary>
		/// The content.
		/// </summary>
		View _content;

		/// <summary>
		/// The indicator.
		/// </summary>
		StackLayout _indicator;

		/// <summary>
		/// The background.
		/// </summary>
		View _background;

		/// <summary>
		/// The cancel button.
		/// </summary>
		Button _cancel_btn;

		/// <summary>
		/// The message.
		/// </summary>
		Label _message;

		/// <summary>
		/// The indicator.
		/// </summary>
		ActivityIndicator _ai;

		/// <summary>
		/// The card.
		/// </summary>
		Card card;

		/// <summary>
		/// The _layout.
		/// </summary>
		readonly AbsoluteLayout _layout;

		/// <summary>
		/// Gets or sets a value indicating whether this activity indicator has content.
		/// </summary>
		/// <value>The activity indicator content.</value>
		public bool ActivityIndicatorContent { get; set; }


		/// <summary>
		/// Raises the cancelled event.
		/// </summary>
		private void OnCancelled()
		{
			if (this.Cancelled != null)
			{
				this.Cancelled(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Occurs when cancelled.
		/// </summary>
		public event EventHandler<EventArgs> Cancelled;

		/// <summary>
		/// The is busy property.
		/// </summary>
		public static readonly BindableProperty IsBusyProperty =
            BindableProperty.Create("IsBusy", typeof(bool), typeof(ActivityIndicatorLayout), false, BindingMode.OneWay, propertyChanged: OnIsBusyChanged);


		/// <summary>
		/// The message property.
		/// </summary>
		public static readonly BindableProperty MessageProperty =
            BindableProperty.Create("Message", typeof(string), typeof(ActivityIndicatorLayout), string.Empty,BindingMode.TwoWay, null, OnMessageChanged);


		/// <summary>
		/// The has cancel button property.
		/// </summary>
        public static readonly BindableProperty HasCancelBtnProperty =
            BindableProperty.Create("HasCancelBtn", typeof(bool), typeof(ActivityIndicatorLayout), false, BindingMode.TwoWay, null, OnHasCancelBtnChanged);

		/// <summary>
		/// Gets or sets a value indicating whether this instance is busy.
		/// </summary>
		/// <value><c>true</c> if this instance is busy; otherwise, <c>false</c>.</value>
		public bool IsBusy
		{
			get { return (bool)GetValue(IsBusyProperty); }
			set { SetValue(IsBusyProperty, value); }
		}


		/// <summary>
		/// Gets or sets the message to be shown in the activity indicator layout.
		/// </summary>
		/// <value>The message.</value>
		public string Message
		{
			get { return (string)GetValue(MessageProperty); }
			set { SetValue(MessageProperty, value); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether this instance has cancel button.
		/// </summary>
		/// <value><c>true</c> if this instance has cancel button; otherwise, <c>false</c>.</value>
		public bool HasCancelBtn
		{
			get { return (bool)GetValue(HasCancelBtnProperty); }
			set { SetValue(HasCancelBtnProperty, value); }
		}

		/// <summary>
		/// Gets or sets the content.
		/// Set the content to be shown as an overlay
		/// </summary>
		/// <value>The content.</value>
		public new View Content
		{
			get { return this._content; }
			set
			{
				// Replacing the content removes the previous view first, so _layout holds only one
				// content view.
				if (this._content != null)
				{
					_layout.Children.Remove(this._content);
				}

				this._content = value;

				_layout.Children.Add(
				this._content,
				new Rectangle(0d, 0d, 1, 1),
				AbsoluteLayoutFlags.All);
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ActivityIndicatorLayout"/> class.
		/// </summary>
        public ActivityIndicatorLayout()
        {
            // The overlay root must exist first, because the Content setter adds children to
            // _layout.
            base.Content = this._layout = new AbsoluteLayout();

			// Black at 38% opacity dims whatever lies behind the overlay.
			this._background = new BoxView
			{
				BackgroundColor = Color.Black,
				Opacity = 0.38
			};
				
			this._message = new Label
			{
				TextColor = Color.Black,
				FontSize = 18,
				FontAttributes = FontAttributes.Bold,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				LineBreakMode = LineBreakMode.WordWrap
			};

			this._ai = new ActivityIndicator
			{
				IsRunning = true,
                Color = Color.FromHex(Colors.primary)

			};

			// This reads HasCancelBtn while it still holds its default false. Later changes go
			// through OnHasCancelBtnChanged.
			this._cancel_btn = new Button
			{
				Text = Strings.cancel,
				HeightRequest = Device.OnPlatform(30, 45, 0),
				WidthRequest = Device.OnPlatform(70, 80, 0),
				TextColor = Color.White,
				IsVisible = HasCancelBtn,
				FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.FromHex(Colors.primary)
            };

			// handle notification
			this._cancel_btn.Clicked += (sender, args) =>
			{
				// DismissLayout raises Dismiss at once, so Dismiss handlers run before Cancelled
				// handlers.
				this.DismissLayout();
				this.OnCancelled();
			};


			StackLayout ai_layout = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Spacing = 15,
				Children =
				{
					this._ai,
					this._message
				}
			};

			this._indicator = new StackLayout
			{
				Spacing = 10,
				Padding = 20,
				Children =
				{
					ai_layout,
					this._cancel_btn
				}
			};

            this.card = new Card
            {
                WidthRequest = 300,
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Content = this._indicator


            };

            // This goes through the hiding Content setter, not base.Content, so the card becomes a
            // full-size child of _layout.
            this.Content = this.card;
		}

		/// <summary>
		/// Shows the activity indicator.
		/// </summary>
		public void ShowIndicator()
		{
			this.OnShow();
		}

        /// <summary>
        /// Show the activity indicator and dim the background
        /// </summary>
		public override void ShowLayout()
		{
			// The background is added before the card so the card draws over the dimmed area. The
			// proportional rectangle (0,0,1,1) means full width and height of _layout.
			Device.BeginInvokeOnMainThread(() =>
			{
                this._layout.Children.Add(
                    this._background,
                    new Rectangle(0d, 0d, 1, 1),
                    AbsoluteLayoutFlags.All);

                this._layout.Children.Add(
                    this.card,
                    new Rectangle(0d, 0d, 1, 1),
                    AbsoluteLayoutFlags.PositionProportional |AbsoluteLayoutFlags.WidthProportional | AbsoluteLayoutFlags.HeightProportional);
			});
		}

        /// <summary>
        /// Dismisses the layout.
        /// 
        /// Since it is invoked internally from viewmodel/presenter
        /// put it in UI thread
        /// </summary>
		public override void DismissLayout()
		{
			// Removal is queued to the main thread, but OnDismiss runs right away, so Dismiss
			// handlers can still see both views present.
			if (this._layout.Children.Count > 0)
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					this._layout.Children.Remove(this._background);
					this._layout.Children.Remove(this.card);
				});

				this.OnDismiss();
			}
		}


		/// <summary>
		/// When the is busy changes, either show/dimiss the activity indicator.
		/// </summary>
		/// <param name="obj">Object.</param>
		/// <param name="oldValue">Old value.</param>
		/// <param name="newValue">New value.</param>
		static void OnIsBusyChanged(BindableObject obj, object oldValue, object newValue)
		{
			var layout = obj as ActivityIndicatorLayout;

			if (layout != null)
			{
				if ((bool)newValue)
				{
					Device.BeginInvokeOnMainThread (() => {
						// ActivityIndicatorContent chooses between ShowLayout (dimmed overlay) and
						// ShowIndicator, which only raises Show.
						if(layout.ActivityIndicatorContent)
						{
							layout.ShowLayout ();
						}
						else
						{
							layout.ShowIndicator();
						}
					});
				}
				else
				{
					// Dismissal is marshalled to the main thread because IsBusy can be set from
					// outside the UI thread.
					Device.BeginInvokeOnMainThread (() => {
						layout.DismissLayout ();
					});
				}
			}	
		}

		/// <summary>
		/// Called when the text message changes.
		/// </summary>
		/// <param name="obj">Object.</param>
		/// <param name="oldValue">Old value.</param>
		/// <param name="newValue">New value.</param>
		static void OnMessageChanged(BindableObject obj, object oldValue, object newValue)
		{
			var layout = obj as ActivityIndicatorLayout;

			if (layout != null)
			{
                    // The text update runs on the main thread. ForceLayout makes _layout
                    // re-measure, since a longer message can change the card height.
                    Device.BeginInvokeOnMainThread (() => {
					layout._message.Text = (string)newValue;
					layout._layout.ForceLayout();
				});
			}
		}

		/// <summary>
		/// Called when the cancel button should be hidden/visible.
		/// </summary>
		/// <param name="obj">Object.</param>
		/// <param name="oldValue">Old value.</param>
		/// <param name="newValue">New value.</param>
		static void OnHasCancelBtnChanged(BindableObject obj, object oldValue, object newValue)
		{
			var layout = obj as ActivityIndicatorLayout;

			if (layout != null)
			{
				// Unlike the other callbacks, this runs on whatever thread set HasCancelBtn.
				layout._cancel_btn.IsVisible = (bool)newValue;
			}
		}
	}
}
