/*
 * Builds one appointment row for a day list: a colored bar, a time-and-code column, and a round
 * thumbnail with name and status, all in a single 60-unit grid row. Each control binds to a
 * property of the cell's BindingContext, so the item that the hosting list assigns supplies every
 * value. Type feeds both the bar color and the code text, each through its own converter.
 */
using System;

using ImageCircle.Forms.Plugin.Abstractions;

using Xamarin.Forms;
using MineVik.MobileShared.Converters;

namespace MineVik.MineVik
{
    internal class DayListCell : ViewCell
    {
        public DayListCell()
        {
            var bar = new BoxView();
            bar.WidthRequest = 10;
            // The bar fills the fixed 10-unit first grid column, and its color comes from the
            // item's Type through the converter rather than a fixed value.
            bar.SetBinding(BoxView.ColorProperty, new Binding("Type", BindingMode.Default, new IAppointmentTypeColorExtractConverter()));

            var time = new Label { FontSize = 12, TextColor = Color.Black };
            // StartAndExpand lets the time label take the stack's spare height. Together with the
            // code label set to End, this keeps the time at the top and the code at the bottom of
            // the 60-unit row.
            time.VerticalOptions = LayoutOptions.StartAndExpand;
            time.SetBinding(Label.TextProperty, "TimeFormatted");

            var code = new Label { FontSize = 12, TextColor = Color.Black };
            code.VerticalOptions = LayoutOptions.End;
            code.SetBinding(Label.TextProperty, new Binding("Type", BindingMode.Default, new IAppointmentTypeCodeExtractConverter()));

            var timeLayout = new StackLayout();
            timeLayout.Children.Add(time);
            timeLayout.Children.Add(code);

            var thumbImage = new CircleImage
            {
                Aspect = Aspect.AspectFill,
                BorderColor = Color.FromHex(global::MineVik.MineVik.Resources.Colors.prof_image_border_color),
                BorderThickness = 1f
            };
            thumbImage.HeightRequest = 48;
            thumbImage.WidthRequest = 48;
            thumbImage.VerticalOptions = LayoutOptions.Center;
            thumbImage.HorizontalOptions = LayoutOptions.Center;
            // The converter is constructed with an image file name, and the bound ThumbImage value
            // passes through it to become the image source.
            thumbImage.SetBinding(Image.SourceProperty, new Binding("ThumbImage", BindingMode.Default, new ByteToImageFieldConverter("profile_default.png")));

            var indexName = new Label
            {
                FontSize = 18,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                VerticalTextAlignment = TextAlignment.Center
            };
            indexName.VerticalOptions = LayoutOptions.EndAndExpand;
            indexName.SetBinding(Label.TextProperty, "PatientIndexName");

            var status = new Label { FontSize = 12, TextColor = Color.Gray, FontAttributes = FontAttributes.Bold };
            status.VerticalOptions = LayoutOptions.StartAndExpand;
            status.SetBinding(Label.TextProperty, new Binding("Status", BindingMode.Default, new IAppointmentTypeStatusExtractConverter()));

            // A spacing of -3 overlaps the two labels by 3 units, which tightens the name against
            // the status line below it.
            var nameLayout = new StackLayout { Spacing = -3 };
            nameLayout.VerticalOptions = LayoutOptions.Center;
            nameLayout.Children.Add(indexName);
            nameLayout.Children.Add(status);

            var detailLayout = new StackLayout { Spacing = 15, Orientation = StackOrientation.Horizontal };
            detailLayout.VerticalOptions = LayoutOptions.Center;
            detailLayout.Children.Add(thumbImage);
            detailLayout.Children.Add(nameLayout);

            var grid = new Grid { ColumnSpacing = 5, RowSpacing = 0 };
            // For a 320-wide row, the 10-unit bar and two 5-unit gaps leave 300 units. That space
            // is split 1:4, giving 60 to the time column and 240 to the details.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60, GridUnitType.Absolute) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Absolute) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) });
            grid.Children.Add(bar, 0, 0);
            grid.Children.Add(timeLayout, 1, 0);
            grid.Children.Add(detailLayout, 2, 0);

            View = grid;
        }
    }
}
