/*
 * Builds the light bar settings screen from a working copy of the settings, held as strings in a
 * dictionary keyed by LightBarSettings. Each cell takes its starting state from GetLightBarSetting
 * and writes taps back through SetLightBarSetting. Nothing reaches the view model until Save
 * passes the whole dictionary to vm.SetLightBarSettings and pops the page, so leaving any other
 * way drops the edits. The priority and minutes-remaining highlights are kept mutually exclusive.
 */
using MineVik.MineVik.Resources;
using MineVik.MineVik.ViewModels;
using MineVik.MobileShared.ViewTemplates;
using MineVik.MobileShared.Views;
using System.Collections.Generic;
using Xamarin.Forms;

namespace MineVik.MineVik
{

    public class LightBarSettingsPage : BaseContentPage
    {
        private LightBarViewModel vm;
        private Dictionary<LightBarSettings, string> settings;

        public LightBarSettingsPage(LightBarViewModel view_model)
        {
            Title = Strings.title_settings;
            vm = view_model;
            BindingContext = vm;
            // Building a new dictionary from the view model's settings keeps edits local to this
            // page until Save. Every LightBarSettings key read later must be present here, or
            // indexing throws KeyNotFoundException.
            settings = new Dictionary<LightBarSettings, string>(vm.GetLightBarSettings());

            // SetupLayout reads the settings dictionary for each checkbox's starting state, so it
            // must run after the dictionary is filled.
            SetupLayout();
        }

