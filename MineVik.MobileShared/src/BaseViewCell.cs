using Xamarin.Forms;

namespace MineVik.MobileShared
{
	/// <summary>
	/// Row of a radio list. Its view is a WrapCellLayout that knows the cell, and a tap, by the user
	/// or through OnTapped, flips the row's RadioButtonItem.
	/// </summary>
	public class BaseViewCell : ViewCell
	{
		public BaseViewCell()
		{
			var title = new Label();
			title.SetBinding(Label.TextProperty, "Title");

			View = new Views.WrapCellLayout { CellParent = this, Content = title };

			Tapped += (sender, e) =>
			{
				var item = BindingContext as RadioButtonItem;

				if (item != null)
					item.Selected = !item.Selected;
			};
		}

		public new void OnTapped()
		{
			base.OnTapped();
		}
	}
}
