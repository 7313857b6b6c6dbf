using System;
using System.Linq.Expressions;
using MineVik.DataModel;
using MineVik.Utility;
using Xamarin.Forms;
using MineVik.MobileShared.Resources;
using MineVik.MobileShared.Views;

namespace MineVik.MobileShared.Popups
{
	/// <summary>
	/// YesNoPopup shows a simple message and provides the user do choose between two buttons. Yes and No.
	/// </summary>
	public class YesNoPopup : Card
	{
        /// <summary>
        /// The message label.
        /// </summary>
        Label message;

        /// <summary>
        /// Initializes a new instance of the <see cref="YesNoPopup" /> class.
        /// </summary>
        public YesNoPopup()
		{
			this.WidthRequest = 300;

			Label confirm_lbl = new Label {
                Text = Strings.confirm,
				FontSize = 18,
				FontAttributes = FontAttributes.Bold,
				TextColor = Color.Black
			};

			// The placeholder text stays until SetMessage is called.
			message = new Label
			{
				Text = "Change this message",
				FontSize = 18,
				TextColor = Color.Black

			};

            ExtendedButton no_btn = new ExtendedButton
            {
                Text = Strings.no,
                FontSize = 18,
                TextColor = Color.Black,
				BorderColor = Color.Transparent,
				BackgroundColor = Color.Transparent

			};

            // Neither button closes the popup. Handlers of SelectionConfirmed or
            // SelectionCancelled must dismiss it.
            no_btn.Clicked += (sender, e) =>
            {
                this.OnSelectionCancelled();
            };

            ExtendedButton yes_btn = new ExtendedButton
            {
                Text = Strings.yes,
                FontSize = 18,
                TextColor = Color.Black,
				BorderColor = Color.Transparent,
				BackgroundColor = Color.Transparent

			};

            yes_btn.Clicked += (sender, e) =>
            {
                this.OnSelectionConfirmed();
            };

			StackLayout buttons_holder = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.EndAndExpand,
				Spacing = 10
			};

            // Yes is added first, so it sits to the left of No in the right-aligned row.
            buttons_holder.Children.Add(yes_btn);
            buttons_holder.Children.Add(no_btn);

			StackLayout layout = new StackLayout
			{
                Padding = new Thickness(
                20,
                15,
                Device.OnPlatform(20, 15, 0),
                15)
			};

			layout.Children.Add(confirm_lbl);
			layout.Children.Add(message);
			layout.Children.Add(buttons_holder);
            

			this.Content = layout;
		}


		/// <summary>
		/// Raises the selection confirmed event.
		/// </summary>
		protected virtual void OnSelectionConfirmed()
		{
			// Both events start with an empty delegate that -= cannot remove, so they stay
			// non-null even after every subscriber detaches.
			if (SelectionConfirmed != null) SelectionConfirmed(this, EventArgs.Empty);
		}

		/// <summary>
		/// Raises the cancellation event.
		/// </summary>
		protected virtual void OnSelectionCancelled()
		{
			if (SelectionCancelled != null) SelectionCancelled(this, EventArgs.Empty);
		}


		/// <summary>
		/// Occurs when the selection is confirmed.
		/// </summary>
		public event EventHandler<EventArgs> SelectionConfirmed = delegate { };

		/// <summary>
		/// Occurs when selection is cancelled.
		/// </summary>
		public event EventHandler<EventArgs> SelectionCancelled = delegate { };

        /// <summary>
        /// Sets the message.
        /// </summary>
        /// <param name="mess">Mess.</param>
        public void SetMessage(string mess) {
            // This updates the existing label in place and can be called before or after the popup
            // is shown.
            message.Text = mess;
        }

	}

}
