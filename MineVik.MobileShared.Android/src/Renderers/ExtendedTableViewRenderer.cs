/*
 * Styles ExtendedTableView section headers by swapping in a model renderer that edits each row
 * after the base adapter has built it. The row's label gets the element's SectionTextColor,
 * optional bold and SectionFontSize, and its second child gets a transparent background. The label
 * is reached by walking a fixed child path in the platform cell layout, so the code depends on
 * that layout's structure.
 */
using Android.OS;
using Android.Content;
using Android.Graphics;
using Android.Widget;
using Android.Views;
using Android.Graphics.Drawables;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;
using MineVik.MobileShared.Android.Renderers;
using MineVik.MobileShared.Views;
using Java.Lang;

namespace MineVik.MobileShared.Android.Renderers
{
	public class ExtendedTableViewRenderer : TableViewRenderer
	{
		protected override TableViewModelRenderer GetModelRenderer(global::Android.Widget.ListView listView, TableView view)
		{
			return new CustomTableViewModelRenderer(Context, listView, view);
		}
	}

	public class CustomTableViewModelRenderer : TableViewModelRenderer
	{
		private ExtendedTableView tv;
		public CustomTableViewModelRenderer(Context context, global::Android.Widget.ListView listView, TableView view) : base(context, listView, view)
		{
			// The cast requires the table to be an ExtendedTableView, or construction throws.
			tv = (ExtendedTableView)view;
		}

		public override global::Android.Views.View GetView(int position, global::Android.Views.View convertView, ViewGroup parent)
		{
			var view = base.GetView(position, convertView, parent);

			// This is an exact type check, so rows built from TextCell subclasses, like other
			// cells, are returned untouched.
			if (GetCellForPosition(position).GetType() != typeof(TextCell))
				return view;

			var cell_wrapper = (LinearLayout)view;				//the linear layout has 2 of it's own
			// The path is wrapper child 0, then that view's child 1, then its child 0, taken as
			// the label; a different layout makes one of the casts throw.
			var text_label = (TextView)((LinearLayout) ((LinearLayout) cell_wrapper.GetChildAt(0)).GetChildAt(1)).GetChildAt(0);		//new cell layout has 2 children [0]-cell, [1]-scroll-view

			text_label.SetTextColor(tv.SectionTextColor.ToAndroid());
			if (tv.SectionBold) text_label.SetTypeface(Typeface.Default, TypefaceStyle.Bold);
			// TextView.TextSize is in scaled pixels, so SectionFontSize is treated as sp.
			text_label.TextSize = tv.SectionFontSize;

			cell_wrapper.GetChildAt(1).SetBackgroundColor(Xamarin.Forms.Color.Transparent.ToAndroid());

			return view;
		}
	}
}
