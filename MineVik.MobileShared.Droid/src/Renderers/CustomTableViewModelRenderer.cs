/*
 * Styles the section headers of an ExtendedTableView on Android. For each row that the base model
 * renderer builds for a TextCell, it walks the generated layout down to the title TextView. It
 * then applies the table's section color, boldness and font size, and makes the section divider
 * transparent.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using MineVik.MobileShared.Droid.Renderers;
using MineVik.MobileShared.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Color = Xamarin.Forms.Color;


namespace MineVik.MobileShared.Droid.Renderers
{
    public class CustomTableViewModelRenderer : TableViewModelRenderer
    {
        private ExtendedTableView tv;

        public CustomTableViewModelRenderer(
            Context context, Android.Widget.ListView listView, TableView view)
            : base(context, listView, view)
        {
            // The cast throws InvalidCastException unless the table is an ExtendedTableView.
            tv = (ExtendedTableView)view;
        }

        public override Android.Views.View GetView(
            int position, Android.Views.View convertView, ViewGroup parent)
        {
            var view = base.GetView(position, convertView, parent);

            // This is an exact type check: subclasses of TextCell and all other cell types are
            // returned untouched.
            if (GetCellForPosition(position).GetType() != typeof(TextCell))
            {
                return view;
            }
            // The path base layout, child 0, child 1, child 0 follows the layout the base renderer
            // builds. Each cast throws if that structure differs.
            var baseLayout = (LinearLayout)view;
            var topLayout = (LinearLayout)baseLayout.GetChildAt(0);
            var headerLayout = (LinearLayout)(topLayout.GetChildAt(1));

            var title = (TextView)headerLayout.GetChildAt(0);
            title.SetTextColor(this.tv.SectionTextColor.ToAndroid());
            if (tv.SectionBold)
                title.SetTypeface(Typeface.Default, TypefaceStyle.Bold);
            title.TextSize = this.tv.SectionFontSize;

            var sectionDivider = baseLayout.GetChildAt(1);
            sectionDivider.SetBackgroundColor(Color.Transparent.ToAndroid());

            return view;
        }
    }
}
