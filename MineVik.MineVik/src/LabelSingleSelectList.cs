using MineVik.DataModel.Questionnaire;

namespace MineVik.MineVik
{
    /// <summary>
    /// Questionnaire question answered by picking one of its answers.
    /// </summary>
    public class LabelSingleSelectList : LabelMultiSelectList
    {
        public LabelSingleSelectList(Question question, string language_style_id) : base(question, language_style_id, true)
        {
        }
    }
}
