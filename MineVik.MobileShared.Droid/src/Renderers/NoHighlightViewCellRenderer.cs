/*
 * Renderer for every ViewCell that builds the cell as usual. When the parent is an Android
 * ListView, it makes the list's selector and cache color hint transparent so taps leave no
 * highlight.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using MineVik.MobileShared.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(ViewCell), typeof(NoHighlightViewCellRenderer))]

namespace MineVik.MobileShared.Droid.Renderers
{
    public class NoHighlightViewCellRenderer : ViewCellRenderer
    {
        protected override Android.Views.View GetCellCore(Cell item, Android.Views.View convertView, ViewGroup parent, Context context)
        {
            var cell = base.GetCellCore(item, convertView, parent, context);
                var listView = parent as Android.Widget.ListView;
                // Parents that are not a ListView, including a null parent, are skipped. The
                // settings go on the list, not the cell, and are reapplied for each cell built.
                if (listView != null)
                {
                    listView.SetSelector(Android.Resource.Color.Transparent);
                    listView.CacheColorHint = Android.Graphics.Color.Transparent;
                }

            return cell;
        }
    }
}
