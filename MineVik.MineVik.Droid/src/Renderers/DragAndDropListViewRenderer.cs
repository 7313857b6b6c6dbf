using System;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(MineVik.MineVik.DragAndDropListView), typeof(MineVik.MineVik.Droid.Renderers.DragAndDropListViewRenderer))]
namespace MineVik.MineVik.Droid.Renderers
{
    /// <summary>
    /// Lets a long press pick up a row of a DragAndDropListView and a drag move it over the others.
    /// The rows come from a DragAndDropListViewAdaptor, which hides the picked-up row and moves its
    /// item in the items source; lifting the finger drops it and tells the list (ItemDropped).
    /// </summary>
    public class DragAndDropListViewRenderer : ListViewRenderer
    {
        // Its mMobileCellPosition is the row being dragged (the one it hides); negative while no row
        // is picked up.
        private IDraggableListAdapter _adapter;

        public DragAndDropListViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.ListView> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                var adaptor = new DragAndDropListViewAdaptor((Activity)Context, (DragAndDropListView)e.NewElement);
                _adapter = adaptor;
                Control.Adapter = adaptor;
                Control.ItemLongClick += OnItemLongClick;
                Control.Touch += OnTouch;
            }
        }

        private void OnItemLongClick(object sender, AdapterView.ItemLongClickEventArgs e)
        {
            _adapter.mMobileCellPosition = e.Position;
            _adapter.NotifyDataSetChanged();
        }

        private void OnTouch(object sender, TouchEventArgs e)
        {
            // Without a picked-up row the touch is left to the list (scrolling, taps).
            if (_adapter.mMobileCellPosition < 0)
            {
                e.Handled = false;
                return;
            }

            if (e.Event.Action == MotionEventActions.Move)
            {
                // Over another row the dragged item takes that row's place.
                int position = Control.PointToPosition((int)e.Event.GetX(), (int)e.Event.GetY());
                if (position >= 0 && position != _adapter.mMobileCellPosition)
                {
                    _adapter.SwapItems(_adapter.mMobileCellPosition, position);
                }
            }
            else if (e.Event.Action == MotionEventActions.Up)
            {
                _adapter.mMobileCellPosition = Int32.MinValue;
                _adapter.NotifyDataSetChanged();
                ((DragAndDropListView)Element).ItemDropped();
            }

            e.Handled = true;
        }
    }
}
