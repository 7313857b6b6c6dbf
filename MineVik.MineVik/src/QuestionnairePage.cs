/*
 * Sets up a questionnaire session: the user picks a patient, questionnaire, language style,
 * timepoint, mode and questions per page, then loads the questionnaire. Every control binds to the
 * one QuestionnaireViewModel made in the constructor. The view model's LoadedData event starts a
 * one-time wizard of picker popups. Its LoadedQuestionnaire event builds a QuestionPage and pushes
 * it, and when that page reports back, the view model is refreshed. The drop-down buttons open the
 * same popups singly and run the same view model commands as the wizard steps.
 */
using System;
using Xamarin.Forms;
using MineVik.MobileShared;
using MineVik.MobileShared.Views;
using MineVik.DataModel.Core.Images;
using MineVik.DataModel.Questionnaire;
using MineVik.MineVik.Models;
using MineVik.MineVik.ViewModels;

namespace MineVik.MineVik
{
	public class QuestionnairePage : BaseContentPage
	{
		/// <summary>
		/// The same instance is assigned to BindingContext, so the handlers that cast
		/// BindingContext back to QuestionnaireViewModel reach this object.
		/// </summary>
		QuestionnaireViewModel vm;

		/// <summary>
		/// Makes the search bar's focus handler pop the page at most once for each page instance.
		/// </summary>
		bool patient_changed;
		/// <summary>
		/// Makes SetupWizard a no-op after its first run, so a later LoadedData event does not show
		/// the wizard again.
		/// </summary>
		bool _showed_wizard = false;

		BorderedSearchBar patient_search;

		public QuestionnairePage( string patient_id, string patient_name )
		{
			Title = MineVik.Resources.Strings.title_questionnaire;

			patient_changed = false;
			vm = new QuestionnaireViewModel( patient_id, patient_name );
			vm.LoadedData += ( object sender, EventArgs e ) =>
			{
				SetupWizard( );
			};
			vm.LoadedQuestionnaire += async ( object sender, ContentEventArgs e ) =>
			{
				Questionnaire content = (Questionnaire)e.Content;

				// BuildPage receives the argument array by position, so the order of these values
				// must stay in step with what QuestionPage is built from.
				var page  = await BuildPage<QuestionPage>( new object[] 
				{ 
					content,
					vm.LanguageStyleID,
					vm.NumQuestions,
					vm.Persons,
					vm.Employees,
					vm.Mode,
					vm.PatientName
				} );

				page.ReturnToQuestionnairePage += ( object s, ContentEventArgs args ) =>
				{
					// Runs the navigation and the refresh on the UI thread, whichever thread
					// raises the event.
					Device.BeginInvokeOnMainThread( ( ) =>
					{
						// The content must be a Tuple<int, bool>, or the cast throws. Item1 is
						// compared with QuestionnaireMode.Patient, and Item2 is handed to the
						// refresh command.
						var tup = (Tuple<int, bool>)args.Content;

						if (tup.Item1 == QuestionnaireMode.Patient)
						{
							// In patient mode the passcode page is pushed with false before the
							// view model refreshes. In other modes only the refresh runs.
							NavigateToPage(Navigation, typeof(QuestionnairePasscodePage), new object[] { false });
						}

						vm.RefreshQuestionnairePageCommand.Execute(tup.Item2);
					});
				};

				Device.BeginInvokeOnMainThread( async ( ) =>
				{
					await Navigation.PushAsyncSingle( page, true );
					// The busy flag is cleared only after the push has finished, so the indicator
					// covers the whole build-and-navigate step.
					vm.IsContentBusy = false;
				});
			};

			BindingContext = vm;
			SetupToast( );
			SetupLayout( );
		}

