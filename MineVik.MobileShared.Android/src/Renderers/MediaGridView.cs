/*
 * Shows a MediaGridView's ItemsSource as an Android GridView of thumbnail tiles, each with a title
 * and a share checkbox. MediaGridViewRenderer inflates the grid, gives it a MediaGridAdapter over
 * the same element, routes grid clicks to the element's OnItemSelected, and calls
 * NotifyDataSetChanged when the element raises Refresh. The adapter keeps no copy of the data:
 * Count, GetItem and GetView each walk ItemsSource from the start, so each lookup costs time
 * linear in the item count. Tiles treat items as AquariumPresentationItem, and the checkbox flips
 * the item's IsShared directly.
 */
using System;
using System.ComponentModel;
using Android.Widget;
using Android.Views;
using Android.Graphics;
using Android.Content;
using Android.App;
using Android.Graphics.Drawables;
using Android.Content.Res;
using Java.Lang;
using Exception = System.Exception;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

using MineVik.MobileShared.Android.Renderers;
using MineVik.MobileShared.Views;
using MineVik.MobileShared.Models;

[assembly: ExportRenderer(typeof(MediaGridView), typeof(MineVik.MobileShared.Android.Renderers.MediaGridViewRenderer))]
namespace MineVik.MobileShared.Android.Renderers
{
    /// <summary>
    /// Lets a managed value travel where Android expects a Java object, such as an adapter item or
    /// a view Tag.
    /// </summary>
    public class JavaObjectWrapper<T> : Java.Lang.Object
    {
        public T Obj { get; set; }
    }

    public class MediaGridAdapter : global::Android.Widget.BaseAdapter
	{
        private Context context;
        private MediaGridView grid_view;

        public MediaGridAdapter(Context c, MediaGridView view)
        {
            context = c;
            grid_view = view;
        }

        /// <summary>
        /// Recounted by a full enumeration on every call; a null source gives 0, and every element
        /// is cast to BaseMediaItem.
        /// </summary>
        public override int Count
        {
            get {
                int counter = 0;
                if(grid_view.ItemsSource != null) {
                    foreach (BaseMediaItem item in grid_view.ItemsSource)
                    {
                        counter++;
                    }
                }
                
                return counter;
            }
        }

        /// <summary>
        /// Calls MoveNext until count reaches position; count is the zero-based index of Current.
        /// For example, position 2 stops after three MoveNext calls with count 2. If the source is
        /// shorter, count stays below position and the wrapper holds null.
        /// </summary>
        public override Java.Lang.Object GetItem(int position)
        {
            object found_object = null;
            int count = -1;
            var item_enumerator = grid_view.ItemsSource.GetEnumerator();
            item_enumerator.Reset();
            while (count < position && item_enumerator.MoveNext())
            {
                count += 1; // position equals zero based index
            }

            if(count == position)
            {
                found_object = item_enumerator.Current;
            }

            

            return new JavaObjectWrapper<object>() {  Obj = found_object };
        }

