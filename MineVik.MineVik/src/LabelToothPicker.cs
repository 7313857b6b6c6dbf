/*
 * Shows a question label over 32 numbered toggle buttons. The chosen numbers are kept in a sorted
 * set, filled at start from the comma-separated text of the first saved, not-deleted answer. Each
 * click toggles one number and repaints its button. GetAnswers joins the set back into text on a
 * single answer and marks that answer deleted when the set is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MineVik.DataModel.Questionnaire;
using Xamarin.Forms;

namespace MineVik.MineVik
{
    /// <summary>
    /// Questionnaire question answered by tapping teeth 1 to 32 (universal numbering); the answer
    /// holds the chosen numbers separated by commas.
    /// </summary>
    public class LabelToothPicker : CardQuestion
    {
        readonly Question _Question;
        readonly SortedSet<int> teeth = new SortedSet<int>();
        readonly List<Button> buttons = new List<Button>();

        public LabelToothPicker(Question question)
        {
            _Question = question;
            Required = _Question.Required;
            var saved = _Question.PatientAnswers == null ? null : _Question.PatientAnswers.Values.FirstOrDefault(a => !a.Deleted);
            if (saved != null && !string.IsNullOrEmpty(saved.ValueStr))
                foreach (var part in saved.ValueStr.Split(','))
                {
                    int n;
                    // Parts that do not parse as integers are dropped, and repeated numbers
                    // collapse into one entry of the set.
                    if (int.TryParse(part, out n))
                        teeth.Add(n);
                }

            var grid = new WrapLayout { Spacing = 4 };
            for (int n = 1; n <= 32; n++)
            {
                // This copy is needed because a for-loop variable is shared by all iterations.
                // Without it, every click handler would see 33.
                int tooth = n;
                var button = new Button { Text = tooth.ToString(), FontSize = 10, Padding = 0, WidthRequest = 30, HeightRequest = 30 };
                Paint(button, teeth.Contains(tooth));
                button.Clicked += (s, e) =>
                {
                    // Remove returns false when the tooth was not chosen, and then the tooth is
                    // added, so one click toggles it.
                    if (!teeth.Remove(tooth))
                        teeth.Add(tooth);
                    Paint(button, teeth.Contains(tooth));
                };
                buttons.Add(button);
                grid.Children.Add(button);
            }
            SetCardLayout(new StackLayout { Spacing = 10, Padding = 15, Children = { label, grid } });
        }

        static void Paint(Button button, bool chosen)
        {
            button.BackgroundColor = chosen ? Color.FromHex(MineVik.Resources.Colors.primary) : Color.White;
            button.TextColor = chosen ? Color.White : Color.Black;
        }

        public override void DisableQuestion()
        {
            foreach (var button in buttons)
                button.IsEnabled = false;
        }

        public override List<Tuple<string, Dictionary<string, PatientAnswer>>> GetAnswers()
        {
            if (_Question.PatientAnswers == null)
            {
                if (teeth.Count == 0)
                    return _Answers;
                _Question.PatientAnswers = new Dictionary<string, PatientAnswer>();
            }
            // This reuses the first answer, deleted or not, so the question keeps one answer.
            var answer = _Question.PatientAnswers.Values.FirstOrDefault();
            if (answer == null)
            {
                answer = new PatientAnswer { ID = "{" + Guid.NewGuid().ToString().ToUpper() + "}", AnswerID = string.Empty, QuestionID = _Question.ID, Dirty = true };
                _Question.PatientAnswers.Add(answer.ID, answer);
            }
            answer.Deleted = teeth.Count == 0;
            if (teeth.Count > 0)
                answer.ValueStr = string.Join(",", teeth);
            _Answers.Add(Tuple.Create(_Question.ID, _Question.PatientAnswers));
            return _Answers;
        }
    }
}
