/*
 * Shows a questionnaire one page of questions at a time and collects the patient's answers. The
 * view model decides which questions are current and raises AddQuestions, and the page rebuilds
 * one card control per question into a scrolling stack. Each navigation, save or sign button
 * gathers the answers from every card in Controls through GetAnswers and passes the combined list
 * to the matching view-model command. Other view-model events drive progress, the result of the
 * required-questions check (signature page or error popup), save success or failure, and close or
 * back requests. Each exit path pops the page first and then raises ReturnToQuestionnairePage.
 */
using MineVik.MobileShared;
using MineVik.MobileShared.Popups;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;
using MineVik.DataModel.Core.Entities;
using MineVik.DataModel.Questionnaire;
using MineVik.MineVik.ViewModels;
using MineVik.MineVik.Resources;
using MineVik.MobileShared.Views;
using ImageButton = MineVik.MobileShared.Views.ImageButton;

namespace MineVik.MineVik
{
    public class QuestionPage : BaseContentPage
    {
        /// <summary>
        /// Raised only through OnReturnToQuestionnairePage, after the page has been popped; its
        /// Content is a Tuple&lt;int, bool&gt; of the current mode and true.
        /// </summary>
        public event EventHandler<ContentEventArgs> ReturnToQuestionnairePage;

        /// <summary>
        /// Vertical stack inside question_scroll that holds the current cards; it is emptied and
        /// refilled each time AddQuestions fires.
        /// </summary>
        private StackLayout question_layout;
        /// <summary>
        /// The question list from the most recent AddQuestions event, in the order the cards were
        /// built.
        /// </summary>
        private List<Question> Questions;
        /// <summary>
        /// Cards for the current questions, kept in build order. Every button handler reads answers
        /// from this list, so it must match what is on screen.
        /// </summary>
        private List<CardQuestion> Controls;
        /// <summary>
        /// Passed to GetQuestionValue for every card's text, and to the list and dropdown cards so
        /// their choices use the same language style.
        /// </summary>
        private string LanguageStyleID;

        /// <summary>
        /// Created in SetupLayout. It is both bound to ProgressRatio and set directly by the
        /// UpdateProgress handler.
        /// </summary>
        private CustomProgressBar _ProgressBar;

        private ScrollView question_scroll;

        /// <summary>
        /// Also the page's BindingContext, so the string bindings in SetupLayout resolve against
        /// its properties.
        /// </summary>
        private QuestionViewModel vm;

        /// <summary>
        /// Set when either sign button starts a submit and cleared at the end of the
        /// RequiredQuestionsDialog handler, so repeated taps are ignored until the view model
        /// reports the required-questions result.
        /// </summary>
        private bool submit_disabled;

        /// <summary>
        /// Every argument except language_style_id goes straight to the view model; the page keeps
        /// only the language style for rendering question text.
        /// </summary>
        public QuestionPage(Questionnaire ques, string language_style_id, 
            double num_questions, List<IRelationship> persons, List<IRelationship> employees, int mode, string patientName)
        {
            // The navigation bar is hidden, so this title is never shown; the header card and info
            // row take its place.
            Title = "Not Visible";
            HideNavBar = true;

            LanguageStyleID = language_style_id;
            Controls = new List<CardQuestion>();
            question_layout = new StackLayout { BackgroundColor = Color.Transparent, Orientation = StackOrientation.Vertical };
            // Padding puts 10 units of space above the first card, below the header card.
            question_scroll = new ScrollView
            {
                Content = question_layout,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0, 10, 0, 0)
            };
            // Created before any handler is attached. ShowFirstQuestions is called only after
            // every handler below is in place.
            vm = new QuestionViewModel(ques, num_questions, persons, employees, mode, patientName);

            BindingContext = vm;

            // e.Content must be a boxed double; the unboxing cast throws for any other type.
            vm.UpdateProgress += (sender, e) =>
            {
                _ProgressBar.Progress = (double)(e.Content);
            };

