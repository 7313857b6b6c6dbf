using System;
using MineVik.MobileShared;
using MineVik.Utility;
using Xamarin.Forms;

namespace MineVik.MineVik
{
	/// <summary>
	/// Popup around a list the subclass builds: the subclass tells the list's full height and row
	/// height and sizes its list; once shown, the list is made to fit the page. A picked row is
	/// passed on through ItemSelected.
	/// </summary>
	public abstract class ListBasePopup : BasePopup
	{
		/// <summary>
		/// Page height the popup leaves for its title, padding and buttons.
		/// </summary>
		const double Chrome = 100;

		public event EventHandler<ContentEventArgs> ItemSelected;

		protected abstract int ListHeight();

		protected abstract int RowHeight();

		public abstract void SetListViewHeight(double height);

		/// <summary>
		/// A list taller than max_height shows max_height plus half a row, hinting that it scrolls.
		/// </summary>
		protected virtual void CalculatePopupHeight(double max_height)
		{
			double list_height = ListHeight();
			SetListViewHeight(list_height > max_height ? max_height + RowHeight() / 2 : list_height);
		}

		protected override void OnParentSet()
		{
			base.OnParentSet();
			// The page size is known once the app has it (App.SetScreenPoints).
			if (Parent == null || App.PageHeight <= 0)
				return;
			try
			{
				CalculatePopupHeight(App.PageHeight - Margin.VerticalThickness - Chrome);
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex);
			}
		}

		protected void OnItemSelected(object item)
		{
			ItemSelected?.Invoke(this, new ContentEventArgs { Content = item });
		}
	}
}
