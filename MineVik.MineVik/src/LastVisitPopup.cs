/*
 * Builds a white popup with a title and a scrollable two-column grid. The first column is sized to
 * its labels and the second takes the remaining width. The grid is refilled whenever the view
 * model raises AddRows, whose content is a list of label and value pairs.
 */
using System;
using System.Collections.Generic;
using MineVik.MineVik.ViewModels;
using MineVik.MobileShared;
using Xamarin.Forms;

namespace MineVik.MineVik
{
    /// <summary>
    /// The care-call patient's last treatment-card visit as label and value rows; the rows come from
    /// the view model's AddRows event once the visit has loaded. A tap outside closes it.
    /// </summary>
    public class LastVisitPopup : BasePopup
    {
        readonly Grid rows = new Grid { ColumnSpacing = 10, RowSpacing = 5 };

        public LastVisitPopup(CareCallsSelectionViewModel vm)
        {
            BackgroundColor = Color.White;
            rows.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            rows.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            // The handler moves to the main thread before touching the grid. The cast throws if
            // the event content is not a list of string pairs.
            vm.AddRows += (sender, e) => Device.BeginInvokeOnMainThread(() => AddRows((List<Tuple<string, string>>)e.Content));

            Content = new StackLayout
            {
                Padding = new Thickness(20),
                Spacing = 10,
                Children =
                {
                    new Label { Text = MineVik.Resources.Strings.btn_last_visit, FontSize = 18, FontAttributes = FontAttributes.Bold, TextColor = Color.Black },
                    new ScrollView { Content = rows }
                }
            };
        }

        void AddRows(List<Tuple<string, string>> list)
        {
            // Clearing first makes each AddRows replace the rows rather than append to them. Row i
            // holds the label in column 0 and the value in column 1.
            rows.Children.Clear();
            for (int i = 0; i < list.Count; i++)
            {
                rows.Children.Add(new Label { Text = list[i].Item1, FontSize = 14, FontAttributes = FontAttributes.Bold, TextColor = Color.Black }, 0, i);
                rows.Children.Add(new Label { Text = list[i].Item2, FontSize = 14, TextColor = Color.Black }, 1, i);
            }
        }
    }
}