            // e.Content is a boxed bool. True opens the signature page; false shows the
            // required-questions error popup.
            vm.RequiredQuestionsDialog += async (sender, e) =>
            {
                // let user go to signature page
                if ((bool)(e.Content))
                {
                    // The sign page gets the same view model, so signing works on the answers
                    // already collected here.
                    SignPage sp = await BuildPage<SignPage>(new object[] { vm });
                    // After signing, the view model is refreshed and a thank-you popup is shown;
                    // confirming it leaves for the passcode page with false instead of returning
                    // to the questionnaire list.
                    sp.ReturnToQuestionPage += (s, args)=>
                    {
                        Device.BeginInvokeOnMainThread (()=>{
                            vm.SignedRefresh ();
                            // show thank you message and dismiss app after okay
                            NotificationPopup np = new NotificationPopup () {
                                Title = Strings.pu_title_thank_you,
                                Message = Strings.msg_save_questionaire
                            };
                            np.Confirmed += (s2, args2) => {
                                PopupLayout.DismissLayout ();
                                NavigateToPage (Navigation, typeof(QuestionnairePasscodePage), new object[] { false });
                            };
                            // Background gestures are turned off while the popup is shown, so its
                            // Confirmed handler is the path that dismisses it.
                            PopupLayout.EnableBackgroundGesture = false;
                            PopupLayout.ShowPopup (np);
                        });
                    };
                    // The sign page asking to go back to the list is handled like a save: pop this
                    // page, then report the mode with true.
                    sp.ReturnToQuestionnairePage += (s, args) =>
                    {
						Device.BeginInvokeOnMainThread(async () =>
						{
							await Navigation.PopAsync();
							var objs = new Tuple<int,bool>(vm.Mode, true);
							OnReturnToQuestionnairePage(objs);
						});
                    };

					// The hamburger menu is closed both before and after the modal push, so it
					// stays hidden once the sign page is on top.
					Device.BeginInvokeOnMainThread(async () =>
					{
						HamburgerMenu.mdp.IsPresented = false;
						await Navigation.PushModalAsyncSingle(sp, true);
						HamburgerMenu.mdp.IsPresented = false;
					});
                }
                else
                {
                    // The required-questions popup only dismisses itself on confirm; the user
                    // stays on the current questions.
                    PopupLayout.EnableBackgroundGesture = false;
                    NotificationPopup np = new NotificationPopup () 
					{
						Title = Strings.pu_title_required, 
						Message = Strings.questionnaire_submit_req_error 
					};
					np.Confirmed += (s, args) => { PopupLayout.DismissLayout();
					};
                    PopupLayout.ShowPopup (np);
                }

                // Runs in both branches. In the true branch it runs after BuildPage completes,
                // while the navigation itself is still queued on the main thread.
                submit_disabled = false;
            };

            // A successful save leaves the page the same way the cancel path does: pop first, then
            // raise the return event with the mode and true.
            vm.SavedQuestionnaire += (sender, e) =>
			{
				Device.BeginInvokeOnMainThread(async () =>
				{
					await Navigation.PopAsync();
					var objs = new Tuple<int, bool>(vm.Mode, true);
					OnReturnToQuestionnairePage(objs);
				});
			};

			// The failure popup keeps the user on the page and turns background gestures back on
			// once it is confirmed.
			vm.ErrorSavingQuestionnaire += (sender, e) =>
			{
                Device.BeginInvokeOnMainThread(() =>
                {
                    NotificationPopup np = new NotificationPopup () {
                        Title = Strings.pu_title_notice,
                        Message = Strings.pu_squestionnaire_no_save
                    };
                    np.Confirmed += (s3, e3) => {
                        PopupLayout.DismissLayout ();
                        PopupLayout.EnableBackgroundGesture = true;
                    };

                    PopupLayout.EnableBackgroundGesture = false;
                    PopupLayout.ShowPopup (np);
                });
			};

