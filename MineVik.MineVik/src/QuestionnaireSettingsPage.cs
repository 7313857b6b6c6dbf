/*
 * Builds a settings table for the questionnaire with one general section holding two toggle cells.
 * Each cell starts from the value read through a Program getter and, when tapped, writes its
 * Toggle back through the matching Program setter, so the page keeps no settings state of its own.
 */
using MineVik.MineVik.ViewModels;
using MineVik.MobileShared.Views;
using Xamarin.Forms;
using Strings = MineVik.MineVik.Resources.Strings;

namespace MineVik.MineVik
{
	public class QuestionnaireSettingsPage : BaseContentPage
	{
		QuestionnaireViewModel vm;


		public QuestionnaireSettingsPage(QuestionnaireViewModel v)
		{
			Title = Strings.title_settings;
			vm = v;


			SetupLayout();

		}


		public void SetupLayout()
		{
			// HasUnevenRows lets each row take its own height, since these cells carry a
			// description under the title.
			var root = new TableView()
			{
				Intent = TableIntent.Settings,
				HasUnevenRows = true
			};

			var table = new TableRoot();

			root.Root = table;

			var general_section = new TableSection(Strings.ts_general);
			table.Add(general_section);

			var toggle_exit_cell = new DetailSettingsToggleTableCell()
			{
				Title = Strings.questionnaire_exit_home_cell_title,
				Description = Strings.questionnaire_exit_home_cell_desc,
				Toggle = Program.GetQuestionnaireExitToHomeSetting()
			};

			general_section.Add(toggle_exit_cell);

			// The handler saves whatever Toggle holds when CellTapped is raised, so the stored
			// setting follows the cell's value.
			toggle_exit_cell.CellTapped += (object sender, global::MineVik.MobileShared.ContentEventArgs e) => {

				Program.SetQuestionnaireExitToHomeSetting(toggle_exit_cell.Toggle);
			};

			var toggle_skip_cell = new DetailSettingsToggleTableCell()
			{
				Title = Strings.questionnaire_faster_nav_cell_title,
				Description = Strings.questionnaire_faster_nav_cell_desc,
				Toggle = Program.GetQuestionnaireSkipToUnansweredSetting()
			};

			general_section.Add(toggle_skip_cell);

			toggle_skip_cell.CellTapped += (object sender, global::MineVik.MobileShared.ContentEventArgs e) => {

				Program.SetQuestionnaireSkipToUnansweredSetting(toggle_skip_cell.Toggle);
			};

			Content = root;
		}

	}
}
