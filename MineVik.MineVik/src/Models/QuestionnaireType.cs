/*
 * Defines a closed set of three questionnaire list groups, each carrying its header text from the
 * resource strings.
 */
namespace MineVik.MineVik.Models
{
    public sealed class QuestionnaireType
    {
        private readonly string name;

        public static readonly QuestionnaireType PartiallyCompleted =
            new QuestionnaireType(1, Resources.Strings.q_listheader_part_completed);
        public static readonly QuestionnaireType NewQuestionnaires =
            new QuestionnaireType(2, Resources.Strings.q_listheader_new);
        public static readonly QuestionnaireType Completed =
            new QuestionnaireType(3, Resources.Strings.q_listheader_completed);

        /// <summary>
        /// Private, so the three static fields are the only instances, and they compare by
        /// reference.
        /// </summary>
        private QuestionnaireType(int value, string name)
        {
            this.name = name;
        }

        /// <summary>
        /// Returns the header text that was captured when the type was initialised.
        /// </summary>
        public override string ToString()
        {
            return name;
        }


    }
}
