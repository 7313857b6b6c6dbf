/*
 * A table cell that shows a bold title above two radio options, "1" and "2", for choosing a light
 * bar column count. Choosing an option clears the other one and raises Clicked with the chosen
 * number as the event content. Setting SelectedNum from outside changes which option is shown as
 * selected.
 */
using System;
using MineVik.MobileShared;
using MineVik.MobileShared.Views;
using Xamarin.Forms;
using RadioButtonOption = MineVik.MobileShared.Views.RadioButtonOption;

namespace MineVik.MineVik
{
    public class LightBarColumnRadioViewCell : NoHighlightViewCell
    {
        /// <summary>
        /// The default of 1 matches one_column being selected at construction, and
        /// SelectedNumChanged keeps both options in step with the bound value.
        /// </summary>
        public static readonly BindableProperty SelectedNumProperty = BindableProperty.Create(nameof(SelectedNum), typeof(int), typeof(LightBarColumnRadioViewCell),
            1, BindingMode.OneWay, propertyChanged: SelectedNumChanged);

        public int SelectedNum
        {
            get { return (int)GetValue(SelectedNumProperty); }
            set { SetValue(SelectedNumProperty, value); }
        }

        public event EventHandler<ContentEventArgs> Clicked;

        RadioButtonOption one_column;
        RadioButtonOption two_columns;

        public LightBarColumnRadioViewCell()
        {
            var title = new Label
            {
                Text = Resources.Strings.lbl_lightbar_columns,
                FontSize = 16,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };

            one_column = new RadioButtonOption { Text = "1", IsSelected = true };
            one_column.Selected += (sender, e) =>
            {
                // two_columns is assigned only after this handler is attached, but the lambda
                // reads the field when it runs, so the field is set by then.
                two_columns.IsSelected = false;
                OnClicked(1);
            };

            two_columns = new RadioButtonOption { Text = "2" };
            two_columns.Selected += (sender, e) =>
            {
                one_column.IsSelected = false;
                OnClicked(2);
            };

            var options_layout = new StackLayout { Spacing = 0, HorizontalOptions = LayoutOptions.CenterAndExpand, Orientation = StackOrientation.Horizontal };
            options_layout.Children.Add(one_column);
            options_layout.Children.Add(two_columns);

            var main_layout = new StackLayout { Spacing = 0, BackgroundColor = Color.White, Padding = new Thickness(0, 10, 0, 5) };
            main_layout.Children.Add(title);
            main_layout.Children.Add(options_layout);

            View = main_layout;
        }

        /// <summary>
        /// The number is passed as object so that it can go into ContentEventArgs.Content, and
        /// handlers receive a boxed int of 1 or 2.
        /// </summary>
        void OnClicked(object num)
        {
            Clicked?.Invoke(this, new ContentEventArgs { Content = num });
        }

        static void SelectedNumChanged(BindableObject obj, object oldValue, object newValue)
        {
            var view = obj as LightBarColumnRadioViewCell;

            if (view != null)
            {
                // Both options are cleared first, so a value other than 1 or 2, such as 0 or 3,
                // leaves neither option selected.
                view.one_column.IsSelected = false;
                view.two_columns.IsSelected = false;

                if ((int)newValue == 1)
                    view.one_column.IsSelected = true;
                else if ((int)newValue == 2)
                    view.two_columns.IsSelected = true;
            }
        }
    }
}
