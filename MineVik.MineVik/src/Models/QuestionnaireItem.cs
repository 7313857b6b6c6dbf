/*
 * Describes one questionnaire row with its group type, detail text that raises change
 * notification, identifier fields and a selection flag.
 */
using System;
using MineVik.MobileShared.Models;

namespace MineVik.MineVik.Models
{
    public class QuestionnaireItem : BaseItem
    {
        public QuestionnaireType Type { get; set; }

        /// <summary>
        /// A null Type yields the NewQuestionnaires header text, so untyped items report the same
        /// text as new ones.
        /// </summary>
        public string TypeSort => Type == null ? QuestionnaireType.NewQuestionnaires.ToString() : Type.ToString();

        private string detail;
        public string Detail {
            get { return detail; }
            set
            {
                // Setting an equal string skips OnPropertyChanged.
                if (detail != value)
                {
                    detail = value;
                    OnPropertyChanged("Detail");
                }
            }
        }

        public string QuestionnaireID;
        public string PatientQuestionnaireID;

        public bool OptionSelected = false;
    }
}
