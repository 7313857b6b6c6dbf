using System;
using Android.Content;
using Android.Views;
using Xamarin.Forms.Platform.Android;
using MineVik.Utility;

using AView = Android.Views.View;
namespace MineVik.MineVik.Droid
{
    /// <summary>
    /// Class that allows the cell to respond to single and double taps
    /// </summary>
    public class TappableViewCellContainer : ViewGroup
    {
        // Tapped view
        Xamarin.Forms.View _formsView;
        // Cell renderer
        readonly Xamarin.Forms.Platform.Android.IVisualElementRenderer _renderer;
        // Hosted cell
        Xamarin.Forms.ViewCell _cell;
        /// <summary>
        /// Supplies HasUnevenRows and RowHeight for measuring.
        /// </summary>
        private readonly DragAndDropListView _list_view;

        /// <summary>
        /// Setting Cell also points _formsView at the new cell's View.
        /// </summary>
        public Xamarin.Forms.ViewCell Cell
        {
            get
            {
                return _cell;
            }
            set
            {
                _cell = value;
                _formsView = _cell.View;
            }
        }

        public TappableViewCellContainer(Context context,
            Xamarin.Forms.ViewCell cell, Xamarin.Forms.Platform.Android.IVisualElementRenderer renderer, DragAndDropListView list_view)
            : base(context)
        {

            Cell = cell;

            _formsView = Cell.View;
            _renderer = renderer;
            _list_view = list_view;
            // The renderer's native view group is this container's only child.
            AddView(_renderer.ViewGroup);
        }

        /// <summary>
        /// Converts the width from pixels to Forms units and lays out the Forms view: at its
        /// requested height with uneven rows, at 45 units when RowHeight is -1, and otherwise at
        /// RowHeight. E.g. a 1080 px width at density 3 gives 360 units, and a 45-unit row then
        /// reports 135 px.
        /// </summary>
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            var context = Context;
            var listview = _list_view;
           
            double width = AView.MeasureSpec.GetSize(widthMeasureSpec);
            double convertedWidth = context.FromPixels(width);

            if (listview.HasUnevenRows)
            {
                var sizeRequest = _formsView.GetSizeRequest(convertedWidth, double.PositiveInfinity);
                _formsView.Layout(new Xamarin.Forms.Rectangle(0, 0, convertedWidth, sizeRequest.Request.Height));
            }
            else if (listview.RowHeight == -1)
                _formsView.Layout(new Xamarin.Forms.Rectangle(0, 0, convertedWidth, 45));
            else
                _formsView.Layout(new Xamarin.Forms.Rectangle(0, 0, convertedWidth, listview.RowHeight));

            double desiredWidth = _formsView.Width;
            int widthSpec = AView.MeasureSpec.MakeMeasureSpec((int)Context.ToPixels(desiredWidth), MeasureSpecMode.Exactly);
            double desiredHeight = _formsView.Height;
            int HeightSpec = AView.MeasureSpec.MakeMeasureSpec((int)Context.ToPixels(desiredHeight), MeasureSpecMode.Exactly); // mesure view

            // The child is measured with the specs this container received, while the container
            // reports the Forms view's size converted to pixels.
            _renderer.ViewGroup.Measure(widthMeasureSpec, heightMeasureSpec);
            SetMeasuredDimension(widthSpec, HeightSpec);
        }

        /// <summary>
        /// Only asks the renderer to update its layout; any exception it throws is swallowed.
        /// </summary>
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            try
            {
                _renderer.UpdateLayout();
            }
            catch (Exception ex)
            {
               
            };
        }

        // Handles tapped events, passes them to Forms
        public void Tapped()
        {
            ((TappableViewCell)Cell).TappedItem();
        }
    }
}
