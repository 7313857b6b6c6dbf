using System;
using Xamarin.Forms;

namespace MineVik.MobileShared.Views
{
	/// <summary>
	/// SearchBar with a styled magnifying glass. It raises Completed when the search is submitted
	/// and Cleared when its text is emptied.
	/// </summary>
	public class BaseSearchBar : SearchBar
	{
		public static readonly BindableProperty GlassTypeProperty =
			BindableProperty.Create(nameof(GlassType), typeof(GlassType), typeof(BaseSearchBar), GlassType.Black);

		public GlassType GlassType
		{
			get { return (GlassType)GetValue(GlassTypeProperty); }
			set { SetValue(GlassTypeProperty, value); }
		}

		public event EventHandler<EventArgs> Completed;

		public event EventHandler<EventArgs> Cleared;

		public BaseSearchBar()
		{
			SearchButtonPressed += (sender, e) => Completed?.Invoke(this, EventArgs.Empty);
			TextChanged += (sender, e) =>
			{
				if (string.IsNullOrEmpty(e.NewTextValue) && !string.IsNullOrEmpty(e.OldTextValue))
					Cleared?.Invoke(this, EventArgs.Empty);
			};
		}
	}
}