		// Helpers
		void SetupWizard( )
		{
			if (_showed_wizard)
			{
				return;
			}
			var wizard = new Wizard( );

			var quest_popup =
				new ChooseQuestionnairePopup
				{
					BindingContext = vm,
				};

			var lang_popup =
				new ChooseLanguageStylePopup
				{
					BindingContext = vm,
				};

			// Only tablets get a fixed 500 width, and phones keep the wizard's default sizing.
			if (Device.Idiom == TargetIdiom.Tablet)
			{
				wizard.WidthRequest = 500;
			}

			quest_popup.SetListViewHeight(225);
			// Choosing the NewQuestionnaires type appends a timepoint step at this point. The
			// language step was already added, so that run goes questionnaire, language, timepoint
			// (three steps); other types finish after two steps.
			quest_popup.ItemSelected += ( object s, ContentEventArgs args ) =>
			{
				QuestionnaireItem item = (QuestionnaireItem)args.Content;

				// The command runs before the wizard advances, so the view model holds the choice
				// before the next popup binds to it.
				vm.QuestionnaireOptionSelectedCommand.Execute(item);

				if (item.Type == QuestionnaireType.NewQuestionnaires)
				{
					var timepoint_popup =
						new ChooseTimepointPopup
						{
							BindingContext = vm,
						};

					timepoint_popup.SetListViewHeight(225);
					timepoint_popup.ItemSelected += ( object obj, ContentEventArgs eventArgs ) =>
					{
						vm.TimepointOptionSelectedCommand.Execute((ITimepoint)eventArgs.Content);
						wizard.Next( );
					};

					wizard.AddStep(timepoint_popup);
				}

				wizard.Next( );
			};

            lang_popup.SetListViewHeight(225);
			lang_popup.ItemSelected += ( object s, ContentEventArgs args ) =>
			{
				vm.LanguageStyleOptionSelectedCommand.Execute((LanguageStyle)args.Content);
				wizard.Next( );
			};

			wizard.AddStep(quest_popup);
			wizard.AddStep(lang_popup);

			// Completion re-enables the background gesture, dismisses the popup and scrolls the
			// content to its end so the load button comes into view. The scroll is not awaited.
			wizard.Completed += ( object sender, EventArgs e ) =>
			{
				PopupLayout.EnableBackgroundGesture = true;
				PopupLayout.DismissLayout( );

				_scroll_layout.ScrollToAsync(_content_layout, ScrollToPosition.End, true);
			};

			// With the background gesture off, a tap outside the wizard does not close it, and
			// OnBackButtonPressed also swallows the back button until Completed turns the gesture
			// back on.
			PopupLayout.EnableBackgroundGesture = false;
			Device.BeginInvokeOnMainThread( ( ) =>
			{
				PopupLayout.ShowPopup(wizard);
			});

			// The flag is set as soon as the popup is queued, not when it is shown.
			_showed_wizard = true;
		}

