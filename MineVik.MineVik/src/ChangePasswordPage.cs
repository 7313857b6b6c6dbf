/*
 * Builds a card-style form in which the user confirms an old password and types a new one twice,
 * then raises events when the change succeeds or is cancelled. The constructor creates a
 * ChangePasswordViewModel for the given user name, binds the views to it, and relays its
 * PasswordChanged event as this page's own PasswordChanged. The OK button and the Done key on the
 * last entry both run the same local checks, and only input that passes them reaches the view
 * model's ChangePasswordCommand. Cancel only raises Cancelled, so the page never closes itself;
 * whoever handles these events must do that.
 */
using System;
using Xamarin.Forms;
using MineVik.MobileShared.Views;

namespace MineVik.MineVik {
    public class ChangePasswordPage : BaseContentPage {
		// views
		ExtendedButton ok_btn;
		ExtendedButton cancel_btn;
		BorderedEntry old_password_entry;
		BorderedEntry new_password_entry;
		BorderedEntry reenter_new_password_entry;

		// events
		public event EventHandler<EventArgs> PasswordChanged;
		public event EventHandler<EventArgs> Cancelled;

		public ChangePasswordPage (string userName)
		{
			SetupLayout ();

			Title = MineVik.Resources.Strings.btn_change_password;

			// Each page builds its own view model, so the user name shown and submitted is fixed
			// for the life of the page.
			var viewModel = new ViewModels.ChangePasswordViewModel (userName);
			viewModel.PasswordChanged += (sender, e) => OnPasswordChanged ();
			BindingContext = viewModel;

			SetupToast ();
		}

