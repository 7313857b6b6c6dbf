/*
 * Replaces the renderer for every Xamarin.Forms ViewCell. When a cell's parent is an Android
 * ListView, that list gets a transparent selector and cache color hint, so pressed rows show no
 * highlight.
 */
using System;
using Android.Content;
using Android.Views;
using Android.Graphics;
using Android.Widget;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;

using MineVik.MobileShared.Android.Renderers;
using MineVik.MobileShared.Views;
using Java.Lang;
using Exception = System.Exception;

[assembly: ExportRenderer(typeof(Xamarin.Forms.ViewCell), typeof(MineVik.MobileShared.Android.Renderers.NoHighlightViewCellRenderer))]
namespace MineVik.MobileShared.Android.Renderers
{
	public class NoHighlightViewCellRenderer : ViewCellRenderer
	{

		protected override global::Android.Views.View GetCellCore(Cell item, global::Android.Views.View convertView, ViewGroup parent, Context context)
		{
			var cellCore = base.GetCellCore(item, convertView, parent, context);

			//A listview cell's parent is typically a ListView
			var listView = parent as global::Android.Widget.ListView;
			// Cells whose parent is not a ListView are returned unchanged.
			if (listView == null) return cellCore;
			// Runs each time a cell view is built, so the same list's selector is set again and
			// again with the same result.
			listView.SetSelector(global::Android.Resource.Color.Transparent);
			// A transparent cache color hint stops the list from drawing a solid fill behind rows
			// while scrolling.
			listView.CacheColorHint = global::Android.Graphics.Color.Transparent;

			return cellCore;

		}
	}
}
