/*
 * Offers a horizontal row of four exclusive choices, 1, 3, 5 and 10, for how many questions to
 * use. Tapping a choice clears the other three and raises Clicked with its number, boxed in
 * ContentEventArgs.Content. The tap does not set SelectedNum, so whoever handles Clicked has to
 * update the bound value. When SelectedNum changes, by code or through its two-way binding, all
 * four choices are cleared and then only the matching one is selected. The control starts with 1
 * selected, which matches the property's default.
 */
#region

using System;
using MineVik.MobileShared;
using MineVik.DataModel.Core.Entities;
using Xamarin.Forms;
using RadioButtonOption = MineVik.MobileShared.Views.RadioButtonOption;

#endregion

namespace MineVik.MineVik
{
    public class NumQuestionsRadioList : ContentView
    {
        public static readonly BindableProperty SelectedNumProperty = BindableProperty.Create(
           "SelectedNum", typeof(int), typeof(NumQuestionsRadioList),
           1, propertyChanged: SelectedNumChanged, defaultBindingMode: BindingMode.TwoWay);

        RadioButtonOption num_1;
        RadioButtonOption num_3;
        RadioButtonOption num_5;
        RadioButtonOption num_10;

        public NumQuestionsRadioList()
        {
            num_1 = new RadioButtonOption { Text = "1", IsSelected = true };
            // Each handler clears the other three choices by hand, so adding a choice means
            // changing every handler and SelectedNumChanged.
            num_1.Selected += (sender, e) =>
            {
                // These fields are assigned further down, but the handler only runs after
                // construction, so by then they are set.
                num_3.IsSelected = false;
                num_5.IsSelected = false;
                num_10.IsSelected = false;
                OnClicked(1);
            };

            num_3 = new RadioButtonOption { Text = "3" };
            num_3.Selected += (sender, e) =>
            {
                num_1.IsSelected = false;
                num_5.IsSelected = false;
                num_10.IsSelected = false;
                OnClicked(3);
            };

            num_5 = new RadioButtonOption { Text = "5" };
            num_5.Selected += (sender, e) =>
            {
                num_3.IsSelected = false;
                num_1.IsSelected = false;
                num_10.IsSelected = false;
                OnClicked(5);
            };

            // Unlike the others, this choice starts unselected like 3 and 5; only 1 starts
            // selected.
            num_10 = new RadioButtonOption { Text = "10" };

            num_10.Selected += (sender, e) =>
            {
                num_3.IsSelected = false;
                num_5.IsSelected = false;
                num_1.IsSelected = false;
                OnClicked(10);
            };

            StackLayout layout = new StackLayout
            {
                Spacing = 0,
                Orientation = StackOrientation.Horizontal
            };

            layout.Children.Add(num_1);
            layout.Children.Add(num_3);
            layout.Children.Add(num_5);
            layout.Children.Add(num_10);

            this.Content = layout;
        }
        public event EventHandler<ContentEventArgs> Clicked;

        public int SelectedNum
        {
            get { return (int)GetValue(SelectedNumProperty); }
            set { SetValue(SelectedNumProperty, value); }
        }

        void OnClicked(object num)
        {
            if (Clicked != null)
            {
                Clicked(this, new ContentEventArgs{ Content = num });
            }
        }

        static void SelectedNumChanged(BindableObject obj, object oldValue, object newValue)
        {
            var control = obj as NumQuestionsRadioList;
            // The value is unboxed before the type check, so it must be an int; the property's
            // declared type ensures that for values set through it.
            int num = (int)newValue;

            if (control != null)
            {
                control.num_1.IsSelected = false;
                control.num_3.IsSelected = false;
                control.num_5.IsSelected = false;
                control.num_10.IsSelected = false;

                // A value outside 1, 3, 5 and 10, such as 2, leaves every choice unselected.
                if (num == 1)
                    control.num_1.IsSelected = true;
                else if (num == 3)
                    control.num_3.IsSelected = true;
                else if (num == 5)
                    control.num_5.IsSelected = true;
                else if (num == 10)
                    control.num_10.IsSelected = true;
            }
        }
    }
}
