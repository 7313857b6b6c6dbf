/*
 * Adapts a DragAndDropListView's ItemsSource to an Android list adapter, building each row from
 * the list's ItemTemplate and wrapping it in a TappableViewCellContainer. Items and the count are
 * found by walking the source's enumerator from the start on every call, so a lookup costs time in
 * proportion to the position. SwapItems moves items in the source by calling its Move method
 * through reflection and records the target index in mMobileCellPosition. GetView then draws the
 * row at that position invisible. NotifyDataSetChanged after a move makes the list ask GetView for
 * its rows again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

using Android.App;
using Android.Views;
using Android.Widget;

using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using AView = Android.Views.View;
namespace MineVik.MineVik.Droid
{
    /// <summary>
    /// Carries any managed object through BaseAdapter.GetItem, which must return a
    /// Java.Lang.Object.
    /// </summary>
    public class JavaObjectWrapper<T> : Java.Lang.Object
    {
        public T Obj { get; set; }
    }

    public class DragAndDropListViewAdaptor : BaseAdapter, IDraggableListAdapter
    {
        /// <summary>
        /// Position that GetView draws invisible; Int32.MinValue, set in the constructor, matches
        /// no row, so every row shows.
        /// </summary>
        public int mMobileCellPosition { get; set; }

        private readonly DragAndDropListView _list_view;
        
        private DataTemplate last_template;
        private Activity _context;

        public DragAndDropListViewAdaptor(Activity context, DragAndDropListView list_view)
        {
            _context = context;
            _list_view = list_view;
            mMobileCellPosition = Int32.MinValue;
        }

        /// <summary>
        /// Advances until _position reaches position; e.g. position 2 takes three MoveNext calls
        /// and yields the third item. If the source runs out first, _position stays below position
        /// and the wrapper holds null.
        /// </summary>
        public override Java.Lang.Object GetItem(int position)
        {
            object item = null;
            IEnumerator enumerator = _list_view.ItemsSource.GetEnumerator();

            int _position = -1;
            enumerator.Reset();
            for (; _position < position && enumerator.MoveNext(); _position++);

            if (_position == position)
            {
                item = enumerator.Current;
            }
            
            return new JavaObjectWrapper<object>() { Obj = item };
        }

        /// <summary>
        /// The id is the position itself, so an item's id changes when it is moved.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        public TappableViewCell GetCell(int position)
        {
           return  null;
       }
        

        public override AView GetView(int position, AView convertView, ViewGroup parent)
        {
            AView cell = convertView;
            var item = (this.GetItem(position) as JavaObjectWrapper<object>).Obj;
            

            ViewCell _cell;
           
                // convertView is never reused: every call builds a new cell and renderer from the
                // template (or the one a template selector picks for the item).
                _cell = _list_view.ItemTemplate.CreateContent(item, _list_view) as ViewCell;
                // A template that does not produce a ViewCell leaves cell as convertView, which may
                // be null.
                if (_cell != null)
                {
                    _cell.BindingContext = item;
                _cell.Parent = _list_view;
                    var renderer = Platform.CreateRenderer(_cell.View);
                    cell = new TappableViewCellContainer(_context, _cell, renderer, _list_view);
                }
              

            if(cell != null)
            {
                // The row at mMobileCellPosition is hidden, every other row is shown, and any
                // vertical offset left on the view is cleared.
                cell.Visibility = (mMobileCellPosition == position) ? ViewStates.Invisible : ViewStates.Visible;
                cell.TranslationY = 0f;
            }

            return cell;
        }

        /// <summary>
        /// Counts by enumerating the whole source on every read.
        /// </summary>
        public override int Count
        {
            get
            {
                IEnumerator enumerator = _list_view.ItemsSource.GetEnumerator();

                enumerator.Reset();
                var count=0;

                while (enumerator.MoveNext())
                {
                    count = count + 1;
                }

                return count;
            }
        }

        /// <summary>
        /// Only sources whose type has a public Move method are changed; for others nothing happens
        /// and no refresh is sent. E.g. SwapItems(1, 3) invokes Move(1, 3) and then hides row 3.
        /// </summary>
        public void SwapItems(int indexOne, int indexTwo)
        {
            var itemType = _list_view.ItemsSource.GetType();
            MethodInfo method = itemType.GetMethod("Move");

            if (method != null)
            {
                object[] param = { indexOne, indexTwo };
                method.Invoke(_list_view.ItemsSource, param);
                mMobileCellPosition = indexTwo;

                NotifyDataSetChanged();
            }
        }
    }
}
