using System;
using MineVik.Data.Core.Ocean;
using MineVik.DataModel.Questionnaire;

namespace MineVik.MineVik.ViewModels
{
    /// <summary>
    /// Patient search for filling in a questionnaire. When the server defines no questionnaire layouts
    /// NoQuestionnaires is raised, since a chosen patient would have nothing to fill in.
    /// </summary>
    public class SuperQPatientSearchViewModel : PatientSearchViewModel
    {
        public event EventHandler<EventArgs> NoQuestionnaires;

        public SuperQPatientSearchViewModel() : base()
        {
            Data.Questionnaire.DataFactory.GetQuestionnaireLayoutsAsync(Program.GetOcean(), LayoutsLoaded);
        }

        void LayoutsLoaded(IOceanAsyncResult<QuestionnaireLayouts> ar)
        {
            if ((ar == null || ar.Result == null || ar.Result.Layouts == null || ar.Result.Layouts.Count == 0) && NoQuestionnaires != null)
                NoQuestionnaires(this, EventArgs.Empty);
        }
    }
}
