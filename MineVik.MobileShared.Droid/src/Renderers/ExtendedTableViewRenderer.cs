/*
 * Renderer for ExtendedTableView that keeps the default table rendering but supplies
 * CustomTableViewModelRenderer as the row model, so rows pass through that class's section
 * styling.
 */
using Android.Content;
using Android.Widget;
using MineVik.MobileShared.Droid.Renderers;
using MineVik.MobileShared.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(ExtendedTableView), typeof(ExtendedTableViewRenderer))]

namespace MineVik.MobileShared.Droid.Renderers
{
    public class ExtendedTableViewRenderer : TableViewRenderer
    {
        protected override TableViewModelRenderer GetModelRenderer(Android.Widget.ListView listView, TableView view)
        {
            return new CustomTableViewModelRenderer(Context, listView, view);
        }
    }
}
