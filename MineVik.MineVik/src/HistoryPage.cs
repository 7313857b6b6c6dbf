/*
 * Lists the history entries of one entity as cards, with a centred "No History" label instead of
 * the list when there are none. A HistoryViewModel built from the entity id supplies the rows and
 * the HasHistory flag, which switches between the list and the label. Rows cannot be opened;
 * choosing one only clears the selection.
 */
using System;
using Xamarin.Forms;
using MineVik.MobileShared.Converters;
using MineVik.MineVik.ViewModels;
using MineVik.MineVik.Resources;

namespace MineVik.MineVik
{
    public class HistoryPage : BaseContentPage
    {
        private HistoryViewModel _vm;

        public HistoryPage(string entity_id)
        {
            Title = Strings.title_history;
            // The view model must exist before SetupLayout so that the bindings resolve against
            // it.
            _vm = new HistoryViewModel(entity_id);
            BindingContext = _vm;

            SetupLayout();
        }

        private void SetupLayout()
        {
            // Separators are off because each row draws its own padded card.
            var historyList = new ListView
            {
                Footer = "",
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.None,
                ItemTemplate = new DataTemplate(typeof(EntityHistoryCell))
            };
            historyList.SetBinding(ItemsView<Cell>.ItemsSourceProperty, new Binding("ItemsSource"));
            historyList.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasHistory"));
            // Selection is cleared right away so a tapped card does not stay highlighted; clearing
            // it raises ItemSelected with null, which the null check ignores.
            historyList.ItemSelected += (sender, e) => { if (e.SelectedItem == null) return; historyList.SelectedItem = null; ; };

            var historyError = new Label
            {
                Text = "No History",
                Opacity = 0.5,
                FontSize = 24,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // Negating HasHistory shows this label only when the list is hidden.
            historyError.SetBinding(Label.IsVisibleProperty, new Binding
            {
                Path = "HasHistory",
                Converter = new NegateBooleanConverter()
            });

            var layout = new StackLayout
            {
                Spacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    historyList,
                    historyError
                }
            };

            // The layout is placed inside the inherited ActivityIndicator container, which becomes
            // the page content.
            ActivityIndicator.Content = layout;
            Content = ActivityIndicator;
        }
    }
}
