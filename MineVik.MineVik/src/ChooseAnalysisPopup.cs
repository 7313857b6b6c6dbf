/*
 * Builds a popup with a bold title above a list whose rows show each item's Name, bound to
 * AnalysesSource on the binding context, and passes the selected item to OnItemSelected. The
 * overrides give ListBasePopup the 30-unit row height, the total list height and a setter for the
 * list's height request.
 */
using MineVik.DataModel.Core.Images;
using MineVik.MineVik.Resources;
using MineVik.MineVik.ViewModels;
using MineVik.MobileShared;
using MineVik.Utility;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MineVik.MineVik
{
    /// <summary>
    /// Popup that lists the analyses from the bound AnalysesSource; its height comes from row count
    /// times row height.
    /// </summary>
    public class ChooseAnalysisPopup : ListBasePopup
    {        
        private ListView list_view;

        public ChooseAnalysisPopup() : base()
        {
            // Tablets get a fixed 500-unit width, and other idioms use the shared popup width
            // value.
            if (Device.Idiom == TargetIdiom.Tablet)
                WidthRequest = 500;
            else
                WidthRequest = Numbers.popup_width_size;

            SetupLayout();
        }

        private void SetupLayout()
        {
            var title = new Label()
            {
                Text = Strings.choose_analysis,                
                FontSize = 18,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.Black,
            };

            // This RowHeight of 30 is what RowHeight() returns, so four analyses give a ListHeight
            // of 120.
            list_view = new ListView()
            {
                RowHeight = 30,
                ItemTemplate = new DataTemplate(typeof(TextCell))
                {
                    Bindings = { { TextCell.TextProperty, new Binding("Name") } }
                },
                SeparatorVisibility = SeparatorVisibility.None,
            };

            // The path is resolved on the popup's binding context, so ItemsSource stays null until
            // a context with AnalysesSource is set.
            list_view.SetBinding(ListView.ItemsSourceProperty, "AnalysesSource");
            // The selection is passed on as is; ListView also raises ItemSelected with a null item
            // when the selection is cleared.
            list_view.ItemSelected += (sender, e) =>
            {
                OnItemSelected(e.SelectedItem);
            };

            var stack = new StackLayout
            {
                Spacing = 10,
            };
            stack.Padding = new Thickness(20, 20, 20, 20);

            stack.Children.Add(title);
            stack.Children.Add(list_view);

            Content = stack;
        }
        

        #region Methods
        protected override int ListHeight()
        {
            // Throws unless ItemsSource is a List of IAvailableAnalysis, e.g. a null binding.
            return (((List<IAvailableAnalysis>)list_view.ItemsSource).Count * RowHeight());
        }

        protected override int RowHeight()
        {
            return list_view.RowHeight;
        }

        public override void SetListViewHeight(double height)
        {
            list_view.HeightRequest = height;
        }
        #endregion

    }
}
