/*
 * Offers two mutually exclusive options, staff (1) and patient (2), as a horizontal pair. Tapping
 * an option clears the other one and raises Clicked with its number; it does not write SelectedNum
 * itself, so a listener must do that. Setting SelectedNum, by code or by a two-way binding, clears
 * both options and then selects the one that matches.
 */
#region

using System;
using MineVik.MobileShared;
using MineVik.DataModel.Core.Entities;
using MineVik.MineVik.Resources;
using Xamarin.Forms;
using RadioButtonOption = MineVik.MobileShared.Views.RadioButtonOption;

#endregion

namespace MineVik.MineVik
{
    public class ModeRadioList : ContentView
    {
        /// <summary>
        /// Defaults to 1, which matches staff starting out selected in the constructor.
        /// </summary>
        public static readonly BindableProperty SelectedNumProperty = BindableProperty.Create(
           "SelectedNum", typeof(int), typeof(ModeRadioList),
           1, propertyChanged: SelectedNumChanged, defaultBindingMode: BindingMode.TwoWay);

        RadioButtonOption staff;
        RadioButtonOption patient;

        public ModeRadioList()
        {
            staff = new RadioButtonOption { Text = Strings.staff, IsSelected = true };
            // The handler uses patient before that field is assigned; this works because the
            // handler only runs after the constructor has finished.
            staff.Selected += (sender, e) =>
            {
                patient.IsSelected = false;
                // Raises the number as a boxed object in ContentEventArgs.Content, so listeners
                // have to cast it back to int.
                OnClicked(1);
            };

            patient = new RadioButtonOption { Text = Strings.patient };
            patient.Selected += (sender, e) =>
            {
                staff.IsSelected = false;
                OnClicked(2);
            };

            StackLayout layout = new StackLayout
            {
                Spacing = 0,
                Orientation = StackOrientation.Horizontal
            };

            layout.Children.Add(staff);
            layout.Children.Add(patient);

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
                Clicked(this, new ContentEventArgs { Content = num });
            }
        }

        static void SelectedNumChanged(BindableObject obj, object oldValue, object newValue)
        {
            var control = obj as ModeRadioList;

            if (control != null)
            {
                control.staff.IsSelected = false;
                control.patient.IsSelected = false;

                // Any value other than 1 or 2 leaves both options unselected.
                if ((int)newValue == 1)
                    control.staff.IsSelected = true;
                else if ((int)newValue == 2)
                    control.patient.IsSelected = true;
            }
        }
    }
}
