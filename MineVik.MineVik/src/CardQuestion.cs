using System;
using Xamarin.Forms;
using System.Collections.Generic;
using MineVik.MobileShared.Views;
using MineVik.DataModel.Questionnaire;

namespace MineVik.MineVik
{
    /// <summary>
    /// Base for card-style questions. Derived questions build their layout with SetCardLayout and
    /// fill _Answers. Set Required before Question, and Question before the style properties, so
    /// that each step finds what it needs.
    /// </summary>
    public class CardQuestion : BaseQuestion
	{
		#region Properties

		///<summary>
		/// The question string.
		/// </summary>
		public static readonly BindableProperty QuestionProperty = BindableProperty.Create(propertyName: "Question", returnType: typeof(string), declaringType: typeof(CardQuestion), defaultValue: string.Empty, coerceValue: null, propertyChanged: OnQuestionChanged);

		/// <summary>
		/// The question string.
		/// </summary>
		public string Question
		{
			get { return (string)GetValue(QuestionProperty); }
			set { SetValue(QuestionProperty, value); }
		}

		///<summary>
		/// The question properties.
		/// </summary>
		public static new readonly BindableProperty QuestionAttributesProperty = BindableProperty.Create(propertyName: "QuestionAttributes", returnType: typeof(FontAttributes), declaringType: typeof(CardQuestion), defaultValue: FontAttributes.None, coerceValue: null, propertyChanged: OnQuestionAttributesChanged);

		/// <summary>
		/// The question properties.
		/// </summary>
		public FontAttributes QuestionAttributes
		{
			get { return (FontAttributes)GetValue(QuestionAttributesProperty); }
			set { SetValue(QuestionAttributesProperty, value); }
		}

		///<summary>
		/// The question's text color.
		/// </summary>
		public static readonly BindableProperty QuestionColorProperty = BindableProperty.Create(propertyName: "QuestionColor", returnType: typeof(Color), declaringType: typeof(CardQuestion), defaultValue: Color.Black, coerceValue: null, propertyChanged: OnQuestionColorChanged);

		/// <summary>
		/// The question's text color.
		/// </summary>
		public Color QuestionColor
		{
			get { return (Color)GetValue(QuestionColorProperty); }
			set { SetValue(QuestionColorProperty, value); }
		}

		///<summary>
		/// The text alignment of the question's text.
		/// </summary>
		public static readonly BindableProperty QuestionTextAlignmentProperty = BindableProperty.Create(propertyName: "QuestionTextAlignment", returnType: typeof(TextAlignment), declaringType: typeof(CardQuestion), defaultValue: TextAlignment.Start, coerceValue: null, propertyChanged: OnQuestionTextAlignmentChanged);

		/// <summary>
		/// The text alignment of the question's text.
		/// </summary>
		public TextAlignment QuestionTextAlignment
		{
			get { return (TextAlignment)GetValue(QuestionTextAlignmentProperty); }
			set { SetValue(QuestionTextAlignmentProperty, value); }
		}

		///<summary>
		/// The question's text decoration.
		/// </summary>
		public static readonly BindableProperty QuestionTextDecorationProperty = BindableProperty.Create(propertyName: "QuestionTextDecoration", returnType: typeof(TextDecorations), declaringType: typeof(CardQuestion), defaultValue: TextDecorations.None, coerceValue: null, propertyChanged: OnQuestionTextDecorationsChanged);

		/// <summary>
		/// The question's text decoration.
		/// </summary>
		public TextDecorations QuestionTextDecoration
		{
			get { return (TextDecorations)GetValue(QuestionTextDecorationProperty); }
			set { SetValue(QuestionTextDecorationProperty, value); }
		}

		/// <summary>
		/// If the question is required and cannot be skipped.  If a question is required, a red " *" is appended to the question prompt.
		/// </summary>
		public static new readonly BindableProperty RequiredProperty = BindableProperty.Create(propertyName: "Required", returnType: typeof(bool), declaringType: typeof(CardQuestion), defaultValue: false, coerceValue: null, propertyChanged: OnRequiredChanged);

		/// <summary>
		/// If the question is required and cannot be skipped.  If a question is required, a red " *" is appended to the question prompt.
		/// </summary>
		public bool Required
		{
			get { return (bool)GetValue(RequiredProperty); }
			set { SetValue(RequiredProperty, value); }
		}

