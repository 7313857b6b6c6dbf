/*
 * Builds a fixed-width card form for adding an appointment, with every changing text and
 * visibility flag bound by property name to whatever BindingContext the host assigns. The card
 * performs no searches or checks itself: each drop-down button click raises its own event so the
 * host can open a picker and store the choice in the bound property, which the button then shows.
 * Minutes, note and emergency flow back through two-way bindings. The minutes entry raises
 * ValidateApptMinutes on losing focus, after the typed text has already reached the source. OK and
 * Cancel only raise Confirmed and Cancelled, leaving closing and saving to the host.
 */
using System;
using Xamarin.Forms;
using MineVik.MobileShared;
using MineVik.MobileShared.Views;
using MineVik.DataModel;
using MineVik.MineVik.Resources;
using MineVik.MineVik.Views;


namespace MineVik.MineVik 
{
	/// <summary>
	/// Extends Card, so the whole form is set as the card's Content at the end of the constructor.
	/// </summary>
	public class AddAppointmentPopup : Card 
	{
		#region Events
		/// <summary>
		/// These events, like Confirmed and Cancelled, carry no payload (always EventArgs.Empty),
		/// so a handler knows only which button was pressed and gets the popup as sender.
		/// </summary>
		public event EventHandler<EventArgs> PatientSearchSelected;
		public event EventHandler<EventArgs> ProviderSearchSelected;
		public event EventHandler<EventArgs> AssistantSearchSelected;
		public event EventHandler<EventArgs> AppointmentTypeSelected;
		public event EventHandler<EventArgs> SpecialtySelected;
		#endregion

		#region Components
		/// <summary>
		/// Unlike every other control, which is a constructor local, the OK and Cancel buttons and
		/// their row are protected fields, so a derived class can reach them after construction.
		/// </summary>
		protected Button confirm_btn;
		protected Button cancel_btn;
		protected StackLayout button_layout;
		#endregion

