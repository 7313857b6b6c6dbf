/*
 * Builds the layout shared by every day tab: a ListView stacked above an empty-state label. Both
 * are bound by path to the BindingContext's ShowList, ItemsSource and NoItemsText. Subclasses add
 * the row template and the selection handling on list_view.
 */
using MineVik.MobileShared;
using Xamarin.Forms;

namespace MineVik.MineVik
{
    public class BaseDayContentView : ContentView
    {
        public string Title { get; protected set; }

        /// <summary>
        /// The base constructor creates this list, and subclass constructor bodies run after it, so
        /// they can safely set ItemTemplate and subscribe to ItemSelected.
        /// </summary>
        protected ListView list_view;

        public BaseDayContentView()
        {
            list_view = new ListView
            {
                HasUnevenRows = true,
                Footer = ""
            };
            list_view.SetBinding(IsVisibleProperty, "ShowList");
            list_view.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "ItemsSource");

            var noItemsView = new Label
            {
                FontSize = 24,
                Opacity = 0.54f,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };
            // This label is bound to the same ShowList through a negating converter. When ShowList
            // is true the list shows and the label hides; when it is false, the reverse.
            noItemsView.SetBinding(IsVisibleProperty, "ShowList", converter: new global::MineVik.MobileShared.Converters.NegateBooleanConverter());
            noItemsView.SetBinding(Label.TextProperty, "NoItemsText");

            var layout = new StackLayout
            {
                Children =
                {
                    list_view,
                    noItemsView,
                }
            };


            Content = layout;
        }
    }
}
