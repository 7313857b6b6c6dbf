/*
 * Shows a question label above a date entry, prefilled from the first saved answer not marked
 * deleted. GetAnswers writes the entry's date back into the question's answer dictionary. It
 * creates the dictionary and a single answer only when a date is set. It then adds the question ID
 * and the dictionary to the inherited _Answers list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MineVik.DataModel.Questionnaire;
using Xamarin.Forms;

namespace MineVik.MineVik
{
    /// <summary>
    /// Questionnaire question answered with a date, picked in a date popup on the page's
    /// PopupLayout.
    /// </summary>
    public class LabelCalendarField : CardQuestion
    {
        readonly Question _Question;
        readonly DateEntry date_entry = new DateEntry { HorizontalOptions = LayoutOptions.Start };

        public PopupWrapper PopupLayout
        {
            get { return date_entry.PopupLayout; }
            set { date_entry.PopupLayout = value; }
        }

        public LabelCalendarField(Question question)
        {
            _Question = question;
            Required = _Question.Required;
            var saved = _Question.PatientAnswers == null ? null : _Question.PatientAnswers.Values.FirstOrDefault(a => !a.Deleted);
            if (saved != null)
                date_entry.Date = saved.ValueDate;
            SetCardLayout(new StackLayout { Spacing = 10, Padding = 15, Children = { label, date_entry } });
        }

        public override void DisableQuestion()
        {
            date_entry.IsEnabled = false;
        }

        public override List<Tuple<string, Dictionary<string, PatientAnswer>>> GetAnswers()
        {
            // A default DateTime means no date has been picked.
            bool has_date = date_entry.Date != default(DateTime);
            if (_Question.PatientAnswers == null)
            {
                if (!has_date)
                    return _Answers;
                _Question.PatientAnswers = new Dictionary<string, PatientAnswer>();
            }
            // This takes the first answer even if it is marked deleted, so clearing and then
            // picking a date again reuses the same answer.
            var answer = _Question.PatientAnswers.Values.FirstOrDefault();
            if (answer == null)
            {
                // A new answer gets a braced, upper-case GUID as its ID and is marked dirty.
                // AnswerID stays empty because no predefined answer is chosen.
                answer = new PatientAnswer { ID = "{" + Guid.NewGuid().ToString().ToUpper() + "}", AnswerID = string.Empty, QuestionID = _Question.ID, Dirty = true };
                _Question.PatientAnswers.Add(answer.ID, answer);
            }
            // Clearing keeps the answer but marks it deleted, as the text question does.
            answer.Deleted = !has_date;
            if (has_date)
                answer.ValueDate = date_entry.Date.Date;
            _Answers.Add(Tuple.Create(_Question.ID, _Question.PatientAnswers));
            return _Answers;
        }
    }
}
