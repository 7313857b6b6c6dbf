/*
 * Shows two side-by-side radio options and keeps them mutually exclusive through the SelectedNum
 * bindable property, where 1 means the type option and 2 the class option. A tap clears the other
 * option, stores its number in SelectedNum and raises Clicked with that number. A change to
 * SelectedNum from a binding goes through SelectedNumChanged instead, which redraws both options
 * to match.
 */
using System;
using Xamarin.Forms;
using MineVik.MineVik.Resources;
using MineVik.MobileShared;
using RadioButtonOption = MineVik.MobileShared.Views.RadioButtonOption;

namespace MineVik.MineVik 
{
	public class AppointmentTypeClassRadioList : ContentView 
	{

		#region Constants
		/// <summary>
		/// The default of 1 matches Type starting selected in the constructor. The default two-way
		/// mode lets a tap push the chosen number back to the bound source.
		/// </summary>
		public static readonly BindableProperty SelectedNumProperty = 
	    	BindableProperty.Create("SelectedNum", typeof(int), 
								  typeof(AppointmentTypeClassRadioList), 1, BindingMode.TwoWay, 
								  propertyChanged : SelectedNumChanged);

		/// <summary>
		/// Clears both options, then selects one. For example, setting 2 leaves Type off and Class
		/// on, while any value other than 1 or 2 leaves both off. Bindable properties call this
		/// only when the value actually changes.
		/// </summary>
		private static void SelectedNumChanged(BindableObject obj, object oldValue, object newValue)
		{
			var list = obj as AppointmentTypeClassRadioList;
			if (list != null)
            {
				list.Type.IsSelected = false;
				list.Class.IsSelected = false;
				if ((int) newValue == 1)
					list.Type.IsSelected = true;
				else if ((int) newValue == 2)
					list.Class.IsSelected = true;
            }
		}

		public int SelectedNum
		{
			get { return (int)GetValue(SelectedNumProperty); }
			set { SetValue(SelectedNumProperty, value); }
		}
		#endregion

		#region Components
		RadioButtonOption Type;
		RadioButtonOption Class;
		#endregion

		#region Constructor/Onload
		public AppointmentTypeClassRadioList() 
		{
			Type = new RadioButtonOption()
			{
				Text = Strings.lbl_radio_opt_apt_type,
				IsSelected = true
			};
			// A tap clears the other option, sets SelectedNum to the choice and reports it through
			// Clicked.
			Type.Selected += (sender, e) =>
			{
				Class.IsSelected = false;
				SelectedNum = 1;
				OnClicked(1);
			};

			Class = new RadioButtonOption()
			{
				Text = Strings.lbl_radio_opt_apt_class,
			};
			Class.Selected += (sender, e) =>
			{
				Type.IsSelected = false;
				SelectedNum = 2;
				OnClicked(2);
			};

			var content = new StackLayout()  
			{ 
				Spacing = 0,
				Orientation = StackOrientation.Horizontal,
				Children = { Type, Class }
			};

			Content = content;
		}
		#endregion

		#region Event Calls

		public event EventHandler<ContentEventArgs> Clicked;
		/// <summary>
		/// Content holds the boxed int 1 or 2, so a handler must cast it back to int.
		/// </summary>
		private void OnClicked(object num)
		{
			if (Clicked != null)
				Clicked(this, new ContentEventArgs()
				{
					Content = num
				});
		}

		#endregion
	}
}