		#region Constructor/Onload
		public AddAppointmentPopup() 
		{
			WidthRequest = Numbers.popup_width_size;

			Label patient_lbl = new Label() 
			{ 
				Text = Strings.lbl_patient + ":",
				TextColor = Color.Black,
				FontSize = 18,
				FontAttributes = FontAttributes.Bold,
				VerticalOptions = LayoutOptions.Center
			};

			DropDownButton patientSearch_btn = new DropDownButton()
			{
				FontSize = 16,
				TextColor = Color.White,
				BorderRadius = 5,
				HeightRequest = 35,
				WidthRequest = 200,
				BackgroundColor = Color.FromHex(Colors.primary),
				FontAttributes = FontAttributes.Bold
			};
			// The button text is whatever the host stores in PatientPopupSelection, so after a
			// search the host updates that property rather than the button.
			patientSearch_btn.SetBinding(DropDownButton.TextProperty, "PatientPopupSelection");
			patientSearch_btn.Clicked += (sender, e) =>
			{
				OnPatientSearchSelected();
			};

			StackLayout patient_layout = new StackLayout()
			{
				Orientation = StackOrientation.Horizontal,
				Children = { patient_lbl, patientSearch_btn }
			};

			Label dt_lbl = new Label();
			// FormattedText bindings let the bound model supply a whole FormattedString, so
			// caption and value styling for date/time, minutes, type, location and chair come from
			// the model, not from this view.
			dt_lbl.SetBinding(Label.FormattedTextProperty, "DateTimePopup");

			Label mins_lbl = new Label
			{
				VerticalOptions = LayoutOptions.Center
			};
			mins_lbl.SetBinding(Label.FormattedTextProperty, "MinutesPopup");

			var mins_entry = new BorderedEntry
			{
				Keyboard = Keyboard.Numeric,
				WidthRequest = 50,
				MinimumWidthRequest = 50,
				HorizontalOptions = LayoutOptions.Start
			};
			// Only the entry is bound to PopupMinutesEntryVis, so when it is hidden the minutes
			// label from MinutesPopup still shows.
			mins_entry.SetBinding(VisualElement.IsVisibleProperty, "PopupMinutesEntryVis");
			// Two-way, so each keystroke writes the entry's text into PopupMinutes as the user
			// types.
			mins_entry.SetBinding(Entry.TextProperty, "PopupMinutes", BindingMode.TwoWay);
			// Validation waits until the user leaves the field instead of running on every
			// keystroke, so a half-typed number is not judged early.
			mins_entry.Unfocused += (s, e) =>
			{
				OnValidateApptMinutes();
			};

			StackLayout mins_layout = new StackLayout()
			{
				Orientation = StackOrientation.Horizontal,
				Children = { mins_lbl, mins_entry }
			};

			Label t_lbl = new Label();
			t_lbl.SetBinding(Label.FormattedTextProperty, "AppointmentTypePopup");

			DropDownButton type_btn = new DropDownButton()
			{
				FontSize = 16,
				TextColor = Color.White,
				BorderRadius = 5,
				HeightRequest = 35,
				WidthRequest = 200,
				BackgroundColor = Color.FromHex(Colors.primary),
				FontAttributes = FontAttributes.Bold
			};
			type_btn.SetBinding(DropDownButton.TextProperty, "TypePopupSelection");
			// Only the button is bound to ApptTypePopupVis; its label t_lbl has no visibility
			// binding and stays shown.
			type_btn.SetBinding(VisualElement.IsVisibleProperty, "ApptTypePopupVis");
			type_btn.Clicked += (sender, e) =>
			{
				OnAppointmentTypeSelected();
			};

			StackLayout type_layout = new StackLayout()
			{
				Orientation = StackOrientation.Horizontal,
				Children = { t_lbl, type_btn }
			};

			Label l_lbl = new Label();
			l_lbl.SetBinding(Label.FormattedTextProperty, "LocationPopup");

			Label ch_lbl = new Label();
			ch_lbl.SetBinding(Label.FormattedTextProperty, "ChairPopup");

			Label sp_lbl = new Label() 
			{ 
				Text = Strings.lbl_specialty + ":",
				TextColor = Color.Black,
				FontSize = 18,
				FontAttributes = FontAttributes.Bold,
				VerticalOptions = LayoutOptions.Center
			};
			// Label and button share SpecialtyVis, so the specialty row hides or shows as one.
			sp_lbl.SetBinding(VisualElement.IsVisibleProperty, "SpecialtyVis");

			DropDownButton sp_btn = new DropDownButton()
			{
				FontSize = 16,
				TextColor = Color.White,
				BorderRadius = 5,
				HeightRequest = 35,
				WidthRequest = 200,
				BackgroundColor = Color.FromHex(Colors.primary),
				FontAttributes = FontAttributes.Bold
			};
			sp_btn.SetBinding(DropDownButton.TextProperty, "SpecialtyDesc");
			sp_btn.SetBinding(VisualElement.IsVisibleProperty, "SpecialtyVis");
			sp_btn.Clicked += (sender, e) =>
			{
				SpecialtySelected(this, EventArgs.Empty);
			};

			StackLayout sp_layout = new StackLayout()
			{
				Orientation = StackOrientation.Horizontal,
				Children = { sp_lbl, sp_btn }
			};

			Label pr_lbl = new Label() 
			{ 
				Text = Strings.lbl_provider + ":",
				TextColor = Color.Black,
				FontSize = 18,
				FontAttributes = FontAttributes.Bold,
				VerticalOptions = LayoutOptions.Center
			};

			DropDownButton providerSearch_btn = new DropDownButton()
			{
				FontSize = 16,
				TextColor = Color.White,
				BorderRadius = 5,
				HeightRequest = 35,
				WidthRequest = 200,
				BackgroundColor = Color.FromHex(Colors.primary),
				FontAttributes = FontAttributes.Bold
			};
			providerSearch_btn.SetBinding(DropDownButton.TextProperty, "ProviderPopupSelection");
			providerSearch_btn.Clicked += (sender, e) =>
			{
				OnProviderSearchSelected();
			};

			StackLayout provider_layout = new StackLayout()
			{
				Orientation = StackOrientation.Horizontal,
				Children = { pr_lbl, providerSearch_btn }
			};

			Label a_lbl = new Label()
			{ 
				Text = Strings.lbl_assistant + ":",
				TextColor = Color.Black,
				FontSize = 18,
				FontAttributes = FontAttributes.Bold,
				VerticalOptions = LayoutOptions.Center
			};

			DropDownButton assistantSearch_btn = new DropDownButton()
			{
				FontSize = 16,
				TextColor = Color.White,
				BorderRadius = 5,
				HeightRequest = 35,
				WidthRequest = 200,
				BackgroundColor = Color.FromHex(Colors.primary),
				FontAttributes = FontAttributes.Bold
			};
			assistantSearch_btn.SetBinding(DropDownButton.TextProperty, "AssistantPopupSelection");
			assistantSearch_btn.Clicked += (sender, e) =>
			{
				OnAssistantSearchSelected();
			};

			StackLayout assistant_layout = new StackLayout()
			{
				Orientation = StackOrientation.Horizontal,
				Children = { a_lbl, assistantSearch_btn }
			};

			Label n_lbl = new Label()
			{ 
				Text = Strings.lbl_note + ":",
				TextColor = Color.Black,
				FontSize = 16,
				FontAttributes = FontAttributes.Bold
			};

			var note_entry = new BorderedEditor
			{
				FontSize = 14,
				TextColor = Color.Black,
				HeightRequest = 60,
				MinimumHeightRequest = 60
            };
			// Two-way, so the note typed here is written straight back to the model's Note
			// property.
			note_entry.SetBinding(Editor.TextProperty, "Note", BindingMode.TwoWay);

			var emergency = new CheckBoxTitleRow()
			{
				Text = Strings.lbl_emergency
			};
			// Two-way, so ticking the row sets the model's Emergency flag and a model change
			// re-ticks the row.
			emergency.SetBinding(CheckBoxTitleRow.IsSelectedProperty, "Emergency", BindingMode.TwoWay);

			confirm_btn = new Button
			{
				Text = Strings.ok,
				FontSize = 16,
				HeightRequest = Device.OnPlatform(30, 40, 0),
				TextColor = Color.FromHex(Constants.POPUP_BUTTON_COLOR),
				FontAttributes = FontAttributes.Bold,
				BackgroundColor = Color.Transparent,
				HorizontalOptions = LayoutOptions.End,
				BorderColor = Color.Transparent
			};
			confirm_btn.Clicked += (object sender, EventArgs e) =>
			{
                OnConfirmedSelected();
			};

			// EndAndExpand lets Cancel take the spare width of the row, pushing Cancel and then OK
			// against its right edge.
			cancel_btn = new Button()
			{
				Text = Strings.cancel,
				FontSize = 16,
				HeightRequest = Device.OnPlatform(30, 40, 0),
				TextColor = Color.FromHex(Constants.POPUP_BUTTON_COLOR),
				FontAttributes = FontAttributes.Bold,
				BackgroundColor = Color.Transparent,
				HorizontalOptions = LayoutOptions.EndAndExpand
			};
			cancel_btn.Clicked += (object sender, EventArgs e) =>
			{
				OnCancelledSelected();
			};

			button_layout = new StackLayout()
			{
				Padding = new Thickness(0, 0, Device.OnPlatform(10, 0, 0), 0),
				Spacing = 20,
				Orientation = StackOrientation.Horizontal,
				Children = { cancel_btn, confirm_btn }
			};

			// The visible order of the form is this list, top to bottom, with each label directly
			// above its control.
			var content = new StackLayout()  
			{ 
				Margin = 15,
				Children = {patient_lbl, patientSearch_btn, dt_lbl, mins_layout, t_lbl, type_btn, l_lbl, ch_lbl, 
							sp_lbl, sp_btn, 
							pr_lbl, providerSearch_btn, 
							a_lbl, assistantSearch_btn, 
							n_lbl, note_entry, emergency, button_layout }
			};

			Content = content;
		}
		#endregion