		ScrollView _scroll_layout;
		StackLayout _content_layout;
		void SetupLayout( )
		{
			patient_search =
				new BorderedSearchBar
				{
					Placeholder = MineVik.Resources.Strings.ph_search_patients,
					GlassType = GlassType.Opaque,
				};
			// The two-way binding writes typed text straight into the view model's PatientName.
			patient_search.SetBinding( BorderedSearchBar.TextProperty, "PatientName", BindingMode.TwoWay );

			// Focusing the search bar pops this page off the navigation stack instead of letting
			// the user edit the name here. patient_changed stops a second focus from popping
			// again.
			patient_search.Focused += async ( object s, FocusEventArgs e ) =>
			{
				if (Navigation.NavigationStack.Count > 0 && !patient_changed)
				{
					patient_changed = true;
					await Navigation.PopAsync( );
				}
			};

			var patient_layout =
				new StackLayout
				{
					Spacing = 5,
					Children =
					{
						new Label
						{
							Text = MineVik.Resources.Strings.q_header_patient,
							FontSize = 18,
							FontAttributes = FontAttributes.Bold,
						},

						patient_search,
					},
				};

			var questionnaire_button =
				new DropDownButton
				{
					HeightRequest = 30,
					FontSize = 16,
					FontAttributes = FontAttributes.Bold,
					TextColor = Color.White,
					BorderRadius = 4,
					BackgroundColor = Color.FromHex(MineVik.Resources.Colors.primary),
					HorizontalOptions = LayoutOptions.FillAndExpand,
				};
			// The button's text, opacity and enabled state all come from the view model, so it
			// greys out and locks when the view model says so.
			questionnaire_button.SetBinding( DropDownButton.TextProperty, "QuestionnaireSelection" );
			questionnaire_button.SetBinding( VisualElement.OpacityProperty, "QuestionnaireOpacity" );
			questionnaire_button.SetBinding( VisualElement.IsEnabledProperty, "QuestionnaireEnabled" );
			questionnaire_button.Clicked += QuestionnaireClicked;

			var questionnaire_layout =
				new StackLayout
				{
					Spacing = 5,
					Children =
					{
						new Label
						{
							Text = MineVik.Resources.Strings.q_header_questionnaire,
							FontSize = 18,
							FontAttributes = FontAttributes.Bold,
						},

						questionnaire_button,
					},
				};

			var language_button =
				new DropDownButton
				{
					HeightRequest = 30,
					FontSize = 16,
					FontAttributes = FontAttributes.Bold,
					TextColor = Color.White,
					BorderRadius = 4,
					BackgroundColor = Color.FromHex(MineVik.Resources.Colors.primary),
					HorizontalOptions = LayoutOptions.Fill,
				};
			language_button.SetBinding( DropDownButton.TextProperty, "LanguageSelection" );
			language_button.Clicked += LanguageStyleClicked;

			var language_layout =
				new StackLayout
				{
					Spacing = 5,
					Children =
					{
						new Label
						{
							Text = MineVik.Resources.Strings.q_header_language_style,
							FontSize = 18,
							FontAttributes = FontAttributes.Bold,
						},

						language_button,
					},
				};

			var timepoint_button =
				new DropDownButton
				{
					HeightRequest = 30,
					FontSize = 16,
					FontAttributes = FontAttributes.Bold,
					TextColor = Color.White,
					BorderRadius = 4,
					BackgroundColor = Color.FromHex(MineVik.Resources.Colors.primary),
					HorizontalOptions = LayoutOptions.Fill,
				};
			timepoint_button.SetBinding( DropDownButton.TextProperty, "TimepointSelection" );
			timepoint_button.SetBinding( VisualElement.OpacityProperty, "TimepointOpacity" );
			timepoint_button.SetBinding( VisualElement.IsEnabledProperty, "TimepointEnabled" );
			timepoint_button.Clicked += TimepointClicked;

			var timepoint_layout =
				new StackLayout
				{
					Spacing = 5,
					Children =
					{
						new Label
						{
							Text = MineVik.Resources.Strings.q_header_timepoint,
							FontSize = 18,
							FontAttributes = FontAttributes.Bold,
						},

						timepoint_button,
					},
				};

			// SelectedNum = 1 holds only until the binding to Mode takes its value from the view
			// model.
			var mode_list =
				new ModeRadioList
				{
					HorizontalOptions = LayoutOptions.CenterAndExpand,
					SelectedNum = 1,
				};
			mode_list.SetBinding( ModeRadioList.SelectedNumProperty, "Mode" );
			// Mode is assigned directly, and then SetModeCommand runs with the event args, not
			// with the int.
			mode_list.Clicked += ( object sender, ContentEventArgs e ) =>
			{
				var qvm = (QuestionnaireViewModel)BindingContext;
				qvm.Mode = (int)e.Content;
				qvm.SetModeCommand.Execute(e);
			};

			var mode_layout =
				new StackLayout
				{
					Spacing = 0,
					Children =
					{
						new Label
						{
							Text = MineVik.Resources.Strings.q_header_mode,
							FontSize = 18,
							FontAttributes = FontAttributes.Bold,
						},

						mode_list,
					},
				};

			var num_questions_list =
				new NumQuestionsRadioList
				{
					HorizontalOptions = LayoutOptions.CenterAndExpand,
					SelectedNum = 1,
				};
			num_questions_list.SetBinding( NumQuestionsRadioList.SelectedNumProperty, "NumQuestions" );
			// Follows the same pattern as the mode list: the property is set first, then the
			// command runs with the raw event args.
			num_questions_list.Clicked += ( object sender, ContentEventArgs e ) =>
			{
				var qvm = (QuestionnaireViewModel)BindingContext;
				qvm.NumQuestions = (int)e.Content;
				qvm.SetNumQuestionsCommand.Execute(e);
			};

			var num_questions_layout =
				new StackLayout
				{
					Spacing = 0,
					Children =
					{
						new Label
						{
							Text = MineVik.Resources.Strings.q_header_qs_per_page,
							FontSize = 18,
							FontAttributes = FontAttributes.Bold,
						},

						num_questions_list,
					},
				};

			// The corner radius varies by platform through Device.OnPlatform, with values in iOS,
			// Android, Windows Phone order (5, 6, 0).
			var load_button =
				new ExtendedButton
				{
					Text = MineVik.Resources.Strings.btn_load_questionnaire,
					TextColor = Color.White,
					FontSize = 20,
					FontAttributes = FontAttributes.Bold,
					CornerRadius = Device.OnPlatform<int>(5, 6, 0), 
					BackgroundColor = Color.FromHex(MineVik.Resources.Colors.primary),
				};
			// The view model decides when loading is allowed, and this binding shows it through
			// opacity and the enabled state.
			load_button.SetBinding( VisualElement.OpacityProperty, "LoadOpacity" );
			load_button.SetBinding( VisualElement.IsEnabledProperty, "LoadEnabled" );
			load_button.Clicked += LoadQuestionnaireClicked;

			var load_layout =
				new StackLayout
				{
					Padding = new Thickness(0, 0, 0, 10),
					Children =
					{
						load_button,
					},
				};

			var main_layout =
				new StackLayout
				{
					Spacing = 10,
					Padding = new Thickness(20, 10, 20, 10),
					Children =
					{
						patient_layout,
						questionnaire_layout,
						language_layout,
						timepoint_layout,
						mode_layout,
						num_questions_layout,
						load_layout,
					},				
				};

			var card_layout =
				new Card
				{
					CornerRadius = 0,
					Content = main_layout,
				};

			// Kept in fields because the wizard's Completed handler scrolls _scroll_layout to the
			// end of _content_layout.
			_content_layout =
				new StackLayout
				{
					Padding = new Thickness(10, 15, 10, 30),
					Children =
					{
						card_layout,
					},
				};

			_scroll_layout = new ScrollView
				{
					Content = _content_layout
				};

			// The scroll view sits inside the base page's ActivityIndicator, which becomes the
			// page content.
			ActivityIndicator.Content = _scroll_layout;
			Content = ActivityIndicator;
		}