		void SetupLayout ()
		{
			var userKeyLabel = new Label{
				Text = MineVik.Resources.Strings.label_user,
				HorizontalOptions = LayoutOptions.Fill,
				TextColor = Color.Black, 
				FontSize = 16,
				FontAttributes = FontAttributes.Bold
			};
			var userNameLabel = new Label { 
				HorizontalOptions = LayoutOptions.FillAndExpand,
				TextColor = Color.Black,
				FontSize = 16 
			};
			userNameLabel.SetBinding (Label.TextProperty, "UserName");
			var userInfoLayout = new StackLayout {
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Spacing = 15,
				Children = {
					userKeyLabel,
					userNameLabel
				}
			};

			old_password_entry = new BorderedEntry {
				TextColor = Color.Black,
				IsPassword = true,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Placeholder = MineVik.Resources.Strings.ph_old_password,
				PlaceholderTextColor = Color.Gray,
				ReturnType = ReturnType.Next
			};
			old_password_entry.SetBinding (Entry.TextProperty, "OldPasswordEntry", BindingMode.TwoWay);
			// The Return keys form a chain: old password moves focus to new, new moves to the
			// re-entry field, and Done on the re-entry field submits just like the OK button.
			old_password_entry.Completed += (s, e) => {
				new_password_entry.Focus ();
			};

			new_password_entry = new BorderedEntry {
				TextColor = Color.Black,
				IsPassword = true,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Placeholder = MineVik.Resources.Strings.ph_new_password,
				PlaceholderTextColor = Color.Gray,
				ReturnType = ReturnType.Next
			};
			new_password_entry.SetBinding (Entry.TextProperty, " NewPasswordEntry", BindingMode.TwoWay);
			new_password_entry.Completed += (s, e) => {
				reenter_new_password_entry.Focus ();
			};

			reenter_new_password_entry = new BorderedEntry {
				TextColor = Color.Black,
				IsPassword = true,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Placeholder = MineVik.Resources.Strings.ph_reenter_new_password,
				PlaceholderTextColor = Color.Gray,
				ReturnType = ReturnType.Done
			};
			reenter_new_password_entry.SetBinding (Entry.TextProperty, "ReenterNewPasswordEntry", BindingMode.TwoWay);
			reenter_new_password_entry.Completed += SubmitChangePasswordInfo;

			ok_btn = new ExtendedButton {
				Text = MineVik.Resources.Strings.btn_okay,
				BackgroundColor = Color.FromHex (MineVik.Resources.Colors.primary),
				BorderRadius = Device.OnPlatform (5, 6, 0),
				Padding = 0,
				TextColor = Color.White,
				FontAttributes = FontAttributes.Bold
			};
			ok_btn.Clicked += SubmitChangePasswordInfo;

			cancel_btn = new ExtendedButton {
				Text = MineVik.Resources.Strings.btn_cancel,
				BackgroundColor = Color.FromHex (MineVik.Resources.Colors.primary),
				BorderRadius = Device.OnPlatform (5, 6, 0),
				Padding = 0,
				TextColor = Color.White,
				FontAttributes = FontAttributes.Bold
			};
			cancel_btn.Clicked += Cancel;

			// Two equal star columns give both buttons half the width each, and EndAndExpand
			// pushes the row to the bottom of the card.
			var buttonLayout = new Grid {
				RowSpacing = 0,
				ColumnSpacing = 15,
				VerticalOptions = LayoutOptions.EndAndExpand,
				Margin = new Thickness(15,0, 15, 15),
			};
			buttonLayout.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
			buttonLayout.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) });
			buttonLayout.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) });
			buttonLayout.Children.Add (ok_btn, 0, 0);
			buttonLayout.Children.Add (cancel_btn, 1, 0);

			var layout = new StackLayout { 
				Padding = 20,
				Spacing = 15,
				Children = {
					userInfoLayout, 
					old_password_entry,
					new_password_entry,
					reenter_new_password_entry,
					buttonLayout
				}
			};

			var card = new Card {
				CornerRadius = 0,
				IsClippedToBounds = true,
				Content = layout
			};

			Content = new StackLayout {
				Children = {
					card
				},
				Padding = new Thickness (10, Device.OnPlatform (25, 5, 0), 10, 30)
			};
		}

		protected override void OnAppearing ()
		{
			base.OnAppearing ();
			// Focusing here puts the cursor in the first field each time the page is shown, not
			// only the first time.
			old_password_entry.Focus ();
		}

		/// <summary>
		/// The checks run in order and stop at the first failure, which shows a centred toast and
		/// moves focus to the field to correct. They read the entries' Text directly rather than
		/// the view model's properties.
		/// </summary>
		void SubmitChangePasswordInfo (object sender, EventArgs e)
		{
			if (string.IsNullOrEmpty (old_password_entry.Text)) {
				var toast = new TextToast (MineVik.Resources.Strings.ChangePasswordOldPasswordMissing);
				// The horizontal position is recomputed from the page width at layout time, but
				// the vertical one is fixed from the sizes known when the toast is shown.
				ToastLayout.ShowToast (toast, Constraint.RelativeToParent (p => (Width - toast.Width) / 2), Constraint.Constant ((Height - toast.Height) / 2));
				old_password_entry.Focus ();
			}
			else if (string.IsNullOrEmpty (new_password_entry.Text)) {
				var toast = new TextToast (MineVik.Resources.Strings.ChangePasswordNewPasswordMissing);
				ToastLayout.ShowToast (toast, Constraint.RelativeToParent (p => (Width - toast.Width) / 2), Constraint.Constant ((Height - toast.Height) / 2));
				new_password_entry.Focus ();
			}
			else if (string.IsNullOrEmpty (reenter_new_password_entry.Text)) {
				var toast = new TextToast (MineVik.Resources.Strings.ChangePasswordReenterNewPasswordMissing);
				ToastLayout.ShowToast (toast, Constraint.RelativeToParent (p => (Width - toast.Width) / 2), Constraint.Constant ((Height - toast.Height) / 2));
				reenter_new_password_entry.Focus ();
			}
			else if (new_password_entry.Text != reenter_new_password_entry.Text) {
				var toast = new TextToast (MineVik.Resources.Strings.ChangePasswordFieldsDoNotMatch);
				ToastLayout.ShowToast (toast, Constraint.RelativeToParent (p => (Width - toast.Width) / 2), Constraint.Constant ((Height - toast.Height) / 2));
				reenter_new_password_entry.Focus ();
			}
			else if (new_password_entry.Text == old_password_entry.Text) {
				var toast = new TextToast (MineVik.Resources.Strings.ChangePasswordDifferentNewFromOld);
				ToastLayout.ShowToast (toast, Constraint.RelativeToParent (p => (Width - toast.Width) / 2), Constraint.Constant ((Height - toast.Height) / 2));
				reenter_new_password_entry.Focus ();
			}
			else
			{
				(BindingContext as ViewModels.ChangePasswordViewModel).ChangePasswordCommand.Execute (e);
			}
		}

		void Cancel (object sender, EventArgs e)
		{
			OnCancelled ();
		}

		void OnPasswordChanged ()
		{
			// Checking for null lets the event be raised with no subscribers without throwing.
			if (PasswordChanged != null)
				PasswordChanged (this, EventArgs.Empty);
		}

		void OnCancelled ()
		{
			if (Cancelled != null)
				Cancelled (this, EventArgs.Empty);
		}
    }
}