        /// <summary>
        /// The id is the position itself; ItemClicked depends on this when it matches e.Id against
        /// an enumeration index.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        /// <summary>
        /// Finds the item at position by enumerating, then fills either a newly inflated tile or
        /// the recycled convertView with its title, checkbox state and thumbnail.
        /// </summary>
        public override global::Android.Views.View GetView(int position, global::Android.Views.View convertView, ViewGroup parent)
        {
            AquariumPresentationItem item = null;
            LinearLayout wrapper;
            int counter = 0;
            foreach(BaseMediaItem itm in grid_view.ItemsSource)
            {
                if(counter == position)
                {
                    item = itm as AquariumPresentationItem;
                    break;
                }
                counter++;
            }

            // No recycled tile: inflate one, size its image, and attach the checkbox click
            // handler, which happens only here.
            if (convertView == null)
            {
                var inflater = global::Android.App.Application.Context.GetSystemService(Context.LayoutInflaterService) as LayoutInflater;
                wrapper = inflater.Inflate(MobileShared.Resource.Layout.MediaGridItem, null) as LinearLayout;
                var image = wrapper.FindViewById<ImageView>(Resource.Id.mediaItemImage);
                // Raw pixels, not dp: 76*3 = 228 high by 100*3 = 300 wide.
                image.LayoutParameters.Height = 76 * 3;
                image.LayoutParameters.Width = 100 * 3;
                global::Android.Widget.CheckBox cbox = wrapper.FindViewById<global::Android.Widget.CheckBox>(Resource.Id.chkBox);
                cbox.Visibility = grid_view.ShowCheckbox ? ViewStates.Visible : ViewStates.Invisible;
                // Both the unchecked and checked states map to CheckboxColor, so the box keeps one
                // tint either way.
                global::Android.Content.Res.ColorStateList colorStates = new global::Android.Content.Res.ColorStateList(
                    new[]{
                        new int[]{-global::Android.Resource.Attribute.StateChecked},
                        new int[]{global::Android.Resource.Attribute.StateChecked}
                    },
                    new int[]
                    {
                        grid_view.CheckboxColor.ToAndroid(),
                        grid_view.CheckboxColor.ToAndroid()
                    });
                cbox.Checked = item.IsShared;
                cbox.ButtonTintList = colorStates;
                // The Tag carries the item to the click handler, which reads it at click time
                // instead of capturing the item.
                cbox.Tag = new JavaObjectWrapper<AquariumPresentationItem>() { Obj = item };
                // A recycled tile keeps this handler; since it reads the Tag, it flips whichever
                // item the tile currently shows.
                cbox.Click += (sender, e) =>
                {
                    var current = ((JavaObjectWrapper<AquariumPresentationItem>)cbox.Tag).Obj;
                    // Writes the model only; the checkbox's own checked state changes through its
                    // normal click handling.
                    current.IsShared = !current.IsShared;
                };

                var title = wrapper.FindViewById<TextView>(Resource.Id.mediaItemTitle);
                title.Text = string.IsNullOrEmpty(item.Title) ? "" : item.Title;
                if (item.ImageSource != null && item.ImageSource.Length > 0)
                {
                    // The full byte array is decoded on every bind; null or empty bytes fall back
                    // to the aquarium_no_thumbnail drawable.
                    image.SetImageBitmap(BitmapFactory.DecodeByteArray(item.ImageSource, 0, item.ImageSource.Length));
                }
                else
                {
                    image.SetImageResource(Resource.Drawable.aquarium_no_thumbnail);
                }
            }
            else //if convert view is not null we are reusing layout and new values need to be filled in; if we don't when we scroll down or back up the layout is still what it was before
            {
                wrapper = (LinearLayout)convertView;
                var title = wrapper.FindViewById<TextView>(Resource.Id.mediaItemTitle);
                title.Text = string.IsNullOrEmpty(item.Title) ? "" : item.Title;

                global::Android.Widget.CheckBox cbox = wrapper.FindViewById<global::Android.Widget.CheckBox>(Resource.Id.chkBox);
                cbox.Visibility = grid_view.ShowCheckbox ? ViewStates.Visible : ViewStates.Invisible;
                global::Android.Content.Res.ColorStateList colorStates = new global::Android.Content.Res.ColorStateList(
                    new[]{
                        new int[]{-global::Android.Resource.Attribute.StateChecked},
                        new int[]{global::Android.Resource.Attribute.StateChecked}
                    },
                    new int[]
                    {
                        grid_view.CheckboxColor.ToAndroid(),
                        grid_view.CheckboxColor.ToAndroid()
                    });
                cbox.Checked = item.IsShared;
                cbox.ButtonTintList = colorStates;
                // Re-pointing the Tag makes the handler added at first inflation act on the item
                // now shown.
                cbox.Tag = new JavaObjectWrapper<AquariumPresentationItem>() { Obj = item };

                var image = wrapper.FindViewById<ImageView>(Resource.Id.mediaItemImage);
                image.LayoutParameters.Height = 76 * 3;
                image.LayoutParameters.Width = 100 * 3;
                if (item.ImageSource != null && item.ImageSource.Length > 0)
                {
                    image.SetImageBitmap(BitmapFactory.DecodeByteArray(item.ImageSource, 0, item.ImageSource.Length));
                }
                else
                {
                    image.SetImageResource(Resource.Drawable.aquarium_no_thumbnail);
                }
            }
            
            return wrapper;
        }
	}

	public class MediaGridViewRenderer : ViewRenderer<MediaGridView, global::Android.Views.View>
	{
        private MediaGridView view; 
        private GridView native_view;
        private MediaGridAdapter grid_adapter;

        public MediaGridViewRenderer() { }

		protected override void OnElementChanged(ElementChangedEventArgs<MediaGridView> e)		//Important, a call to the base method must be made!!!
		{
			base.OnElementChanged(e);

			// The grid and adapter are built once; later element changes reuse them, and the
			// adapter keeps the element it was created with.
			if (Control == null)
			{
                LayoutInflater inflater = global::Android.App.Application.Context.GetSystemService(Context.LayoutInflaterService) as LayoutInflater;
                native_view = inflater.Inflate(Resource.Layout.MediaGridView, null) as GridView;
                grid_adapter = new MediaGridAdapter(Context, Element);
                native_view.Adapter = grid_adapter;
                native_view.ItemClick += ItemClicked;
                
                SetNativeControl(native_view);
			}

            // Unsubscribes through the cached view field, which still holds the old element at
            // this point.
            if(e.OldElement != null)
            {
                view.Refresh -= RefreshGrid;
            }
            if(e.NewElement != null)
            {
                // This cached element is what ItemClicked and RefreshGrid read.
                view = Element;
                view.Refresh += RefreshGrid;
            }


		}

		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
            base.OnElementPropertyChanged(sender, e);
		}

        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            base.OnSizeChanged(w, h, oldw, oldh);
            // Height is forced to 1000 pixels after each size change, whatever w and h are.
            native_view.LayoutParameters.Height = 1000;
        }
        //https://stackoverflow.com/questions/36397764/xamarin-aquarium-android
        private void ItemClicked(object sender, AdapterView.ItemClickEventArgs e)
        {
            // Maps the clicked row id back to an item by enumerating. Because GetItemId returns
            // the position, id 3 selects the fourth item. If no index matches, OnItemSelected
            // receives null.
            if(view.ItemsSource != null)
            {
                BaseMediaItem itm = null;
                int index = 0;
                foreach(BaseMediaItem item in view.ItemsSource)
                {
                    if(index == e.Id)
                    {
                        itm = item;
                        break;
                    }
                    index++;
                }
                view.OnItemSelected(itm);
            }
        }

        private void RefreshGrid(object sender, EventArgs e)
        {
            // NotifyDataSetChanged makes the grid re-query Count and rebind visible tiles through
            // GetView; a null source skips the refresh.
            if (view.ItemsSource != null)
            {
                grid_adapter.NotifyDataSetChanged();
            }
        }
	}
}