            // e.Content must be a List<Question>. Controls and the visible children are cleared
            // right away, then one card is built per question.
            vm.AddQuestions += (sender, e) =>
            {
                Questions = (List<Question>)(e.Content);

                Controls.Clear();
                question_layout.Children.Clear();

                foreach (var q in Questions)
                {
                    // Bold and Italic combine. For example, Bold and Italic give Bold | Italic,
                    // Italic alone gives Italic, and neither gives None.
                    FontAttributes fa = FontAttributes.None;
                    if (q.Bold)
                    { fa = FontAttributes.Bold; }

                    if (q.Italic)
                    {
                        if (fa != FontAttributes.None)
                        {
                            fa |= FontAttributes.Italic;
                        }
                        else
                        {
                            fa = FontAttributes.Italic;
                        }
                    }
                    // Underline is the only text decoration applied; without it the value stays
                    // None.
                    TextDecorations td = TextDecorations.None;
                    if (q.Underline)
                    {
                        td = TextDecorations.Underline;
                    }

                    // create new questions based off of q.ControlType
                    if (q.ControlType == eQuestionnaireControlType.Label)
                    {
                        // Alignment is matched case-insensitively through ToUpper. For example,
                        // "center" gives Center and "Right" gives End; any other value, including
                        // "left", gives Start.
                        TextAlignment txt_align = TextAlignment.Start;
                        if (q.TextJustification.ToUpper() == "CENTER")
                            txt_align = TextAlignment.Center;
                        else if (q.TextJustification.ToUpper() == "RIGHT")
                            txt_align = TextAlignment.End;

                        // Label cards are the only ones that take a font color and alignment. They
                        // are never highlighted or disabled, but they are still added to Controls
                        // and asked for answers.
                        LabelQuestion Label = new LabelQuestion()
                        {
                            Question = q.GetQuestionValue(LanguageStyleID).ValueStr,
                            QuestionAttributes = fa,
                            QuestionColor = Utilities.ColorFromRGB(q.FontColor),
                            QuestionTextAlignment = txt_align,
                            QuestionTextDecoration = td
                        };
                        // Controls is filled synchronously, but the visual add is queued on the
                        // main thread, so the list is complete when the handler returns even if
                        // the screen is not yet.
                        Controls.Add(Label);
                        // put add to layout on the UI thread
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            question_layout.Children.Add(Label);
                        });
                    }
                    else if (q.ControlType == eQuestionnaireControlType.TextBox)
                    {
                        // The text box gets the Disable flag in its constructor and also has
                        // DisableQuestion called when the flag is set.
                        LabelTextBox Control = new LabelTextBox(q, vm.Disable)
                        {
                            Question = q.GetQuestionValue(LanguageStyleID).ValueStr,
                            QuestionAttributes = fa,
                            QuestionTextDecoration = td
                        };
                        // Cards that the view model marks through HighlightCard get a yellow
                        // background. This check is repeated for every answerable card type.
                        if (vm.HighlightCard(q))
                        {
                            Control.BackgroundColor = Color.Yellow;
                        }
                        if (vm.Disable)
                        {
                            Control.DisableQuestion();
                        }
                        Controls.Add(Control);
                        // put add to layout on the UI thread
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            question_layout.Children.Add(Control);
                        });
                    }
                    else if (q.ControlType == eQuestionnaireControlType.RadioButton)
                    {
                        // Radio-button questions become a single-select list built from the
                        // question and the language style.
                        LabelSingleSelectList Control = new LabelSingleSelectList(q, LanguageStyleID)
                        {
                            Question = q.GetQuestionValue(LanguageStyleID).ValueStr,
                            QuestionAttributes = fa,
                            QuestionTextDecoration = td
                        };
                        if (vm.HighlightCard(q))
                        {
                            Control.BackgroundColor = Color.Yellow;
                        }
                        if (vm.Disable)
                        {
                            Control.DisableQuestion();
                        }
                        Controls.Add(Control);
                        // put add to layout on the UI thread
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            question_layout.Children.Add(Control);
                        });
                    }
                    else if (q.ControlType == eQuestionnaireControlType.CheckedListBox)
                    {
                        // Checked-list-box questions become a multi-select list, so one card can
                        // return several selected answers.
                        LabelMultiSelectList Control = new LabelMultiSelectList(q, LanguageStyleID)
                        {
                            Question = q.GetQuestionValue(LanguageStyleID).ValueStr,
                            QuestionAttributes = fa,
                            QuestionTextDecoration = td
                        };
                        if (vm.HighlightCard(q))
                        {
                            Control.BackgroundColor = Color.Yellow;
                        }
                        if (vm.Disable)
                        {
                            Control.DisableQuestion();
                        }
                        Controls.Add(Control);
                        // put add to layout on the UI thread
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            question_layout.Children.Add(Control);
                        });

                    }
                    else if (q.ControlType == eQuestionnaireControlType.ComboBox)
                    {
                        // Combo-box questions become a dropdown card.
                        LabelDropDown Control = new LabelDropDown(q, LanguageStyleID)
                        {
                            Question = q.GetQuestionValue(LanguageStyleID).ValueStr,
                            QuestionAttributes = fa,
                            QuestionTextDecoration = td
                        };
                        if (vm.HighlightCard(q))
                        {
                            Control.BackgroundColor = Color.Yellow;
                        }
                        if (vm.Disable)
                        {
                            Control.DisableQuestion();
                        }
                        Controls.Add(Control);
                        // The dropdown gets the page's PopupLayout, as does the calendar field
                        // below; no other card type receives it.
                        Control.PopupLayout = PopupLayout;
                        // put add to layout on the UI thread
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            question_layout.Children.Add(Control);
                        });
                    }
                    else if (q.ControlType == eQuestionnaireControlType.DateValueCalendarControl ||
                             q.ControlType == eQuestionnaireControlType.DateValueTextBox)
                    {
                        // Both date control types share the same calendar field card.
                        LabelCalendarField Control = new LabelCalendarField(q)
                        {
                            Question = q.GetQuestionValue(LanguageStyleID).ValueStr,
                            QuestionAttributes = fa,
                            QuestionTextDecoration = td
                        };
                        if (vm.HighlightCard(q))
                        {
                            Control.BackgroundColor = Color.Yellow;
                        }
                        if (vm.Disable)
                        {
                            Control.DisableQuestion();
                        }
                        Controls.Add(Control);
                        Control.PopupLayout = PopupLayout;
                        // put add to layout on the UI thread
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            question_layout.Children.Add(Control);
                        });
                    }
                    else if (q.ControlType == eQuestionnaireControlType.ToothPicker)
                    {
                        // Tooth-picker questions get their own card, built from the question alone
                        // without the language style.
                        LabelToothPicker Control = new LabelToothPicker(q)
                        {
                            Question = q.GetQuestionValue(LanguageStyleID).ValueStr,
                            QuestionAttributes = fa,
                            QuestionTextDecoration = td
                        };
                        if (vm.HighlightCard(q))
                        {
                            Control.BackgroundColor = Color.Yellow;
                        }
                        if (vm.Disable)
                        {
                            Control.DisableQuestion();
                        }
                        Controls.Add(Control);
                        // put add to layout on the UI thread
                        Device.BeginInvokeOnMainThread(()=>{
                            question_layout.Children.Add(Control);
                        });
                    }
                }
                // Requests a relayout once the loop has queued all of its additions.
                question_layout.ForceLayout();
            };

            // A close request first dismisses any open popup. Only when no popup is active does it
            // start the cancel flow with its leave confirmation.
            vm.CloseQuestionnaire += (sender, e) =>
            {
                Device.BeginInvokeOnMainThread(()=>{
                    if (PopupLayout.IsPopupActive)
                    {
                        PopupLayout.DismissLayout();
                    }
                    else
                    {
                        CancelClicked();
                    }
                });
            };

            // Same popup-first rule as CloseQuestionnaire, but with no popup active it moves to
            // the previous questions, sending the current answers.
            vm.PrevQuestions += (sender, e) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (PopupLayout.IsPopupActive)
                    {
                        PopupLayout.DismissLayout();
                    }
                    else
                    {
                        PrevClicked();
                    }
                });
            };

            // Called after every handler is attached, so any events it raises are already handled.
            // SetupLayout runs afterwards.
            vm.ShowFirstQuestions();

            SetupLayout();
        }

        /// <summary>
        /// Each time the page appears, the hamburger menu is closed and its swipe gesture turned
        /// off.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
			HamburgerMenu.mdp.IsGestureEnabled = false;
			HamburgerMenu.mdp.IsPresented = false;
        }

        protected override bool OnBackButtonPressed()
        {
            // The view model decides what the hardware back button does; the page does not pop
            // itself here.
            vm.BackButtonPressedCommand.Execute(null);
            // return true to prevent app from going to back
            return true;
        }

        /// <summary>
        /// Builds the info row, header card, question scroll and navigation grid. Every SetBinding
        /// uses a property name on the view model set as BindingContext.
        /// </summary>
        private void SetupLayout()
        {
            Label instructions = new Label()
            {
                FontSize = 12
            };
            instructions.SetBinding(Label.TextProperty, "QuestionnaireInstructions");

            Label title = new Label()
            {
                FontSize = 18,
                FontAttributes = FontAttributes.Bold
            };
            title.SetBinding(Label.TextProperty, "QuestionnaireTitle");

            // The progress bar sits inside a padded ContentView so it keeps its own height within
            // the header stack.
            _ProgressBar = new CustomProgressBar()
            {
                ProgressColor = Color.FromHex(Colors.progress_bar_color),
                TrackColor = Color.FromHex(Colors.progress_bar_track_color),
                TrackHeight = 5
            };
            _ProgressBar.SetBinding(ProgressBar.ProgressProperty, "ProgressRatio");

            ContentView progress_content = new ContentView()
            {
                Content = _ProgressBar,
                Padding = new Thickness(0, 10, 0, 0)
            };

            StackLayout header = new StackLayout()
            {
                Spacing = 5,
                Padding = 15,
                Children =
                {
                    instructions, title, progress_content
                }
            };

            Card HeaderCard = new Card()
            {
                Padding = 0,
                Content = header
            };

            // Device.OnPlatform takes its values in iOS, Android, Windows Phone order, so this
            // button is 30 wide on iOS and 40 on Android.
            ImageButton prev = new ImageButton
            {
                Image = "prev_question.png",
                WidthRequest = Device.OnPlatform<int>(30, 40, 0),
                CornerRadius = 5,
                HorizontalOptions = LayoutOptions.Start
            };
            prev.SetBinding(ImageButton.IsVisibleProperty, "PrevVisible");
            prev.Clicked += (sender, e) =>
            {
                PrevClicked();
            };

            // Sends the current answers to ReqPrevQuestionCommand; its visibility comes from
            // ReqPrevVisible.
            ImageButton req_prev = new ImageButton
            {
                Image = "req_prev_question.png",
                WidthRequest = 40,
                CornerRadius = 5,
                HorizontalOptions = LayoutOptions.Start
            };
            req_prev.SetBinding(ImageButton.IsVisibleProperty, "ReqPrevVisible");
            req_prev.Clicked += (sender, e) =>
            {
                ReqPrevClicked();
            };

            // Phone version of the save button; the tablet uses the text button below. Both bind
            // to SaveVisible, and the grid places only one of them.
            ImageButton saveImage = new ImageButton
            {
                Image = "save_icon_new.png",
                ImageDimension = 20,
                WidthRequest = 50,
                CornerRadius = 5,
                HorizontalOptions = LayoutOptions.End
            };

			saveImage.SetBinding(ImageButton.IsVisibleProperty, "SaveVisible");

            // Same work as SaveClicked, written inline: collect answers from every card, then run
            // SaveQuestionnaireCommand.
            saveImage.Clicked += (sender, e) =>
                {
                    List<Tuple<string, Dictionary<string, PatientAnswer>>> replies = new List<Tuple<string, Dictionary<string, PatientAnswer>>>();

                    foreach (CardQuestion c in Controls)
                    {
                        replies.AddRange(c.GetAnswers());
                    }

                    vm.SaveQuestionnaireCommand.Execute(replies);
                };

            ExtendedButton save = new ExtendedButton
            {
                Text = Strings.btn_save,
                WidthRequest = 50,
                CornerRadius = 5,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.FromHex(Colors.primary),
                HorizontalOptions = LayoutOptions.End
            };

			save.SetBinding(ExtendedButton.IsVisibleProperty, "SaveVisible");

            save.Clicked += (sender, e) =>
            {
                SaveClicked();
            };

            // Phone version of the sign button; the tablet uses the text button below.
            ImageButton submitImage = new ImageButton
            {
                WidthRequest = 50,
                ImageDimension = 20,
                Image = "sign.png",
                CornerRadius = 5,
                HorizontalOptions = LayoutOptions.Start
            };
			submitImage.SetBinding(ExtendedButton.IsVisibleProperty, "SubmitVisible");

            // The submit_disabled check stops a second submit while one is already pending. The
            // flag is cleared only by the RequiredQuestionsDialog handler.
            submitImage.Clicked += (sender, e) =>
            {
                if (!submit_disabled)
                {
                    submit_disabled = true;
                    SignClicked();
                }
            };

            ExtendedButton submit = new ExtendedButton
            {
                Text = Strings.btn_sign,
                WidthRequest = 50,
                CornerRadius = 5,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.FromHex(Colors.primary),
                HorizontalOptions = LayoutOptions.End
            };
			submit.SetBinding(ExtendedButton.IsVisibleProperty, "SubmitVisible");

            submit.Clicked += (sender, e) =>
            {
                if (!submit_disabled)
                {
                    submit_disabled = true;
                    SignClicked();
                }
            };

            // Sends the current answers to ReqNextQuestionCommand; its visibility comes from
            // ReqNextVisible.
            ImageButton req_next = new ImageButton
            {
                Image = "req_next_question.png",
                WidthRequest = 40,
                CornerRadius = 5,
                HorizontalOptions = LayoutOptions.End
            };
            req_next.SetBinding(ImageButton.IsVisibleProperty, "ReqNextVisible");
            req_next.Clicked += (sender, e) =>
            {
                ReqNextClicked();
            };

            ImageButton next = new ImageButton
            {
                Image = "next_question.png",
                WidthRequest = Device.OnPlatform<int>(30, 40, 0),
                CornerRadius = 5,
                HorizontalOptions = LayoutOptions.End
            };
            next.SetBinding(ImageButton.IsVisibleProperty, "NextVisible");
            next.Clicked += (sender, e) =>
            {
                NextClicked();
            };

            // The cancel buttons have no visibility binding, so whichever one the grid places is
            // always shown.
            ImageButton cancel = new ImageButton
            {
                Image = "ic_clear.png",
                WidthRequest = Device.OnPlatform<int>(30, 40, 0),
                ImageDimension = 20,
                CornerRadius = 5,
                HorizontalOptions = LayoutOptions.End
            };
            cancel.Clicked += (sender, e) =>
            {
                CancelClicked();
            };

			ExtendedButton cancelButton = new ExtendedButton
			{
				Text = Strings.btn_cancel,
				WidthRequest = 50,
				CornerRadius = 5,
				TextColor = Color.White,
				FontAttributes = FontAttributes.Bold,
				BackgroundColor = Color.FromHex(Colors.primary),
				HorizontalOptions = LayoutOptions.End
			};
			cancelButton.Clicked += (sender, e) =>
			{
				CancelClicked();
			};

            // One row with seven columns: cancel, prev, req_prev, save, sign, req_next, next. On
            // Android the row is 45 high and the two middle columns are 1.5 star each, so the
            // stars total 5 + 3 = 8 and save gets 1.5 / 8, about 19% of the width.
            Grid nav_container =
            new Grid
            {
                ColumnSpacing = 0,				
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(Device.OnPlatform<int>(30, 45, 0), GridUnitType.Absolute) }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(Device.OnPlatform<double>(1.3,1.5,0.0), GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(Device.OnPlatform<double>(1.3,1.5,0.0), GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                }
            };

            // Tablets get the text buttons for cancel, save and sign; other idioms get the icon
            // buttons in the same columns.
            if (Device.Idiom == TargetIdiom.Tablet)
            {
                nav_container.Children.Add(cancelButton, 0, 0);
            }
            else
            {
                nav_container.Children.Add(cancel, 0, 0);
            }
            nav_container.Children.Add(prev, 1, 0);
            nav_container.Children.Add(req_prev, 2, 0);

            if (Device.Idiom == TargetIdiom.Tablet)
            {
                nav_container.Children.Add(save, 3, 0);
                nav_container.Children.Add(submit, 4, 0);
            }
            else
            {
                nav_container.Children.Add(saveImage, 3, 0);
                nav_container.Children.Add(submitImage, 4, 0);
            }

            nav_container.Children.Add(req_next, 5, 0);
            nav_container.Children.Add(next, 6, 0);

			// Shows the mode text and icon from ModeSelection and ModeIcon; tapping this area can
			// switch the mode.
			Label mode_txt = new Label()
			{ 
				FontAttributes=FontAttributes.Bold, 
				VerticalTextAlignment = TextAlignment.Center
			};
			mode_txt.SetBinding(Label.TextProperty, "ModeSelection");

			Image patIcon = new Image()
			{
				WidthRequest = 25,
                HeightRequest=25,
				HorizontalOptions = LayoutOptions.StartAndExpand
			};
			patIcon.SetBinding(Image.SourceProperty, "ModeIcon");

			StackLayout modeLayout = new StackLayout()
			{ 
				Spacing = 10, 
				Orientation = StackOrientation.Horizontal,
				Children =
				{
					patIcon, mode_txt
				}
			};

			var tapGesture = new TapGestureRecognizer();
			// Mode switching works only while both save and sign are visible. In Patient mode a
			// passcode page opened with true must fire Passed before ChangeModeCommand runs with
			// 1; in any other mode it switches straight to Patient.
			tapGesture.Tapped += async (sender, e) => {
				if (vm.SaveVisible && vm.SubmitVisible)
				{
					if (vm.Mode == QuestionnaireMode.Patient)
					{
						var passcodePage = await BuildPage<QuestionnairePasscodePage>(new object[] { true });
						passcodePage.Passed += (s, args) =>
						{
							vm.ChangeModeCommand.Execute(1);
						};
						await Navigation.PushAsync(passcodePage);
					}
					else
					{
						vm.ChangeModeCommand.Execute(QuestionnaireMode.Patient);
					}
				}
			};

			modeLayout.GestureRecognizers.Add(tapGesture);

			Image instr = new Image
			{ 
				BackgroundColor = Color.Transparent,
				Source = ImageSource.FromFile("ic_info_black.png"),
				WidthRequest = 25,
                HeightRequest=25,
				HorizontalOptions = LayoutOptions.End
			};

			// The info icon opens the help page modally, with no arguments.
			instr.GestureRecognizers.Add(new TapGestureRecognizer
			{ 
				Command = new Command(()=>
				{
					NavigateModalToPage(typeof(HamburgerHelpPage), new object[0]);
				})
			});

            // The patient name fills the space between the mode area and the info icon, and long
            // names are cut off at the end.
            Label patient_name_txt = new Label()
            {
                FontAttributes=FontAttributes.Bold,
				VerticalTextAlignment=TextAlignment.Center,
                LineBreakMode=LineBreakMode.TailTruncation,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            patient_name_txt.SetBinding(Label.TextProperty, "PatientName");

            StackLayout info_layout = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Children = {
                    modeLayout,
					patient_name_txt,
                    instr
                }
            };

            // use a stack layout so the progress bar isnt forced to take up space
            StackLayout parent_layout = new StackLayout()
            {
                Spacing = 5,
				Padding = new Thickness(10,Device.OnPlatform<int>(20,10,0),10,10),
                Children = { info_layout, HeaderCard, question_scroll, nav_container }
            };

            // for loading content after PopAsync
            ActivityIndicator.Content = parent_layout;
            // The page content is the shared ActivityIndicator wrapper, which holds the whole
            // layout.
            Content = ActivityIndicator;
        }

        /// <summary>
        /// Each card may add several entries through AddRange. Each entry pairs a string with a
        /// dictionary of PatientAnswer, and the combined list goes to NextQuestionCommand.
        /// </summary>
        private void NextClicked()
        {
            List<Tuple<string, Dictionary<string, PatientAnswer>>> replies = new List<Tuple<string, Dictionary<string, PatientAnswer>>>();

            foreach (CardQuestion c in Controls)
            {
                replies.AddRange(c.GetAnswers());
            }

            vm.NextQuestionCommand.Execute(replies);
        }

        /// <summary>
        /// Same collection as NextClicked, but the answers go to ReqNextQuestionCommand.
        /// </summary>
        private void ReqNextClicked()
        {
            List<Tuple<string, Dictionary<string, PatientAnswer>>> replies = new List<Tuple<string, Dictionary<string, PatientAnswer>>>();

            foreach (CardQuestion c in Controls)
            {
                replies.AddRange(c.GetAnswers());
            }

            vm.ReqNextQuestionCommand.Execute(replies);
        }

        /// <summary>
        /// Also reached from the PrevQuestions event when no popup is open, so going back always
        /// sends the current answers first.
        /// </summary>
        private void PrevClicked()
        {
            List<Tuple<string, Dictionary<string, PatientAnswer>>> replies = new List<Tuple<string, Dictionary<string, PatientAnswer>>>();

            foreach (CardQuestion c in Controls)
            {
                replies.AddRange(c.GetAnswers());
            }

            vm.PrevQuestionCommand.Execute(replies);
        }

        /// <summary>
        /// Same collection, but the answers go to ReqPrevQuestionCommand.
        /// </summary>
        private void ReqPrevClicked()
        {
            List<Tuple<string, Dictionary<string, PatientAnswer>>> replies = new List<Tuple<string, Dictionary<string, PatientAnswer>>>();

            foreach (CardQuestion c in Controls)
            {
                replies.AddRange(c.GetAnswers());
            }

            vm.ReqPrevQuestionCommand.Execute(replies);
        }

        /// <summary>
        /// Used by the tablet save button; the phone save icon repeats this logic inline.
        /// </summary>
        private void SaveClicked()
        {
            List<Tuple<string, Dictionary<string, PatientAnswer>>> replies = new List<Tuple<string, Dictionary<string, PatientAnswer>>>();

            foreach (CardQuestion c in Controls)
            {
                replies.AddRange(c.GetAnswers());
            }

            vm.SaveQuestionnaireCommand.Execute (replies);
        }

        /// <summary>
        /// Reached only through the two sign buttons, after they set submit_disabled. The view
        /// model's answer comes back through RequiredQuestionsDialog.
        /// </summary>
        private void SignClicked()
        {
            List<Tuple<string, Dictionary<string, PatientAnswer>>> replies = new List<Tuple<string, Dictionary<string, PatientAnswer>>>();

            foreach (CardQuestion c in Controls)
            {
                replies.AddRange(c.GetAnswers());
            }

            vm.SubmitQuestionnaireCommand.Execute(replies);
        }

        /// <summary>
        /// The mode tuple is captured before any popup is shown. When vm.Disable is false, leaving
        /// needs a confirmation; when it is true, the page pops at once.
        /// </summary>
        private async void CancelClicked()
        {
            var mode_refresh = new Tuple<int, bool>(vm.Mode, true);
            if (!vm.Disable)
            {
                ConfirmPopup q = new ConfirmPopup()
                {
                    Title = Strings.pu_title_squestionnaire_leave,
                    Message = Strings.msg_close_questionaire
                };
                // Confirming dismisses the popup before popping the page, and the return event
                // fires only after PopAsync finishes.
                q.Confirmed += async (s, args) =>
                {
                    PopupLayout.DismissLayout();
                    await Navigation.PopAsync();
                    OnReturnToQuestionnairePage(mode_refresh);
                };
                // Cancelling only closes the popup and leaves the answers on screen untouched.
                q.Cancelled += (s, args) =>
                {
                    PopupLayout.DismissLayout();
                };

                PopupLayout.EnableBackgroundGesture = false;
                PopupLayout.ShowPopup(q);
            }
            else
            {
                await Navigation.PopAsync();
                OnReturnToQuestionnairePage(mode_refresh);
            }
        }

        /// <summary>
        /// Every caller passes Tuple&lt;int, bool&gt;(vm.Mode, true) and calls this only after
        /// PopAsync completes. With no subscribers nothing is raised.
        /// </summary>
        private void OnReturnToQuestionnairePage(object mode)
        {
            if (ReturnToQuestionnairePage != null)
                ReturnToQuestionnairePage(this, new ContentEventArgs() { Content = mode });
        }
    }
}
