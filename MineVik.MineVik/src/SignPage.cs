/*
 * A modal signing screen bound to a QuestionViewModel. The user picks the signing party, can edit
 * a note, draws a signature and submits it. Submitting converts the pad drawing to JPEG bytes and
 * hands them to the view model. The view model then reports back through its
 * SubmittedQuestionnaire, EmployeeSigned or ErrorSubmittingQuestionnaire events. The first two pop
 * this modal page and raise ReturnToQuestionPage or ReturnToQuestionnairePage so the owner can
 * navigate on. Each time the page appears, it reattaches those handlers and opens a one-step
 * wizard asking who is signing; disappearing detaches them.
 */
using System;
using System.IO;
using Acr.XamForms.SignaturePad;
using MineVik.DataModel.Core.Entities;
using MineVik.MineVik.ViewModels;
using MineVik.MobileShared;
using MineVik.MobileShared.Popups;
using MineVik.MobileShared.Views;
using Xamarin.Forms;
using ImageButton = MineVik.MobileShared.Views.ImageButton;

namespace MineVik.MineVik
{
	public class SignPage : PortraitContentPage
	{
		/// <summary>
		/// Kept as a field because SubmitQuestionnaire reads the drawing long after SetupLayout has
		/// built the pad.
		/// </summary>
		SignaturePadView sig_pad;

		public event EventHandler<EventArgs> ReturnToQuestionnairePage;
		public event EventHandler<EventArgs> ReturnToQuestionPage;

		public SignPage (QuestionViewModel vm)
		{
			Title = "Not Visible";

			BindingContext = vm;

			// Subscribed here and again in OnAppearing. The remove-then-add pattern there keeps
			// the count at one.
			vm.SubmittedQuestionnaire += OnSubmittedQuestionnaire;
			vm.EmployeeSigned += OnEmployeeSigned;
			// Attached as a lambda, so OnDisappearing cannot detach it; it stays subscribed for
			// the page's lifetime.
			vm.ErrorSubmittingQuestionnaire += (sender, e) =>
			{
				// Marshals the popup onto the main thread, whatever thread raised the event.
				Device.BeginInvokeOnMainThread (() => 
				{
					var notice_popup = new NotificationPopup
					{
						Title = MineVik.Resources.Strings.pu_title_notice,
						Message = MineVik.Resources.Strings.pu_squestionnaire_no_save,
					};

					notice_popup.Confirmed += (s3, e3) => 
					{
						PopupLayout.DismissLayout ();
						PopupLayout.EnableBackgroundGesture = true;
					};

					// Background dismissal is turned off so the notice closes only through its
					// confirm button, which turns it back on.
					PopupLayout.EnableBackgroundGesture = false;
					PopupLayout.ShowPopup (notice_popup);
				});
			};
			SetupLayout ();
		}

		void OnSubmittedQuestionnaire (object sender, EventArgs e)
		{
			// The modal is popped first and only then is ReturnToQuestionPage raised.
			// OnEmployeeSigned uses the opposite order.
			Device.BeginInvokeOnMainThread(async () =>
			{
				// When no modal page is open, nothing happens, and that includes raising no event.
				if(this.Navigation.ModalStack.Count > 0)
				{
					await this.Navigation.PopModalAsync();
					OnReturnToQuestionPage ();
				}
			});
		}

		void OnEmployeeSigned (object sender, EventArgs e)
		{
			Device.BeginInvokeOnMainThread(async () =>
			{
				if(this.Navigation.ModalStack.Count > 0)
				{
					OnReturnToQuestionnairePage();
					await this.Navigation.PopModalAsync();
				}
			});
		}

		protected override void OnAppearing ()
		{
			base.OnAppearing ();

			var vm = (QuestionViewModel)BindingContext;
			// Removing a handler that is not attached does nothing in C#. Remove-then-add
			// therefore leaves exactly one subscription, even though the constructor already
			// subscribed and the page can appear many times.
			vm.SubmittedQuestionnaire -= OnSubmittedQuestionnaire;
			vm.SubmittedQuestionnaire += OnSubmittedQuestionnaire;
			vm.EmployeeSigned -= OnEmployeeSigned;
			vm.EmployeeSigned += OnEmployeeSigned;

			// The signer wizard opens on every appearance, not just the first.
			SetupWizard ();
		}

		protected override void OnDisappearing ()
		{
			base.OnDisappearing ();

			var vm = (QuestionViewModel)BindingContext;
			vm.SubmittedQuestionnaire -= OnSubmittedQuestionnaire;
			vm.EmployeeSigned -= OnEmployeeSigned;
		}

