/*
 * Places the visible children in rows, left to right, and wraps when the next child would pass the
 * width. Measuring and layout share Arrange. When measuring, it only adds up sizes; when laying
 * out, it also places each child, offset by the layout's origin.
 */
using System;
using Xamarin.Forms;

namespace MineVik.MineVik
{
    /// <summary>
    /// Lays its children out left to right and starts a new row when the next child does not fit;
    /// Spacing separates children and rows.
    /// </summary>
    public class WrapLayout : Layout<View>
    {
        public double Spacing { get; set; } = 5;

        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            return new SizeRequest(Arrange(widthConstraint, false, 0, 0));
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            Arrange(width, true, x, y);
        }

        Xamarin.Forms.Size Arrange(double width, bool place, double x0, double y0)
        {
            double x = 0, y = 0, row_height = 0, widest = 0;
            foreach (var child in Children)
            {
                if (!child.IsVisible)
                    continue;
                var request = child.Measure(width, double.PositiveInfinity).Request;
                // A row always takes its first child, even one wider than the layout. With width
                // 100, Spacing 5 and three children 40 wide, the first two go at 0 and 45, and the
                // third wraps because 90 + 40 > 100.
                if (x > 0 && x + request.Width > width)
                {
                    x = 0;
                    y += row_height + Spacing;
                    row_height = 0;
                }
                if (place)
                    LayoutChildIntoBoundingRegion(child, new Rectangle(x0 + x, y0 + y, request.Width, request.Height));
                x += request.Width + Spacing;
                widest = Math.Max(widest, x - Spacing);
                row_height = Math.Max(row_height, request.Height);
            }
            // With an unbounded width, the widest row is reported, without its trailing spacing.
            return new Xamarin.Forms.Size(double.IsInfinity(width) ? widest : width, y + row_height);
        }
    }
}
