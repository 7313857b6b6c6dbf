/*
 * Shows a popup that lists questionnaires grouped under headers. The popup is 500 units wide on
 * tablets and Numbers.popup_width_size elsewhere. Items are bound from QuestionnaireItemsSource as
 * string-keyed groups of QuestionnaireItem. Each header shows its group's Key through
 * CareCallsHeaderCell, and each row shows Title and Detail. A tapped row goes to OnItemSelected,
 * and ListHeight estimates the list height from the group and item counts for the ListBasePopup
 * sizing overrides.
 */
using System.Collections.ObjectModel;
using MineVik.MobileShared.Models;

using Xamarin.Forms;

namespace MineVik.MineVik
{
    public class ChooseQuestionnairePopup : ListBasePopup
    {
        ListView list;

        public ChooseQuestionnairePopup ()
        {
            if (Device.Idiom == TargetIdiom.Tablet)
            {
                WidthRequest = 500;
            }
            else
            {
                WidthRequest = Numbers.popup_width_size;
            }

            SetupLayout();
        }

        void SetupLayout()
        {
            var title = new Label 
            {
                Text = MineVik.Resources.Strings.choose_questionnaire,
                FontSize = 18,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.Black,
            };

            // HasUnevenRows lets rows size themselves, so the 45 that RowHeight returns is only an
            // estimate used for sizing.
            list = new ListView
            {
                RowHeight = 45,
                IsGroupingEnabled = true,
                GroupDisplayBinding = new Binding("Key"),
                GroupHeaderTemplate = new DataTemplate(typeof(ViewTemplates.CareCallsHeaderCell)),
                HasUnevenRows = true,
                ItemTemplate = new DataTemplate(typeof(TextCell))
                {
                    Bindings =
                    {
                        { TextCell.TextProperty, new Binding("Title") },
                        { TextCell.DetailProperty, new Binding("Detail") },
                    }
                },
                SeparatorVisibility = SeparatorVisibility.None,
            };
            list.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "QuestionnaireItemsSource");
            list.ItemSelected += (sender, e) =>
            {
                OnItemSelected(e.SelectedItem);
            };


            var layout = new StackLayout
            {
                Spacing = 10,
                Padding = new Thickness(20, 20, 20, 20),
                Children = { title, list }
            };

            Content = layout;

        }

        protected override int ListHeight()
        {
            // Adds up the rows across all groups.
            int other = 0;
            foreach (var group in (ObservableCollection<Grouping<string, Models.QuestionnaireItem>>)list.ItemsSource)
            {
                other += group.Count;
            }
            // Each header counts as 30 and each row as RowHeight, e.g. groups of 3 and 1 items
            // give 2 × 30 + 4 × 45 = 240. The casts require an ObservableCollection of
            // Grouping<string, QuestionnaireItem>.
            return ((ObservableCollection<Grouping<string, Models.QuestionnaireItem>>)list.ItemsSource).Count * 30 + other * RowHeight();
        }

        protected override int RowHeight()
        {
            return list.RowHeight;
        }

        public override void SetListViewHeight(double height)
        {
            list.HeightRequest = height;
        }

        void ListItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            OnItemSelected(e.SelectedItem);
        }
    }
}
