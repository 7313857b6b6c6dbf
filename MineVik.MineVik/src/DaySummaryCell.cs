/*
 * Builds a 35-unit summary row for one appointment type: a colored bar, the type's code, its
 * description and a large count. Type is bound three times, each through a different converter, so
 * the bar color, code and description all come from the same value. The count comes from Count.
 */
using System;

using Xamarin.Forms;

namespace MineVik.MineVik
{
    internal class DaySummaryCell : ViewCell
    {
        public DaySummaryCell()
        {
            var bar = new BoxView();
            bar.WidthRequest = 10;
            bar.SetBinding(BoxView.ColorProperty, new Binding("Type", BindingMode.Default, new IAppointmentTypeColorExtractConverter()));

            // Tail truncation keeps a long code on one line inside the narrow 1-star column, so it
            // does not wrap past the fixed 35-unit row height.
            var code = new Label
            {
                FontSize = 12,
                TextColor = Color.Black,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            code.SetBinding(Label.TextProperty, new Binding("Type", BindingMode.Default, new IAppointmentTypeCodeExtractConverter()));

            var description = new Label
            {
                FontSize = 12,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                VerticalTextAlignment = TextAlignment.Center
            };
            description.SetBinding(Label.TextProperty, new Binding("Type", BindingMode.Default, new IAppointmentTypeDescriptionExtractConverter()));

            var count = new Label
            {
                FontSize = 24,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                VerticalTextAlignment = TextAlignment.Center
            };
            count.HorizontalOptions = LayoutOptions.CenterAndExpand;
            count.SetBinding(Label.TextProperty, new Binding("Count", BindingMode.Default, new IAppointmentTypeSummaryCountExtractConverter()));

            var grid = new Grid { ColumnSpacing = 5, RowSpacing = 0 };
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(35, GridUnitType.Absolute) });
            // For a 325-wide row, the bar takes 10 units and three 5-unit gaps take 15, leaving
            // 300. That space is split 1:4:1, so the code and count columns get 50 each and the
            // description gets 200.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Absolute) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.Children.Add(bar, 0, 0);
            grid.Children.Add(code, 1, 0);
            grid.Children.Add(description, 2, 0);
            grid.Children.Add(count, 3, 0);

            View = grid;
        }
    }
}