        private void SetupLayout()
        {
            var tableview = new TableView
            {
                Intent = TableIntent.Settings,
                HasUnevenRows = true
            };
            TableRoot root = new TableRoot();
            tableview.Root = root;

            // General Settings
            var general_section = new TableSection(Strings.ts_general);
            root.Add(general_section);

            // The shown selection comes from the view model's NumColumns through the page's
            // binding context. A click stores the chosen number only in the local dictionary;
            // choosing 3, for example, stores "3" under ColumnsDisplayed.
            var radio_cell = new LightBarColumnRadioViewCell();
            radio_cell.SetBinding(LightBarColumnRadioViewCell.SelectedNumProperty, "NumColumns");
            radio_cell.Clicked += (sender, e) =>
            {
                SetLightBarSetting(LightBarSettings.ColumnsDisplayed, (int)e.Content);
            };
            general_section.Add(radio_cell);

            var priority_highlight = new SettingsCheckboxViewCell
            {
                Title = Strings.lbl_lb_settings_show_priority,
                CheckBoxColor = Color.FromHex(Colors.primary),
                Checked = GetLightBarSetting(LightBarSettings.PriorityBackground),
            };
            general_section.Add(priority_highlight);

            var time_lapse_highlight = new SettingsCheckboxViewCell
            {
                Title = Strings.lbl_lb_settings_show_mins_remaining,
                CheckBoxColor = Color.FromHex(Colors.primary),
                Checked = GetLightBarSetting(LightBarSettings.MinutesRemainingBackground),
            };
            general_section.Add(time_lapse_highlight);

            // Priority and minutes-remaining backgrounds exclude each other. A tap stores this
            // cell's Checked state, and if the other cell is checked it is cleared both on screen
            // and in the dictionary.
            priority_highlight.CellTapped += (sender, e) =>
            {
                SetLightBarSetting(LightBarSettings.PriorityBackground, priority_highlight.Checked);
                if (time_lapse_highlight.Checked)
                {
                    time_lapse_highlight.Checked = false;
                    SetLightBarSetting(LightBarSettings.MinutesRemainingBackground, false);
                }
            };

            // Same rule as the priority handler, with the two cells' roles swapped.
            time_lapse_highlight.CellTapped += (sender, e) =>
            {
                SetLightBarSetting(LightBarSettings.MinutesRemainingBackground, time_lapse_highlight.Checked);
                if (priority_highlight.Checked)
                {
                    priority_highlight.Checked = false;
                    SetLightBarSetting(LightBarSettings.PriorityBackground, false);
                }
            };

            var appt_type_code = new SettingsCheckboxViewCell
            {
                Title = Strings.lbl_lb_settings_show_appt_type,
                CheckBoxColor = Color.FromHex(Colors.primary),
                Checked = GetLightBarSetting(LightBarSettings.ShowApptTypeCode),
            };
            appt_type_code.CellTapped += (sender, e) =>
            {
                SetLightBarSetting(LightBarSettings.ShowApptTypeCode, appt_type_code.Checked);
            };
            general_section.Add(appt_type_code);

            var appt_type_color = new SettingsCheckboxViewCell
            {
                Title = Strings.lbl_lb_settings_show_appt_color,
                CheckBoxColor = Color.FromHex(Colors.primary),
                Checked = GetLightBarSetting(LightBarSettings.ShowApptTypeColor),
            };
            appt_type_color.CellTapped += (sender, e) =>
            {
                SetLightBarSetting(LightBarSettings.ShowApptTypeColor, appt_type_color.Checked);
            };
            general_section.Add(appt_type_color);

            var patient_other_id = new SettingsCheckboxViewCell
            {
                Title = Strings.lbl_lb_settings_show_pat_id,
                CheckBoxColor = Color.FromHex(Colors.primary),
                Checked = GetLightBarSetting(LightBarSettings.ShowPatientID),
            };
            patient_other_id.CellTapped += (sender, e) =>
            {
                SetLightBarSetting(LightBarSettings.ShowPatientID, patient_other_id.Checked);
            };
            general_section.Add(patient_other_id);

            var patient_name = new SettingsCheckboxViewCell
            {
                Title = Strings.lbl_lb_settings_show_pat_name,
                CheckBoxColor = Color.FromHex(Colors.primary),
                Checked = GetLightBarSetting(LightBarSettings.ShowPatientName),
            };
            patient_name.CellTapped += (sender, e) =>
            {
                SetLightBarSetting(LightBarSettings.ShowPatientName, patient_name.Checked);
            };
            general_section.Add(patient_name);

            var assistant_initials = new SettingsCheckboxViewCell
            {
                Title = Strings.lbl_lb_settings_show_asst_inits,
                CheckBoxColor = Color.FromHex(Colors.primary),
                Checked = GetLightBarSetting(LightBarSettings.ShowAssistantInitials),
            };
            assistant_initials.CellTapped += (sender, e) =>
            {
                SetLightBarSetting(LightBarSettings.ShowAssistantInitials, assistant_initials.Checked);
            };
            general_section.Add(assistant_initials);

            var timers = new SettingsCheckboxViewCell
            {
                Title = Strings.lbl_lb_settings_show_timers,
                CheckBoxColor = Color.FromHex(Colors.primary),
                Checked = GetLightBarSetting(LightBarSettings.ShowTimers),
            };
            timers.CellTapped += (sender, e) =>
            {
                SetLightBarSetting(LightBarSettings.ShowTimers, timers.Checked);
            };
            general_section.Add(timers);

            // Create the Save button
            ExtendedButton save_btn = new ExtendedButton
            {
                Text = Strings.btn_save,
                TextColor = Color.White,
                FontSize = 20,
                Margin = 10,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.FromHex(Colors.primary),
                VerticalOptions = LayoutOptions.EndAndExpand,
                CornerRadius = 5
            };

            // Opacity and enabled state follow the view model's LoadOpacity and LoadEnabled, so
            // the button cannot save while LoadEnabled is false.
            save_btn.SetBinding(ExtendedButton.OpacityProperty, "LoadOpacity");
            save_btn.SetBinding(ExtendedButton.IsEnabledProperty, "LoadEnabled");

            save_btn.Clicked += SaveBtnClicked;

            var layout = new StackLayout
            {
                Spacing = 0,
                Children = {
                    tableview,
                    save_btn,
                }
            };

            Content = layout;
        }

        //Wrapper for indexing setting
        public bool GetLightBarSetting(LightBarSettings lbs)
        {
            // Values are stored as text. bool.Parse accepts "True" or "False" in any letter case
            // and throws FormatException for anything else, so calling this on ColumnsDisplayed,
            // which holds a number such as "3", throws.
            return bool.Parse(settings[lbs]);
        }

        //Wrapper to index for setting
        public void SetLightBarSetting(LightBarSettings lbs, bool value)
        {
            // bool.ToString writes "True" or "False", which GetLightBarSetting parses back.
            settings[lbs] = value.ToString();
        }

        /// <summary>
        /// Overload for the column count, which is stored as its decimal text.
        /// </summary>
        public void SetLightBarSetting(LightBarSettings lbs, int value)
        {
            settings[lbs] = value.ToString();
        }

        private async void SaveBtnClicked(object sender, System.EventArgs e)
        {
            // Every change made since the page opened is handed over in one call, and only then
            // does the page pop back.
            vm.SetLightBarSettings(settings);
            await Navigation.PopAsync();
        }
    }
}
