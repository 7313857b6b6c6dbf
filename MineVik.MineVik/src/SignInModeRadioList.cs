/*
 * Two-option radio selector for sign-in mode, where 1 means kiosk and 2 means staff. Tapping an
 * option sets the bindable SelectedNum, which is two-way and defaults to 1, and then raises
 * Clicked with the same number. The change callback clears both options and re-selects the one
 * matching the new value, so the visuals also follow values set through a binding.
 */
using System;

using MineVik.MobileShared;

using Xamarin.Forms;
using RadioButtonOption = MineVik.MobileShared.Views.RadioButtonOption;

namespace MineVik.MineVik
{
    public class SignInModeRadioList : ContentView
    {
        RadioButtonOption staff;
        RadioButtonOption kiosk;

        public SignInModeRadioList()
        {
            // Kiosk starts selected to match SelectedNum's default of 1.
            kiosk = new RadioButtonOption
            {
                Text = MineVik.Resources.Strings.kiosk_mode,
                IsSelected = true
            };
            kiosk.Selected += (sender, e) =>
            {
                // SelectedNum is set before Clicked, so handlers already read the new mode.
                SelectedNum = 1;
                OnClicked(1);
            };

            staff = new RadioButtonOption
            {
                Text = MineVik.Resources.Strings.staff
            };

            staff.Selected += (sender, e) =>
            {
                SelectedNum = 2;
                OnClicked(2);
            };

            Content = new StackLayout
            {
                Spacing = 0,
                Orientation = StackOrientation.Horizontal,
                Children = {
                    kiosk,
                    staff
                }
            };
        }

        public int SelectedNum
        {
            get => (int)GetValue(SelectedNumProperty);
            set => SetValue(SelectedNumProperty, value);
        }

        public static readonly BindableProperty SelectedNumProperty =
            BindableProperty.Create("SelectedNum", typeof(int), typeof(ModeRadioList), 1, BindingMode.TwoWay, null, SelectedNumChanged);

        public event EventHandler<ContentEventArgs> Clicked;

        /// <summary>
        /// The number reaches handlers boxed in ContentEventArgs.Content as an int.
        /// </summary>
        void OnClicked(object num)
        {
            if (Clicked != null)
                Clicked.Invoke(this, new ContentEventArgs
                {
                    Content = num
                });
        }

        /// <summary>
        /// Runs whenever SelectedNum changes, whether from a tap or from a binding.
        /// </summary>
        private static void SelectedNumChanged(BindableObject obj, object oldValue, object newValue)
        {
            SignInModeRadioList srl = obj as SignInModeRadioList;

            if (srl != null)
            {
                srl.SelectedNum = (int)newValue;
                // Both options are cleared first, so at most one stays selected. A value other
                // than 1 or 2 leaves neither selected.
                srl.staff.IsSelected = false;
                srl.kiosk.IsSelected = false;

                if ((int)newValue == 1)
                {
                    srl.kiosk.IsSelected = true;
                }

                if((int)newValue == 2)
                {
                    srl.staff.IsSelected = true;
                }
            }
        }
    }
}