		#region Event Calls
		/// <summary>
		/// The null check lets the button be pressed when nobody has subscribed; raising an event
		/// with no handlers would otherwise throw a NullReferenceException.
		/// </summary>
		private void OnPatientSearchSelected()
		{
			if (PatientSearchSelected != null)
				PatientSearchSelected(this, EventArgs.Empty);
		}

		private void OnProviderSearchSelected()
		{
			if (ProviderSearchSelected != null)
				ProviderSearchSelected(this, EventArgs.Empty);
		}

		private void OnAssistantSearchSelected()
		{
			if (AssistantSearchSelected != null)
				AssistantSearchSelected(this, EventArgs.Empty);
		}

		private void OnAppointmentTypeSelected()
		{
			if (AppointmentTypeSelected != null)
				AppointmentTypeSelected(this, EventArgs.Empty);
		}

		private void OnSpecialtySelected()
		{
			if (SpecialtySelected != null)
				SpecialtySelected(this, EventArgs.Empty);
		}

		// confirmed/cancelled
		public event EventHandler<EventArgs> Confirmed;
		public event EventHandler<EventArgs> Cancelled;

		private void OnConfirmedSelected()
        {
			if (Confirmed != null)
				Confirmed(this, EventArgs.Empty);
        }

		private void OnCancelledSelected()
		{
			if (Cancelled != null)
				Cancelled(this, EventArgs.Empty);
		}

		public event EventHandler<EventArgs> ValidateApptMinutes;
		/// <summary>
		/// Raised from the minutes entry's Unfocused handler; the host reads PopupMinutes from the
		/// model to check it.
		/// </summary>
		private void OnValidateApptMinutes()
        {
			if (ValidateApptMinutes != null)
				ValidateApptMinutes(this, EventArgs.Empty);
        }
        #endregion
    }
}
