/*
 * Presents a single-choice card question whose options are picked from a popup list, where an
 * option's text may contain "{}" blanks that become editors for free text. The constructor builds
 * the option list, a default entry plus one per answer with saved custom texts kept in each
 * option's Extra. It then restores the saved, non-deleted choice and its blank texts.
 * DropDownClicked opens the list through PopupLayout and, on a pick, updates _AnswerID and
 * rebuilds label_layout and editors through SetItemLabel. GetAnswers turns _AnswerID and the
 * editor texts into PatientAnswer and CustomAnswer records in _Question.PatientAnswers, flags the
 * other answers deleted, and appends the dictionary to _Answers.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using MineVik.MobileShared;
using MineVik.MobileShared.Views;
using System.Collections.ObjectModel;
using MineVik.DataModel.Questionnaire;
using System.Linq;


namespace MineVik.MineVik
{
    public class LabelDropDown : CardQuestion
    {
        /// <summary>
        /// Holds the text pieces and editors of the chosen answer; SetItemLabel rebuilds it and
        /// ClearItemLabel empties it.
        /// </summary>
        StackLayout label_layout;
        /// <summary>
        /// Editors for the blanks in the chosen answer text, in text order. Editor i supplies the
        /// custom answer with Index i in GetAnswers.
        /// </summary>
        List<Editor> editors;
        Question _Question;
        /// <summary>
        /// Selects which language version of each answer's text is shown.
        /// </summary>
        string _LanguageStyleID;
        /// <summary>
        /// ID of the chosen answer, or null when nothing is chosen or the default entry was picked.
        /// GetAnswers branches on it.
        /// </summary>
        string _AnswerID;

        DropDownButton drop_down;

        /// <summary>
        /// One-way bindable property holding the popup host. DropDownClicked uses it to show and
        /// dismiss the option list, so it must be set before the button is tapped.
        /// </summary>
        public static readonly BindableProperty PopupLayoutProperty = BindableProperty.Create(
           "PopupLayout", typeof(PopupWrapper), typeof(LabelDropDown), default(PopupWrapper), BindingMode.OneWay, propertyChanged: OnPopupLayoutChanged);

        public PopupWrapper PopupLayout
        {
            get { return (PopupWrapper)GetValue(PopupLayoutProperty); }
            set { SetValue(PopupLayoutProperty, value); }
        }

        static void OnPopupLayoutChanged(BindableObject obj, object oldValue, object newValue)
        {
            var view = obj as LabelDropDown;
            if (view != null)
                view.PopupLayout = (PopupWrapper)newValue;
        }

        /// <summary>
        /// Options shared with every popup. Index 0 is the default entry with an empty Key, the
        /// rest follow _Question.Answers in order, and Selected marks the current choice.
        /// </summary>
        ObservableCollection<OptionItem> titles;
        public LabelDropDown(Question question, string language_style_id)
        {
            _Question = question;
            Required = _Question.Required;
            _LanguageStyleID = language_style_id;
            editors = new List<Editor>();

            drop_down = new DropDownButton
            {
                Text = MineVik.Resources.Strings.btn_select,
                FontSize = 16,
                HeightRequest = 30,
                WidthRequest = 130,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.White,
                BorderRadius = 4,
                BackgroundColor = Color.FromHex(MineVik.Resources.Colors.primary),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
            };
            drop_down.Clicked += DropDownClicked;

            label_layout = new StackLayout();

            var layout = new StackLayout
            {
                Spacing = 5,
                Padding = 15,
                Children =
                {
                    label,
                    drop_down,
                    label_layout,
                },
            };

            titles = new ObservableCollection<OptionItem>();


            // The default entry starts selected and is deselected below if any saved, non-deleted
            // answer exists.
            titles.Add(new OptionItem
            {
                Title = MineVik.Resources.Strings.drop_down_default,
                Key = string.Empty,
                Selected = true
            });
            foreach (var answer in _Question.Answers)
            {
                var custom_answers = new List<string>();
                // Saved blank texts are collected in stored order, also for saved answers flagged
                // Deleted, and travel in the option's Extra.
                if (_Question.PatientAnswers != null && _Question.PatientAnswers.ContainsKey(answer.ID))
                {
                    if (_Question.PatientAnswers[answer.ID].PatientCustomAnswers != null && _Question.PatientAnswers[answer.ID].PatientCustomAnswers.Count > 0)
                    {
                        foreach(var custom in _Question.PatientAnswers[answer.ID].PatientCustomAnswers)
                        {
                            custom_answers.Add(custom.ValueStr);
                        }
                    }
                }

                // An option counts as chosen only if a saved answer exists for it and that answer
                // is not flagged Deleted.
                var selected = _Question.PatientAnswers != null && _Question.PatientAnswers.ContainsKey(answer.ID) && !_Question.PatientAnswers[answer.ID].Deleted;
                if (selected)
                {
                    titles[0].Selected = false;
                }
                titles.Add (new OptionItem 
                {
                    Title = answer.GetAnswerValue(_LanguageStyleID).ValueStr,
                    Key = answer.ID,
                    Selected = selected,
                    Extra = custom_answers
                });
            }

            //If there are any answers check if any were chosen
            if (_Question.PatientAnswers != null && _Question.PatientAnswers.Count > 0)
            {
                // Takes the first non-deleted saved answer in dictionary order. If every saved
                // answer is deleted, _AnswerID stays null and the loop below matches nothing.
                var patient_answer = _Question.PatientAnswers.Values.ToList().Find(
                    x => x.Deleted == false);
                if (patient_answer != null && !patient_answer.Deleted)
                {
                    _AnswerID = patient_answer.AnswerID;
                }
                foreach (var answer in _Question.Answers)
                {
                    if (string.Compare(answer.ID, _AnswerID) == 0)
                    {
                        if (answer.GetAnswerValue(_LanguageStyleID) != null)
                        {
                            // SetItemLabel must run first because it creates the editors that the
                            // saved texts are written into.
                            SetItemLabel(answer.GetAnswerValue(_LanguageStyleID).ValueStr);
                            var saved_custom_answers = new List<string>();
                            foreach (var title in titles)
                            {
                                if (title.Key == _AnswerID)
                                {
                                    saved_custom_answers = (List<string>)title.Extra;
                                }
                            }
                            for (var i = 0; i < saved_custom_answers.Count && i < editors.Count; i++)
                            {
                                // Saved blank texts beyond the number of "{}" editors in the
                                // current answer text are not shown.
                                editors[i].Text = saved_custom_answers[i];
                            }
                            // Stops at the first matching answer that has text in this language
                            // style.
                            break;
                        }
                    }
                }
            }

            SetCardLayout(layout);
        }

        /// <summary>
        /// Only the editors present now are disabled; with the button disabled, no new selection
        /// can rebuild them.
        /// </summary>
        public override void DisableQuestion()
        {
            drop_down.IsEnabled = false;
            foreach (var editor in editors)
            {
                editor.IsEnabled = false;
            }
        }

        /// <summary>
        /// Writes the current choice into _Question.PatientAnswers and appends (question ID, that
        /// dictionary) to _Answers. _Answers is not cleared here, so each call that adds anything
        /// adds one more tuple.
        /// </summary>
        public override List<Tuple<string, Dictionary<string, PatientAnswer>>> GetAnswers()
        {
            // Nothing is chosen: every saved answer is flagged Deleted and the dictionary is
            // reported. With no saved answers, nothing is added.
            if (_AnswerID == null)
            {
			    if (_Question.PatientAnswers != null && _Question.PatientAnswers.Keys.Count > 0)
			    {
				    foreach (var key in _Question.PatientAnswers.Keys.ToList())
				    {
					    _Question.PatientAnswers[key].Deleted = true;
				    }
				    _Answers.Add(new Tuple<string, Dictionary<string, PatientAnswer>>(
					    _Question.ID, _Question.PatientAnswers));
			    }
			    return _Answers;
			}

            if (_Question.PatientAnswers == null)
            {
                _Question.PatientAnswers = new Dictionary<string, PatientAnswer>();
            }

            // All other saved answers are flagged Deleted, so at most one answer of this question
            // stays active.
            foreach (var key in _Question.PatientAnswers.Keys.Where(x => x != _AnswerID).ToList())
            {
                _Question.PatientAnswers[key].Deleted = true;
            }
            PatientAnswer answer;
            // Records are keyed by answer ID. A new one gets a braced upper-case GUID and is
            // marked Dirty and not yet in the database.
            if (!_Question.PatientAnswers.ContainsKey(_AnswerID))
            {
                //Create Patient Answer
                answer = new PatientAnswer();
                answer.ID = "{" + Guid.NewGuid().ToString().ToUpper() + "}";
                answer.AnswerID = _AnswerID;
                answer.QuestionID = _Question.ID;
				answer.Deleted = false;
				answer.Dirty = true;
                answer.ExistsInDatabase = false;
                _Question.PatientAnswers.Add(_AnswerID, answer);
            }
            else
            {
                // A previously saved record for this option is reused and undeleted rather than
                // replaced.
                answer = _Question.PatientAnswers[_AnswerID];
                answer.Deleted = false;
            }
            // One text per editor, in editor order. Options without blanks yield no texts and skip
            // the block below.
            var custom_answers = new List<string>();
            //Load custom answers
            for (var i = 0; i < editors.Count; i++)
            {
                custom_answers.Add(editors[i].Text);
            }

            if (custom_answers.Count > 0)
            {
                // With no saved blank texts, one CustomAnswer is created per editor, with Index
                // equal to its position.
                if (answer.PatientCustomAnswers == null)
                {
                    answer.PatientCustomAnswers = new List<CustomAnswer>();
                    for (var i = 0; i < custom_answers.Count; i++)
                    {
                        CustomAnswer custom_answer = new CustomAnswer
                        {
                            ID = "{" + Guid.NewGuid().ToString().ToUpper() + "}",
                            AnswerID = _AnswerID,
                            PatientAnswerID = answer.ID,
                            Index = i,
                            ValueStr = custom_answers[i],
                            ExistsInDatabase = false,
                        };
                        answer.PatientCustomAnswers.Add(custom_answer);
                    }
                }
                else
                {
                    // Saved texts are updated by position and extra editors append new ones. E.g.
                    // 1 saved text and 3 editors update index 0 and add indexes 1 and 2, while 3
                    // saved texts and 2 editors leave the third unchanged.
                    for (var i = 0; i < custom_answers.Count; i++)
                    {
                        if (i < answer.PatientCustomAnswers.Count)
                        {
                            var existing_custom_answer = answer.PatientCustomAnswers[i];
                            existing_custom_answer.ValueStr = custom_answers[i];
                            existing_custom_answer.Dirty = true;
                        }
                        else 
                        {
                            CustomAnswer custom_answer = new CustomAnswer
                            {
                                ID = "{" + Guid.NewGuid().ToString().ToUpper() + "}",
                                AnswerID = _AnswerID,
                                PatientAnswerID = answer.ID,
                                Index = i,
                                ValueStr = custom_answers[i],
                                ExistsInDatabase = false,
                            };
                            answer.PatientCustomAnswers.Add(custom_answer);
                        }
                    }
                }

            }

            // The whole dictionary, deleted entries included, is reported for the question.
            _Answers.Add(new Tuple<string, Dictionary<string, PatientAnswer>>(
                _Question.ID, _Question.PatientAnswers));
            return _Answers;

        }

        void DropDownClicked(object sender, EventArgs args)
        {
            // A new popup is built on each tap, sharing the titles collection so its Selected
            // flags persist between taps.
            var container = new QuestionDropDownPopup
            {
                ItemsSource = titles,
            };

            container.ItemSelected += (object s, ContentEventArgs e) =>
            {
                var item = (OptionItem)e.Content;
                // A real option needs both a non-default title and a non-empty Key. Anything else
                // is treated as the default entry and clears the choice.
                if (item.Title != MineVik.Resources.Strings.drop_down_default && item.Key != string.Empty)
                {
                    _AnswerID = item.Key;
                    // Old editors are dropped at once; the replacements are created when
                    // SetItemLabel runs on the main thread.
                    editors.Clear();
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        SetItemLabel(item.Title);
                    });
                }
                else
                {
                    //This is the defaul selection  ie 'Select from below'
                    _AnswerID = null;
                    editors.Clear();
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ClearItemLabel();
                    });
                }
                // Reference comparison leaves exactly the picked option marked Selected.
                foreach (var t in titles)
                {
                    if (t != item)
                    {
                        t.Selected = false;
                    }
                    else
                    {
                        t.Selected = true;
                    }
                }
                PopupLayout.DismissLayout();
            };

            // PopupLayout must be non-null here. The popup's PageSizeChanged follows the host's
            // size changes, and a handler is added on every tap.
            PopupLayout.SizeChanged += container.PageSizeChanged;
            PopupLayout.ShowPopup(container);
        }

        /// <summary>
        /// If Children.Clear throws, the children are first copied to a separate list and then
        /// removed one at a time, since removing while enumerating Children would break the
        /// enumeration. A failure there is swallowed, which can leave the layout partly filled.
        /// </summary>
        void ClearItemLabel()
        {
            try
            {
                label_layout.Children.Clear();
            }
            catch
            {
                try
                {
                    List<View> views = new List<View>();
                    foreach (var child in label_layout.Children)
                    {
                        views.Add(child);
                    }
                    foreach (var view in views)
                    {
                        label_layout.Children.Remove(view);
                    }
                }
                catch (Exception e) { }
            }
        }

        void SetItemLabel(string item)
        {
            string[] split_text = item.Split(separator, StringSplitOptions.None);
            //Remove anything that is added befor this
            ClearItemLabel();
            //Format text
            if (split_text.Length >= 2)
            {
                var text_label = new Label
                {
                    Text = split_text[0].Trim(),
                    FontSize = 14,
                    TextColor = Color.Black,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    LineBreakMode = LineBreakMode.WordWrap,
                };
                label_layout.Children.Add(text_label);
                var entry = new ExpandableBorderedEditor
                {
                };
                editors.Add(entry);
                label_layout.Children.Add(entry);
                for (var i = 1; i < split_text.Length; i++)
                {
                    // An empty piece adds neither a label nor an editor, so "a {}{} b" gets one
                    // editor for its two markers.
                    if (split_text[i] == "") continue;

                    var label = new Label
                    {
                        Text = split_text[i].Trim(),
                        FontSize = 14,
                        TextColor = Color.Black,
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        LineBreakMode = LineBreakMode.WordWrap,
                    };
                    text_label = label;
                    var layout = new StackLayout
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                            label
                        },
                    };

                    label_layout.Children.Add(layout);
                    // No editor follows the last piece, so "A {} B" ends with label "B" and has
                    // one editor.
                    if (i + 1 >= split_text.Length) continue;

                    entry = new ExpandableBorderedEditor
                    {

                    };
                    editors.Add(entry);
                    label_layout.Children.Add(entry);
                }
            }
            else
            {
                // Text without a marker becomes a single label with no editors, so GetAnswers
                // records no custom answers for it.
                var text_label = new Label
                {
                    Text = split_text[0].Trim(),
                    FontSize = 14,
                    TextColor = Color.Black,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    LineBreakMode = LineBreakMode.WordWrap,
                };
                label_layout.Children.Add(text_label);
            }

        }

        /// <summary>
        /// The blank marker that SetItemLabel splits on.
        /// </summary>
        private static string[] separator = { "{}", };

    }
}