		///<summary>
		///The corner radius of the card.
		/// </summary >
		public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(propertyName: "CornerRadius", returnType: typeof(int), declaringType: typeof(CardQuestion), defaultValue: 0, coerceValue: null, propertyChanged: OnCornerRadiusChanged);

		/// <summary >
		///The corner radius of the card.
		/// </summary >
		public int CornerRadius
		{
			get { return (int)GetValue(CornerRadiusProperty); }
			set { SetValue(CornerRadiusProperty, value); }
		}

		/// <summary >
		///The card's background color.
		/// </summary >
		public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(propertyName: "BackgroundColor", returnType: typeof(Color), declaringType: typeof(CardQuestion), defaultValue: Color.FromHex("#FAFAFA"), coerceValue: null, propertyChanged: OnBackgroundColorChanged);

		/// <summary >
		///The card's background color.
		/// </summary >
		public Color BackgroundColor
		{
			get { return (Color)GetValue(BackgroundColorProperty); }
			set { SetValue(BackgroundColorProperty, value); }
		}

		#endregion Properties

		private Card Card;

        #region Fields

        protected BaseLabel label;

        protected FormattedString formatted_text;

        /// <summary>
        /// Each entry pairs a string key with a dictionary of patient answers.
        /// </summary>
        protected List<Tuple<string, Dictionary<string, PatientAnswer>>> _Answers = new List<Tuple<string, Dictionary<string, PatientAnswer>>>();
        #endregion Fields

        #region Constructors
        public CardQuestion() : base()
        {
            this.formatted_text = new FormattedString();
            // The label is built from the current property values, which are the defaults at this
            // point. It is never added to the card here, so a derived layout has to include it for
            // the prompt to show.
            this.label = new BaseLabel
            {
                FontSize = 16,
                FontAttributes = QuestionAttributes,
                TextColor = QuestionColor,
                TextDecorations = QuestionTextDecoration
            };
            // Property-changed handlers do not run for default values, so the card takes the
            // current corner radius and background here. It must exist before any setter runs,
            // because OnBackgroundColorChanged uses it without a null check.
            Card = new Card() { CornerRadius = CornerRadius, BackgroundColor = BackgroundColor };
            this.Content = Card;

        }
        #endregion Constructors

        #region Methods
        /// <summary>
        /// Returns the list itself, so changes made by the caller show up in later calls.
        /// </summary>
        public virtual List<Tuple<string, Dictionary<string, PatientAnswer>>> GetAnswers()
        {
            return _Answers;
        }

        /// <summary>
        /// Does nothing by default; derived questions override it to stop input.
        /// </summary>
        public virtual void DisableQuestion()
        {

        }
        /// <summary>
        /// Replaces whatever the card showed before.
        /// </summary>
        protected void SetCardLayout(View layout)
        {
            Card.Content = layout;
        }
        #endregion Methods

        #region Event Handlers
        ///<summary>
        /// Handles the bindable property change event of the <see cref="CornerRadius"/>.
        /// </summary>
        private static void OnCornerRadiusChanged(BindableObject obj, object oldValue, object newValue)
        {
            var cardquestion = obj as CardQuestion;
            if (cardquestion != null)
            {
                // SetValue with an unchanged value does not raise propertyChanged again, so
                // writing the property inside its own handler does not recurse.
                cardquestion.CornerRadius = (int)newValue;
                if (cardquestion.Card != null)
                {
                    cardquestion.Card.CornerRadius = (int)newValue;
                }
            }
        }

        ///<summary>
        /// Handles the bindable property change event of the <see cref="BackgroundColor"/> property.
        /// </summary>
        private static void OnBackgroundColorChanged(BindableObject obj, object oldValue, object newValue)
        {
            var cardquestion = obj as CardQuestion;
            if (cardquestion != null)
            {
                // This is the inner card's colour, not the outer view's.
                cardquestion.Card.BackgroundColor = (Color)newValue;
            }
        }

        ///<summary>
        /// Handles the bindable property change event of the <see cref="Required"/> property.
        /// </summary>
        private static void OnRequiredChanged(BindableObject obj, object oldValue, object newValue)
        {
            var cardquestion = obj as CardQuestion;
            if (cardquestion != null)
            {
                cardquestion.Required = (bool)newValue;
            }
        }