		/// <summary>
		/// While the wizard has the background gesture disabled, returning true swallows the
		/// hardware back press. Otherwise the base behaviour applies.
		/// </summary>
		protected override bool OnBackButtonPressed( )
		{
			if (PopupLayout.EnableBackgroundGesture)
				return base.OnBackButtonPressed( );
			else
				return true;
		}

		// Events
		void QuestionnaireClicked( object sender, EventArgs e )
		{
			// Unlike a wizard step, a selection here closes the popup at once, after the view
			// model command runs.
			var quest_popup = new ChooseQuestionnairePopup( );
			var qvm = (QuestionnaireViewModel)BindingContext;
			quest_popup.BindingContext = qvm;

			quest_popup.ItemSelected += ( object s, ContentEventArgs args ) =>
			{
				qvm.QuestionnaireOptionSelectedCommand.Execute((QuestionnaireItem)args.Content);

				PopupLayout.DismissLayout( );
			};

			// The popup's PageSizeChanged handler is attached to PopupLayout.SizeChanged, so the
			// popup can react to layout size changes while it is shown.
			PopupLayout.SizeChanged += quest_popup.PageSizeChanged;
			PopupLayout.ShowPopup(quest_popup);
		}

		void LanguageStyleClicked( object sender, EventArgs e )
		{
			var lang_popup = new ChooseLanguageStylePopup( );
			var qvm = (QuestionnaireViewModel)BindingContext;
			lang_popup.BindingContext = qvm;

			lang_popup.ItemSelected += ( object s, ContentEventArgs args ) =>
			{
				qvm.LanguageStyleOptionSelectedCommand.Execute((LanguageStyle)args.Content);

				PopupLayout.DismissLayout( );
			};

			PopupLayout.SizeChanged += lang_popup.PageSizeChanged;
			PopupLayout.ShowPopup(lang_popup);
		}

		void TimepointClicked( object sender, EventArgs e )
		{
			var time_popup = new ChooseTimepointPopup( );
			var qvm = (QuestionnaireViewModel)BindingContext;
			time_popup.BindingContext = qvm;

			time_popup.ItemSelected += ( object s, ContentEventArgs args ) =>
			{
				// Applies the chosen timepoint through the same command the wizard's timepoint
				// step uses.
				qvm.TimepointOptionSelectedCommand.Execute((ITimepoint)args.Content);

				PopupLayout.DismissLayout( );
			};

			PopupLayout.SizeChanged += time_popup.PageSizeChanged;
			PopupLayout.ShowPopup(time_popup);
		}

		void LoadQuestionnaireClicked( object sender, EventArgs e )
		{
			var qvm = (QuestionnaireViewModel)BindingContext;

			// Loading happens in the view model; the resulting page arrives through the
			// LoadedQuestionnaire handler set up in the constructor.
			qvm.LoadQuestionnaireCommand.Execute(e);
		}

		protected override void OnAppearing( )
		{
			base.OnAppearing( );

			// Sets IsGestureEnabled to true each time the page appears, after the base handling.
			HamburgerMenu.mdp.IsGestureEnabled = true;
		}
	}
}
