/*
 * An Editor that asks for a new size on every text change, so its height can follow its content.
 * It also exposes an integer MaxLines bindable property that defaults to 1.
 */
using Xamarin.Forms;

namespace MineVik.MobileShared.Views
{
	public class ExpandableBaseEditor : Xamarin.Forms.Editor
	{
		public static readonly BindableProperty MaxLinesProperty =
			BindableProperty.Create ("Placeholder", typeof(int), typeof(ExpandableBaseEditor), 1);

		public int MaxLines {
			get { return (int)GetValue (MaxLinesProperty); }
			set { SetValue (MaxLinesProperty, value); }
		}


		public ExpandableBaseEditor ()
		{
			// Invalidating the measure on each TextChanged makes the layout measure again as lines
			// are added or removed.
			TextChanged += (sender, e) => InvalidateMeasure ();
		}
	}
}