		private void SetupWizard()
		{
			var wizard = new Wizard ();

			var vm = (QuestionViewModel)BindingContext;

			var choose_user = new ChooseUserPopup();

			choose_user.BindingContext = vm;
			choose_user.SetListViewHeight (250);
			// Picking a person records it through the view model and moves the wizard on; a
			// selection that is not an IRelationship is passed as null.
			choose_user.ItemSelected += (s, args) => 
			{
				vm.PersonSelectedCommand.Execute (args.Content as IRelationship);
				wizard.Next();
			};

			wizard.AddStep (choose_user);
			// Restores background dismissal, which was disabled while the wizard was shown.
			wizard.Completed += (sender, e) => 
			{
				PopupLayout.EnableBackgroundGesture = true;
				PopupLayout.DismissLayout ();
			};

			PopupLayout.EnableBackgroundGesture = false;
			PopupLayout.ShowPopup (wizard);
		}

		void SetupLayout ()
		{
			var choose_user_label = new Label () { Text = MineVik.Resources.Strings.signing_party, FontAttributes = FontAttributes.Bold, VerticalTextAlignment = TextAlignment.Center };
			choose_user_label.HorizontalOptions = LayoutOptions.Fill;

			var choose_user = new DropDownButton () { FontSize = 16, FontAttributes = FontAttributes.Bold };
			choose_user.HeightRequest = 35;
			choose_user.TextColor = Color.White;
			choose_user.BorderRadius = 4;
			choose_user.BackgroundColor = Color.FromHex (MineVik.Resources.Colors.primary);
			// The button text follows the view model's PersonSelection, so each change of signer
			// updates it.
			choose_user.SetBinding (DropDownButton.TextProperty, "PersonSelection");
			choose_user.Clicked += PersonClicked;

			var choose_user_layout = new StackLayout () { Spacing = 5, HorizontalOptions = LayoutOptions.Fill, Children = { choose_user_label, choose_user } };

			var sig_label = new Label ();
			sig_label.SetBinding (Label.TextProperty, "SignInstructions");

			var note_button = new ImageButton ();
			note_button.HeightRequest = 45;
			note_button.WidthRequest = 45;
			note_button.ImageDimension = 30;
			note_button.CornerRadius = 5;
			note_button.ButtonColor = Color.FromHex(MineVik.Resources.Colors.primary);
			note_button.HorizontalOptions = LayoutOptions.CenterAndExpand;
			note_button.SetBinding (ImageButton.ImageProperty, "NoteButton");
			note_button.Clicked += NoteBtnClicked;

			var date_label = new Label () { Text = MineVik.Resources.Strings.date, FontAttributes = FontAttributes.Bold, VerticalTextAlignment = TextAlignment.Center };
			// The date is formatted once, when the layout is built, using the app locale's short
			// date pattern.
			var date_value_label = new Label () { Text = Program.DateNow.ToString(App.Locale.DateTimeFormat.ShortDatePattern), VerticalTextAlignment = TextAlignment.Center };

			var date_value = new StackLayout () { Spacing = 5, Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.CenterAndExpand, Children = { date_label, date_value_label } };

			var sig_options = new StackLayout () { Orientation = StackOrientation.Horizontal, Children = { note_button, date_value} };

			sig_pad = new SignaturePadView();
			sig_pad.HeightRequest = 120;
			sig_pad.BackgroundColor = Color.White;
			sig_pad.ClearTextColor = Color.Red;
			sig_pad.PromptText = "X";
			sig_pad.ClearText = MineVik.Resources.Strings.sign_clear;
			sig_pad.CaptionText = MineVik.Resources.Strings.sign_caption;
			sig_pad.PromptTextColor = Color.Black;
			sig_pad.SignatureLineColor = Color.Black;
			sig_pad.StrokeColor = Color.Black;
			sig_pad.StrokeWidth = 3;
			sig_pad.HorizontalOptions = LayoutOptions.Fill;

			var h_ok = new Button () { Text = MineVik.Resources.Strings.btn_submit, FontSize = 16 };
			h_ok.WidthRequest = 80;
			h_ok.HeightRequest = Device.OnPlatform<int>(35, 40, 0);
			h_ok.TextColor = Color.White;
			h_ok.FontAttributes = FontAttributes.Bold;
			h_ok.BorderRadius = Device.OnPlatform<int>(5, 15, 0);
			h_ok.BackgroundColor = Color.FromHex (MineVik.Resources.Colors.primary);
			h_ok.Clicked += SubmitQuestionnaire;

			var v_cancel = new Button () { Text = MineVik.Resources.Strings.btn_cancel, FontSize = 16 };
			v_cancel.WidthRequest = 80;
			v_cancel.HeightRequest = Device.OnPlatform<int>(35, 40, 0);
			v_cancel.TextColor = Color.White;
			v_cancel.FontAttributes = FontAttributes.Bold;
			v_cancel.BorderRadius = Device.OnPlatform<int>(5, 15, 0);
			v_cancel.BackgroundColor = Color.FromHex (MineVik.Resources.Colors.primary);
			// Cancel only closes the modal; no signature or submission is sent.
			v_cancel.Clicked += (object sender, EventArgs e) => { Navigation.PopModalAsync (); };

			var layout_btns = new StackLayout () { Orientation = StackOrientation.Horizontal, Children = {h_ok, v_cancel }, HorizontalOptions = LayoutOptions.Center };

			var question_layout = new StackLayout { Padding = (Thickness)15, Children = { choose_user_layout, sig_label, sig_options} };
			var card = new Card () { Content = question_layout };

			var layout = new StackLayout { Spacing = 10, Padding = new Thickness (10, 20, 10, 10), Children = { card, sig_pad, layout_btns } };

			// The whole layout goes inside the inherited ActivityIndicator container, which then
			// becomes the page content.
			ActivityIndicator.Content = layout;
			ActivityIndicator.VerticalOptions = LayoutOptions.FillAndExpand;

			Content = ActivityIndicator;
		}

