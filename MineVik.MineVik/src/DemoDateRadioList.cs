/*
 * Holds a choice between two side-by-side radio options as a bindable, two-way SelectedNum of 1 or
 * 2, and raises Clicked when the user picks one. A tap on an option clears the other, writes
 * SelectedNum, then raises Clicked with that number. Setting SelectedNum from a binding only runs
 * the change callback, which redraws the selection and raises no event.
 */
using System;
using MineVik.MobileShared;
using Xamarin.Forms;
using RadioButtonOption = MineVik.MobileShared.Views.RadioButtonOption;

namespace MineVik.MineVik
{
    /// <summary>
    /// Two-option radio pair: staff reports 1 and patient reports 2 through Clicked and
    /// SelectedNum.
    /// </summary>
    public class DemoDateRadioList : ContentView
    {
        /// <summary>
        /// Handlers get the chosen number boxed in ContentEventArgs.Content, so they must cast it
        /// back to int.
        /// </summary>
        public event EventHandler<ContentEventArgs> Clicked;

        RadioButtonOption staff;
        RadioButtonOption patient;

        public static readonly BindableProperty SelectedNumProperty =
            BindableProperty.Create(
                propertyName: "SelectedNum",
                returnType: typeof(int),
                declaringType: typeof(DemoDateRadioList),
                defaultValue: 1,
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                	// First clears both options, then selects the one matching the new value; any
                	// value besides 1 or 2 leaves neither selected.
                	var rdlist = bindable as DemoDateRadioList;
                	if (rdlist != null)
                	{
                		rdlist.staff.IsSelected = false;
                		rdlist.patient.IsSelected = false;

                		if ((int)newValue == 1)
                		{
							rdlist.staff.IsSelected = true;
                		}
                		else if ((int)newValue == 2)
                		{
							rdlist.patient.IsSelected = true;
                		}
                	}
                }
            );

        public int SelectedNum
        {
            get { return (int)GetValue(SelectedNumProperty); }
            set { SetValue(SelectedNumProperty, value); }
        }

        public DemoDateRadioList() : base()
        {
            // Staff starts selected, to match SelectedNum's default of 1.
            staff = new RadioButtonOption
            {
                Text = MineVik.Resources.Strings.radio_disabled,
                IsSelected = true
            };

            // Selecting one option clears the other by hand, since the two buttons have no shared
            // group.
            staff.Selected += (sender, e) =>
            {
                patient.IsSelected = false; 
                // SelectedNum is written before Clicked is raised, so a handler reading the
                // property already sees the new value.
                SelectedNum = 1;
                OnClicked(1);
            };

            patient = new RadioButtonOption
            {
                Text = MineVik.Resources.Strings.radio_enabled
            };

            patient.Selected += (sender, e) =>
            {
                staff.IsSelected = false; 
                SelectedNum = 2;
                OnClicked(2);
            };

            StackLayout layout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                Children =
                {
                    staff,
                    patient
                }
            };

            Content = layout;
        }

        /// <summary>
        /// The number is taken as object because it is stored straight into Content.
        /// </summary>
        void OnClicked(object num)
        {
            // Clicked is null while no handler is attached, and raising it then would throw a
            // NullReferenceException.
            if (Clicked != null)
            {
                this.Clicked(this, new ContentEventArgs() { Content = num });
            }
        }
    }
}
