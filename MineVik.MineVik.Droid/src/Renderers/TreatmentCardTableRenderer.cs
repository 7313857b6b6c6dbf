using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;
using MineVik.DataModel.Core.TreatmentCard;
using MineVik.DataModel.TreatmentCard;
using MineVik.MineVik.Resources;
using MineVik.MineVik.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(MineVik.MineVik.TreatmentCardTable), typeof(MineVik.MineVik.Droid.Renderers.TreatmentCardTableRenderer))]
namespace MineVik.MineVik.Droid.Renderers
{
    /// <summary>
    /// Draws the treatment card table from the element's bound values when the element is set and
    /// on each Refresh: a header row, then one row per entry (date, type, the field values, the
    /// entry's text). Only the columns shown on mobile are drawn, each in the width set for it in
    /// Customize columns, or in its field's own width where none is set. A
    /// tooth-chart cell's click raises ToothChartTapped with the uid of its entry.
    /// </summary>
    public class TreatmentCardTableRenderer : ViewRenderer<TreatmentCardTable, global::Android.Widget.ScrollView>
    {
        const string TOOTHCHART_TYPE = "TC";
        const int TOP_TEN = 10;
        const int DATE_WIDTH = 120;
        const int TYPE_WIDTH = 40;

        LinearLayout table;

        public TreatmentCardTableRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<TreatmentCardTable> e)
        {
            base.OnElementChanged(e);

            if (e.OldElement != null)
            {
                e.OldElement.Refresh -= Element_Refresh;
            }

            if (e.NewElement != null)
            {
                if (Control == null)
                {
                    // Rows wider than the screen scroll sideways, and the rows scroll up and down.
                    table = new LinearLayout(Context) { Orientation = Orientation.Vertical };
                    var horizontal = new HorizontalScrollView(Context);
                    horizontal.AddView(table);
                    var vertical = new global::Android.Widget.ScrollView(Context);
                    vertical.AddView(horizontal);
                    SetNativeControl(vertical);
                }
                e.NewElement.Refresh += Element_Refresh;
                DrawTable();
            }
        }

        void Element_Refresh(object sender, EventArgs e)
        {
            DrawTable();
        }

        void DrawTable()
        {
            table.RemoveAllViews();
            ITreatmentCardLayout layout = Element.TreatmentCardLayout;
            // Nothing is drawn until the first layout has loaded.
            if (layout == null)
                return;

            List<ITreatmentCardField> fields = layout.Fields.Where(f => f.ShowInDOMO).ToList();
            // The widths set in the column-width editor, as the editor reads them.
            Data.Ocean.OceanFileCache cache = Program.GetOceanCache();
            Dictionary<ITreatmentCardField, int> widths = fields.ToDictionary(f => f, f => TreatmentCardViewModel.CachedColumnWidth(cache, f));

            var header = new LinearLayout(Context);
            header.AddView(HeaderCell(Strings.date, DATE_WIDTH));
            header.AddView(HeaderCell(Strings.type, TYPE_WIDTH));
            foreach (ITreatmentCardField field in fields)
            {
                header.AddView(HeaderCell(field.Code, widths[field]));
            }
            table.AddView(header);

            if (Element.TreatmentCardEntries == null)
                return;

            // The entries come newest first, so the top ten are the ten most recent.
            IEnumerable<ITreatmentCardEntry> entries = Element.ShowAll ? Element.TreatmentCardEntries : Element.TreatmentCardEntries.Take(TOP_TEN);
            foreach (ITreatmentCardEntry entry in entries)
            {
                var row = new LinearLayout(Context);
                TreatmentCardColor type_color;
                // The colours are only there with the treatment card enhancements feature.
                if (Element.TreatmentCardColors != null && Element.TreatmentCardColors.TryGetValue(entry.EntryType, out type_color))
                {
                    row.SetBackgroundColor(type_color.Color.ToColor().ToAndroid());
                }
                row.AddView(Cell(entry.DateTimeFormatted, DATE_WIDTH));
                row.AddView(Cell(entry.EntryTypeCode, TYPE_WIDTH));
                foreach (ITreatmentCardField field in fields)
                {
                    ITreatmentCardEntryField value;
                    entry.Fields.TryGetValue(field.ID, out value);
                    TextView cell = Cell(value?.ValueText, widths[field]);
                    if (value != null)
                    {
                        // A colour of 0 is no colour of the field's own.
                        if (value.BackColor != 0)
                            cell.SetBackgroundColor(value.BackColor.ToColor().ToAndroid());
                        if (value.ForeColor != 0)
                            cell.SetTextColor(value.ForeColor.ToColor().ToAndroid());
                        if (field.Type == TOOTHCHART_TYPE)
                        {
                            // The chart is stored under its entry's uid.
                            string storage_uid = value.EntryID;
                            cell.Click += (sender, e) => Element.OnToothChartTapped(storage_uid);
                        }
                    }
                    row.AddView(cell);
                }
                row.AddView(new TextView(Context) { Text = entry.Text });
                table.AddView(row);
            }
        }

        TextView HeaderCell(string text, int width)
        {
            // The same look as the column-width editor's preview header.
            TextView cell = Cell(text, width);
            cell.SetTextColor(Xamarin.Forms.Color.White.ToAndroid());
            cell.SetBackgroundColor(Xamarin.Forms.Color.Blue.ToAndroid());
            cell.SetTypeface(null, global::Android.Graphics.TypefaceStyle.Bold);
            return cell;
        }

        TextView Cell(string text, int width)
        {
            return new TextView(Context)
            {
                Text = text,
                LayoutParameters = new ViewGroup.LayoutParams((int)Context.ToPixels(width), ViewGroup.LayoutParams.WrapContent)
            };
        }
    }
}