		/// <summary>
		/// Patient mode asks for confirmation before submitting. Every other mode submits at once.
		/// </summary>
		void SubmitQuestionnaire (object sender, EventArgs e)
		{
			QuestionViewModel vm = (QuestionViewModel)BindingContext;


			if (vm.Mode == QuestionnaireMode.Patient)
			{
				var confirm = new ConfirmPopup
				{
					Title = MineVik.Resources.Strings.confirm,
					Message = MineVik.Resources.Strings.submit_confirm,
				};

				confirm.Confirmed += (s, args) =>
				{
					// The drawing is captured when the user confirms, not when Submit was tapped,
					// so strokes added while the popup is open are included.
					var sig_image = sig_pad.GetImage(ImageFormatType.Jpg);
					MemoryStream m_stream = new MemoryStream();
					// The pad's stream is copied into a MemoryStream so that ToArray can hand
					// plain bytes to the view model.
					sig_image.CopyTo(m_stream);
					vm.SubmitQuestionnaire(m_stream.ToArray());

					PopupLayout.DismissLayout();
				};

				confirm.Cancelled +=  (s, args) =>
				{
					PopupLayout.DismissLayout();
				};

				PopupLayout.EnableBackgroundGesture = false;
				PopupLayout.ShowPopup(confirm);
			}
			else
			{
				var sig_image = sig_pad.GetImage(ImageFormatType.Jpg);
				MemoryStream m_stream = new MemoryStream();
				sig_image.CopyTo(m_stream);
				vm.SubmitQuestionnaire(m_stream.ToArray());
			}
				
		}

		void NoteBtnClicked (object sender, EventArgs e)
		{
			var vm = (QuestionViewModel)BindingContext;

			var note_popup = new QuestionnaireNotePopup (vm.NoteText);
			note_popup.BindingContext = vm;
			// The popup's text goes to NoteChangedCommand; the popup is dismissed afterwards.
			note_popup.Closed += (s, args) => 
			{
				vm.NoteChangedCommand.Execute ((string)args.Content);
				PopupLayout.DismissLayout ();
			};

			PopupLayout.ShowPopup (note_popup);
		}

		/// <summary>
		/// Unlike the wizard shown on appearing, this chooser leaves background dismissal as it is
		/// and closes as soon as a person is picked.
		/// </summary>
		void PersonClicked (object sender, EventArgs e)
		{
			var vm = (QuestionViewModel)BindingContext;

			var choose_user = new ChooseUserPopup();

			choose_user.BindingContext = vm;
			choose_user.ItemSelected += (s, args) => 
			{
				vm.PersonSelectedCommand.Execute (args.Content as IRelationship);
				PopupLayout.DismissLayout ();
			};
			PopupLayout.ShowPopup (choose_user);
		}

		/// <summary>
		/// Raised only after the modal has been popped in OnSubmittedQuestionnaire.
		/// </summary>
		void OnReturnToQuestionPage()
		{
			if (ReturnToQuestionPage != null)
				ReturnToQuestionPage(this, EventArgs.Empty);
		}

		/// <summary>
		/// Raised before the modal is popped in OnEmployeeSigned.
		/// </summary>
		void OnReturnToQuestionnairePage()
		{
			if (ReturnToQuestionnairePage != null)
				ReturnToQuestionnairePage(this, EventArgs.Empty);
		}
	}
}
