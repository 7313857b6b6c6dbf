using Xamarin.Forms;

namespace MineVik.MobileShared.Views
{
	/// <summary>
	/// Check box whose state is IsSelected (two-way): it follows a tap on the box and sets the box
	/// when assigned.
	/// </summary>
	public class CheckBox : Xamarin.Forms.CheckBox
	{
		public static readonly BindableProperty IsSelectedProperty =
			BindableProperty.Create(nameof(IsSelected), typeof(bool), typeof(CheckBox), false, BindingMode.TwoWay,
				propertyChanged: (b, o, n) => ((CheckBox)b).IsChecked = (bool)n);

		public bool IsSelected
		{
			get { return (bool)GetValue(IsSelectedProperty); }
			set { SetValue(IsSelectedProperty, value); }
		}

		public CheckBox()
		{
			CheckedChanged += (sender, e) => IsSelected = e.Value;
		}
	}
}
