/*
 * Builds a page in code for a DayViewModel: a header showing location, date and an
 * appointment-type picker, a list of filtered appointments, and a total at the bottom. Every
 * label, the button and the list bind by property name to the view model, which is set as the
 * BindingContext. Picking a type in the popup runs SelectedSummaryCommand, which the bound list
 * and total then reflect. Tapping an appointment looks up its patient in SummaryEntityList and
 * opens that patient's profile through ProfileNavigator.
 */
using System;
using Xamarin.Forms;
using MineVik.MobileShared.Models;
using MineVik.MobileShared.Views;
using MineVik.MobileShared;
using MineVik.MineVik.ViewModels;
using MineVik.MineVik.Views;
using MineVik.DataModel;
using MineVik.DataModel.Core;
using MineVik.DataModel.Schedule;
using Xamarin.Forms.Xaml;
using Color = Xamarin.Forms.Color;

namespace MineVik.MineVik
{
    public class SummaryPage : BaseContentPage
    {
        /// <summary>
        /// Kept in a field so the event handlers can reach the commands and lists directly, without
        /// going through bindings.
        /// </summary>
        DayViewModel _vm;
        public SummaryPage(DayViewModel vm)
        {
            this.Title = MineVik.Resources.Strings.title_summary;
            _vm = vm;
            BindingContext = _vm;
            SetupLayout();
        }
        void SetupLayout()
        {
            var locationLabel = new Label { FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Center };
            locationLabel.SetBinding(Label.TextProperty, new Binding("LocationString"));

            var mDateLabel = new Label { FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Center };
            mDateLabel.SetBinding(Label.TextProperty, new Binding("DateString"));

            var typeButton = new DropDownButton
            {
                FontSize = 16,
                FontAttributes = FontAttributes.Bold,
                HeightRequest = 25,
                TextColor = Color.White,
                BorderRadius = 5,
                BackgroundColor = Color.FromHex(MineVik.Resources.Colors.primary),
            };
            typeButton.SetBinding(DropDownButton.TextProperty, new Binding("FilteredSelection"));
            // A new popup is built on each click, so OptionList and ItemCount take the SummaryList
            // contents at the time of that click.
            typeButton.Clicked += (object sender, EventArgs e) =>
            {
                var popup = new TemplateRadioButtonListPopup
                {
                    Title = MineVik.Resources.Strings.pu_title_ap_type,
                    OptionList = _vm.SummaryList,
                    ItemCount = _vm.SummaryList.Count
                };
                // This binding has no explicit source and resolves through the popup's inherited
                // binding context, so the checked option follows the view model's filter state.
                popup.SetBinding(TemplateRadioButtonListPopup.OptionSelectedProperty, new Binding("FilteredSelection"));
                popup.ItemSelected += (sr, ags) =>
                {
                    // Assumes each option's Source is the AppointmentTypeSummary that was supplied
                    // through SummaryList.
                    var template = (AppointmentTypeSummary)((RadioButtonItem)ags.Content).Source;
                    _vm.SelectedSummaryCommand.Execute(template);
                    PopupLayout.DismissLayout();
                };
                // Lets the popup re-lay itself out when the popup layer is resized while it is
                // open.
                PopupLayout.SizeChanged += popup.PageSizeChanged;
                PopupLayout.ShowPopup(popup);
            };

            var summaryListView = new ListView
            {
                HasUnevenRows = true,
                Footer="",
                ItemTemplate = new DataTemplate(typeof(DayListCell)),
				VerticalOptions = LayoutOptions.FillAndExpand
            };
            summaryListView.SetBinding(ListView.ItemsSourceProperty, new Binding("FilteredByType"));
            summaryListView.ItemSelected += (sender, e) =>
            {
                // Clearing SelectedItem below raises ItemSelected again with null, and this guard
                // ignores that second event.
                if (e.SelectedItem == null)
                    return;
                var lv = (ListView)sender;
                var appt = (Appointment)e.SelectedItem;
                // Resetting the selection lets the same row be tapped again.
                lv.SelectedItem = null;
				// FindIndex gives the position of the patient's entry in SummaryEntityList, for
				// example 3 when the matching ID is fourth, or -1 when nothing matches, and that
				// value is passed on unchanged.
				int idx = _vm.SummaryEntityList.FindIndex(x => x.ID == appt.PatientID);
                ProfileNavigator.NavigateToEntity(Navigation, _vm.SummaryEntityList, idx, enumEntityType.Patient);
            };

            var totalLabel = new Label { FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.End };
            totalLabel.SetBinding(Label.TextProperty, new Binding("TotalFiltered"));
            var bottomLayout = new StackLayout
            {
                Padding = 5,
                Children = { totalLabel },
                VerticalOptions = LayoutOptions.Fill,
            };

            var headerLayout = new StackLayout
            {
                Spacing = 2,
                Padding = new Thickness(10, 5, 10, 0),
                Children = { locationLabel, mDateLabel, typeButton }
            };

            // The list sits between the header and the total and fills the remaining height
            // because of its FillAndExpand option.
            Content = new StackLayout
            {
                BackgroundColor = Color.FromHex(MineVik.Resources.Colors.main_bg),
                Children = { headerLayout, summaryListView, bottomLayout }
            };
        }
    }
}
