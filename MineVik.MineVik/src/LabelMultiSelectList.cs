/*
 * Builds one check box per answer of the question, in Index order. A box starts ticked when a
 * saved, not-deleted patient answer exists under that answer's ID. In single mode, a box that
 * becomes ticked unticks all the others. GetAnswers maps the boxes back onto the question's answer
 * dictionary, keyed by answer ID, and adds the question ID and that dictionary to _Answers. It
 * creates no dictionary when nothing is ticked and none existed before.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MineVik.DataModel.Questionnaire;
using Xamarin.Forms;
using CheckBox = MineVik.MobileShared.Views.CheckBox;

namespace MineVik.MineVik
{
    /// <summary>
    /// Questionnaire question answered by ticking any of its answers. A patient answer is kept per
    /// answer ID; unticking marks it deleted rather than removing it.
    /// </summary>
    public class LabelMultiSelectList : CardQuestion
    {
        readonly Question _Question;
        readonly bool single;
        readonly Dictionary<string, CheckBox> boxes = new Dictionary<string, CheckBox>();

        public LabelMultiSelectList(Question question, string language_style_id) : this(question, language_style_id, false)
        {
        }

        /// <summary>
        /// single: at most one answer can be ticked (a radio list).
        /// </summary>
        protected LabelMultiSelectList(Question question, string language_style_id, bool single)
        {
            _Question = question;
            this.single = single;
            Required = _Question.Required;
            var layout = new StackLayout { Spacing = 5, Padding = 15, Children = { label } };
            foreach (var answer in _Question.Answers.OrderBy(a => a.Index))
            {
                // The tick handler below captures this ID so it can skip this box when unticking
                // the others.
                var id = answer.ID;
                var box = new CheckBox
                {
                    VerticalOptions = LayoutOptions.Center,
                    IsSelected = _Question.PatientAnswers != null && _Question.PatientAnswers.ContainsKey(id) && !_Question.PatientAnswers[id].Deleted
                };
                box.PropertyChanged += (s, e) =>
                {
                    // Only a box that becomes ticked clears the others, so unticking can leave no
                    // box ticked. Setting the others to false raises their own handlers, which do
                    // nothing for false.
                    if (e.PropertyName == "IsSelected" && this.single && box.IsSelected)
                        foreach (var other in boxes.Where(x => x.Key != id))
                            other.Value.IsSelected = false;
                };
                boxes[id] = box;
                // An answer with no value in this language style shows an empty label.
                var value = answer.GetAnswerValue(language_style_id);
                layout.Children.Add(new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children = { box, new Label { Text = value == null ? string.Empty : value.ValueStr, FontSize = 16, VerticalOptions = LayoutOptions.Center } }
                });
            }
            SetCardLayout(layout);
        }

        public override void DisableQuestion()
        {
            foreach (var box in boxes.Values)
                box.IsEnabled = false;
        }

        public override List<Tuple<string, Dictionary<string, PatientAnswer>>> GetAnswers()
        {
            if (_Question.PatientAnswers == null)
            {
                if (!boxes.Values.Any(b => b.IsSelected))
                    return _Answers;
                _Question.PatientAnswers = new Dictionary<string, PatientAnswer>();
            }
            foreach (var pair in boxes)
            {
                PatientAnswer answer;
                // Existing answers are kept and only switched between deleted and not deleted. An
                // unticked answer with no entry adds nothing.
                if (_Question.PatientAnswers.TryGetValue(pair.Key, out answer))
                    answer.Deleted = !pair.Value.IsSelected;
                else if (pair.Value.IsSelected)
                    _Question.PatientAnswers.Add(pair.Key, new PatientAnswer
                    {
                        ID = "{" + Guid.NewGuid().ToString().ToUpper() + "}",
                        AnswerID = pair.Key,
                        QuestionID = _Question.ID,
                        Dirty = true
                    });
            }
            _Answers.Add(Tuple.Create(_Question.ID, _Question.PatientAnswers));
            return _Answers;
        }
    }
}
