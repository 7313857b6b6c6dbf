/*
 * Shows a settings table with two treatment card entries: one opens the column width editor, and
 * the other clears the cached treatment card data after the user confirms. The view model passed
 * to the constructor is handed on to the editor page, so width changes made there go through the
 * same object this page holds.
 */
using Xamarin.Forms;

using MineVik.MobileShared;
using MineVik.MobileShared.Popups;
using MineVik.MobileShared.Views;
using MineVik.MineVik.ViewModels;

namespace MineVik.MineVik
{
    public class TreatmentCardSettingsPage : BaseContentPage
    {
        /// <summary>
        /// Not set as BindingContext; it is only forwarded to the editor and used to clear the
        /// cache.
        /// </summary>
        TreatmentCardViewModel _vm;

        public TreatmentCardSettingsPage(TreatmentCardViewModel vm)
        {
            Title = MineVik.Resources.Strings.title_settings;

            _vm = vm;

            SetupLayout();
        }

        void SetupLayout()
        {
            TableView table_view = new TableView() { Intent = TableIntent.Settings, HasUnevenRows = true };
            TableRoot table_root = new TableRoot();
            table_view.Root = table_root;

            TableSection general_section = new TableSection(MineVik.Resources.Strings.ts_general);
            table_root.Add(general_section);

            SettingsCell edit_columns_cell = new SettingsCell()
            {
                Title = MineVik.Resources.Strings.btn_customize_columns,
                Height = 60,
                Description = MineVik.Resources.Strings.desc_customize_columns,
            };
            edit_columns_cell.Tapped += (sender, e) =>
            {
                // NavigateToPage receives the page type and the view model, which matches
                // EditColumnWidthPage's single constructor parameter.
                NavigateToPage(Navigation, typeof(EditColumnWidthPage), _vm);
            };
            general_section.Add(edit_columns_cell);

            SettingsCell clear_cache_cell = new SettingsCell()
            {
                Title = MineVik.Resources.Strings.btn_clear_cache,
                Height = 60,
                Description = MineVik.Resources.Strings.desc_column_clear_cache
            };
            clear_cache_cell.Tapped += (sender, e) =>
            {
                var confirm_popup = new ConfirmPopup()
                {
                    Title = MineVik.Resources.Strings.confirm,
                    Message = MineVik.Resources.Strings.confirm_column_clear_cache
                };
                // The cache is cleared only on confirmation, and both outcomes dismiss the popup,
                // so either choice closes it.
                confirm_popup.Confirmed += (s, args) =>
                {
                    _vm.ClearTreatmentCardCache();
                    PopupLayout.DismissLayout();
                };
                confirm_popup.Cancelled += (s, args) =>
                {
                    PopupLayout.DismissLayout();
                };
                PopupLayout.ShowPopup(confirm_popup);
            };
            general_section.Add(clear_cache_cell);

            Content = table_view;
        }
    }
}
