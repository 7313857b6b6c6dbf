/*
 * Shows one free-text questionnaire question as a card, with label in a horizontal row above an
 * expandable editor, and turns the editor's text into a patient answer. The constructor fills the
 * editor from the first stored answer unless that answer is marked deleted. GetAnswers later
 * writes the editor's current text back into the question's PatientAnswers dictionary, creating
 * that first answer, updating it or flagging it as deleted. EditorText and PlaceHolder are
 * bindable properties whose change handlers copy each new value into the editor, so the editor
 * must exist before either is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;

using MineVik.DataModel.Questionnaire;
using MineVik.MobileShared.Views;

namespace MineVik.MineVik
{
	/// <summary>
	/// A LabelTextBox used by the Questionnaire.
	/// </summary>
	public class LabelTextBox : CardQuestion
	{
		/// <summary>
		/// Two-way bindable text. OnEditorTextChanged copies each change into the editor, so
		/// setting this property is how outside code fills the box. GetAnswers reads editor.Text
		/// directly, not this property.
		/// </summary>
		public static readonly BindableProperty EditorTextProperty = BindableProperty.Create(propertyName: "EditorText",
			returnType: typeof(string),
			declaringType: typeof(LabelTextBox),
			defaultValue: "",
			defaultBindingMode: BindingMode.TwoWay,
			propertyChanged: OnEditorTextChanged);

		public string EditorText
		{
			get { return (string)GetValue(EditorTextProperty); }
			set { SetValue(EditorTextProperty, value); }
		}

		public static readonly BindableProperty PlaceHolderProperty = BindableProperty.Create(propertyName: "PlaceHolder",
			returnType: typeof(string),
			declaringType: typeof(LabelTextBox),
			defaultValue: "",
			defaultBindingMode: BindingMode.TwoWay,
			propertyChanged: OnPlaceHolderChanged);

		public string PlaceHolder
		{
			get { return (string)GetValue(PlaceHolderProperty); }
			set { SetValue(PlaceHolderProperty, value); }
		}

		private Question _Question;
		private ExpandableBorderedEditor editor;

		/// <summary>
		/// Initializes a new instance of the <see cref="MineVik.MineVik.LabelTextBox"/> class.
		/// </summary>
		public LabelTextBox(Question question, bool disable)
		{
			_Question = question;
			Required = _Question.Required;

			var labelLayout = new StackLayout
			{
				Spacing = 10,
				Orientation = StackOrientation.Horizontal,
				Children = { label }
			};

			// Created before EditorText is assigned below, because OnEditorTextChanged writes to
			// editor when the value changes and would fail on a null editor if the order were
			// swapped.
			editor = new ExpandableBorderedEditor();

			var edit_text = "";
			
			if (_Question.PatientAnswers != null && _Question.PatientAnswers.Count > 0) 
			{
				// Only the first value in the dictionary's enumeration order is used, and a
				// deleted answer leaves the box empty.
				var answer = _Question.PatientAnswers.Values.ToList ()[0];
				if (!answer.Deleted)
					edit_text = answer.ValueStr;
			}

			EditorText = edit_text;

			var questionLayout = new StackLayout
			{
				Spacing = 5,
				Padding = 15,
				Children = { labelLayout, editor }
			};

			SetCardLayout(questionLayout);
		}

		/// <summary>
		/// Disables the question.
		/// </summary>
		public override void DisableQuestion()
		{
			editor.IsEnabled = false;
		}

		/// <summary>
		/// Gets the LabelTextBox answers.
		/// </summary>
		/// <returns>The answers.</returns>
		public override List<Tuple<string, Dictionary<string, PatientAnswer>>> GetAnswers()
		{
			// A question with no dictionary gets one only when there is text to save. With empty
			// text, _Answers is returned without a tuple being added.
			if (_Question.PatientAnswers == null) {
				if (!string.IsNullOrEmpty (editor.Text)) {
					_Question.PatientAnswers = new Dictionary<string, PatientAnswer> ();
				} else {
					return _Answers;
				}
			}

			// With an empty dictionary a new answer is created even when the text is empty. Its
			// key and ID are an uppercase GUID in braces, in the form
			// "{XXXXXXXX-XXXX-XXXX-XXXX-XXXXXXXXXXXX}", and it is flagged Dirty and not yet in the
			// database.
			if (_Question.PatientAnswers.Count == 0) 
			{
				PatientAnswer new_answer = new PatientAnswer ();
				new_answer.ID = "{" + System.Guid.NewGuid ().ToString ().ToUpper () + "}";
				new_answer.AnswerID = string.Empty;
				new_answer.QuestionID = _Question.ID;
				new_answer.Deleted = false;
				new_answer.Dirty = true;
				new_answer.ExistsInDatabase = false;
				new_answer.ValueStr = editor.Text;
				_Question.PatientAnswers.Add (new_answer.ID, new_answer);
			} 
			else
			{
				PatientAnswer answer = _Question.PatientAnswers.Values.ToList () [0];
				// Looks up the key that holds this same answer object, so the entry can be
				// reassigned under its existing key.
				string answer_key = _Question.PatientAnswers.Where (x => x.Value == answer).FirstOrDefault().Key;

				answer.QuestionID = _Question.ID;
				// Clearing the box marks the answer Deleted but keeps its old ValueStr. Typing
				// again clears the flag and stores the new text.
				if (string.IsNullOrEmpty (editor.Text)) {
					answer.Deleted = true;
				} else {
					answer.Deleted = false;
					answer.ValueStr = editor.Text;
				}

				_Question.PatientAnswers [answer_key] = answer;
			}

			// Each call appends one tuple of the question ID and the whole answer dictionary to
			// _Answers.
			_Answers.Add (Tuple.Create (_Question.ID, _Question.PatientAnswers));

			return _Answers;
		}

		/// <summary>
		/// Mirrors a new placeholder into the editor. Objects that are not a LabelTextBox are
		/// ignored.
		/// </summary>
		static void OnPlaceHolderChanged(BindableObject obj, object oldValue, object newValue)
		{
			var labelTextBox = obj as LabelTextBox;
			if (labelTextBox != null) {
				labelTextBox.PlaceHolder = (string)newValue;
				labelTextBox.editor.Placeholder = (string)newValue;
			}
		}

		static void OnEditorTextChanged(BindableObject obj, object oldValue, object newValue)
		{
			var labelTextBox = obj as LabelTextBox;
			if (labelTextBox != null) {
				labelTextBox.EditorText = (string)newValue;
				labelTextBox.editor.Text = (string)newValue;
			}
		}

	}
}
