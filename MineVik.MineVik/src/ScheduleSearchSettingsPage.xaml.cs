/*
 * Builds a settings page for the schedule search with one table section holding a single cell that
 * clears the view model's cached data. Tapping the cell shows a confirm popup: confirming clears
 * the cache, dismisses the popup and pops this page off the navigation stack, while cancelling
 * only dismisses the popup.
 */
using MineVik.MineVik.Resources;
using MineVik.MineVik.ViewModels;
using MineVik.MobileShared.Popups;
using Xamarin.Forms;

namespace MineVik.MineVik
{
    public class ScheduleSearchSettingsPage : BaseContentPage
    {
        private ScheduleSearchViewModel vm;

        public ScheduleSearchSettingsPage(ScheduleSearchViewModel v)
        {
            Title = Strings.title_settings;
            vm = v;
            SetupLayout();
        }

        public void SetupLayout()
        {
            var table = new TableView
            {
                Intent = TableIntent.Settings,
                HasUnevenRows = true
            };

            var root = new TableRoot();
            table.Root = root;

            var general_section = new TableSection(Strings.ts_general);
            root.Add(general_section);

            var refresh_cell = new SettingsCell
            {
                Title = Strings.btn_refresh,
                Description = Strings.desc_schedule_search_refresh
            };
            // The view model is only read when the cell is tapped, so the popup and its handlers
            // are built anew on each tap.
            refresh_cell.Tapped += (sender, e) =>
            {
                var popup = new ConfirmPopup
                {
                    Title = Strings.confirm,
                    Message = Strings.confirm_schedule_search_clear_cache
                };
                popup.Confirmed += (s, args) =>
                {
                    // The cache is cleared before the popup is dismissed and the page popped, so
                    // the page that was navigated from reappears after the clear has been
                    // requested.
                    vm.ClearAllCacheData();
                    PopupLayout.DismissLayout();
                    Navigation.PopAsync();
                };

                popup.Cancelled += (s, args) =>
                {
                    // Cancelling leaves both the cache and this page as they were.
                    PopupLayout.DismissLayout();
                };

                PopupLayout.ShowPopup(popup);
            };
            general_section.Add(refresh_cell);

            Content = table;
        }
    }
}