        ///<summary>
        /// Handles the bindable property change event of the <see cref="Question"/> property.
        /// </summary>
        private static void OnQuestionChanged(BindableObject obj, object oldValue, object newValue)
		{
            var cardquestion = obj as CardQuestion;
            if (cardquestion != null)
            {
                cardquestion.Question = (string)newValue;
                // Spans are appended to the existing formatted text. The question text is the
                // first span, and the style handlers below write only to Spans[0].
                cardquestion.formatted_text.Spans.Add(new Span { Text = (string)newValue, ForegroundColor = Color.Black, FontSize = 16 });

                // Required is read only at this point. Changing Required later does not add or
                // remove the asterisk, so it has to be set before Question.
                if (cardquestion.Required)
                {
                    cardquestion.formatted_text.Spans.Add(new Span { Text = " *", ForegroundColor = Color.Red, FontSize = 16 });
                }
                // Until this runs, label.FormattedText is null. Style values set before Question
                // are stored but never reach a span.
                cardquestion.label.FormattedText = cardquestion.formatted_text;
            }

        }

		///<summary>
		/// Handles the bindable property change event of the <see cref="QuestionAttributes"/> property.
		/// </summary>
		private static void OnQuestionAttributesChanged(BindableObject obj, object oldValue, object newValue)
		{
            var cardquestion = obj as CardQuestion;
            if (cardquestion != null)
            {
                cardquestion.QuestionAttributes = (FontAttributes)newValue;

                // Only the Bold and Italic bits are kept. For example, Bold|Italic (3) gives Bold
                // (1) and then 1|2 = 3, while Italic alone gives 2.
                FontAttributes curAttribute = cardquestion.QuestionAttributes;
                FontAttributes newAttribute = default(FontAttributes);

                if ((curAttribute & FontAttributes.Bold) == FontAttributes.Bold)
                {
                    newAttribute = FontAttributes.Bold;
                }

                if ((curAttribute & FontAttributes.Italic) == FontAttributes.Italic)
                {
                    if (newAttribute != FontAttributes.None)
                    {
                        newAttribute |= FontAttributes.Italic;
                    }
                    else
                    {
                        newAttribute = FontAttributes.Italic;
                    }
                }

                // Only the question span is styled. The " *" span keeps its own red colour and
                // size.
                if (cardquestion.label.FormattedText != null)
                {
                    cardquestion.label.FormattedText.Spans[0].FontAttributes = newAttribute;
                }
            }

        
        }

		///<summary>
		/// Handles the bindable property change event of the <see cref="QuestionColor"/> property.
		/// </summary>
		private static void OnQuestionColorChanged(BindableObject obj, object oldValue, object newValue)
		{
            var cardquestion = obj as CardQuestion;
            if (cardquestion != null)
            {
                cardquestion.QuestionColor = (Color)newValue;
                if (cardquestion.label.FormattedText != null)
                {
                    cardquestion.label.FormattedText.Spans[0].ForegroundColor = (Color)newValue;
                }
            }
        }

		///<summary>
		/// Handles the bindable property change event of the <see cref="QuestionTextAlignment"/> property.
		/// </summary>
		private static void OnQuestionTextAlignmentChanged(BindableObject obj, object oldValue, object newValue)
		{
            var cardquestion = obj as CardQuestion;
            if (cardquestion != null)
            {
                cardquestion.QuestionTextAlignment = (TextAlignment)newValue;
                // Alignment is set on the label rather than a span, so it needs no null check and
                // applies even before a question is set.
                cardquestion.label.HorizontalTextAlignment = (TextAlignment)newValue;
            }
		}

		///<summary>
		/// Handles the bindable property change event of the <see cref="QuestionTextDecoration"/> property.
		/// </summary>
		private static void OnQuestionTextDecorationsChanged(BindableObject obj, object oldValue, object newValue)
		{
            var cardquestion = obj as CardQuestion;
            if (cardquestion != null)
            {
                cardquestion.QuestionTextDecoration = (TextDecorations)newValue;
                if (cardquestion.label.FormattedText != null)
                {
                    cardquestion.label.FormattedText.Spans[0].TextDecorations = (TextDecorations)newValue;
                }
            }
		}


	    #endregion Event Handlers
    }
}
