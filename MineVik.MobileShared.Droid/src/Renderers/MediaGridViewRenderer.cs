/*
 * Shows a MediaGridView as a native GridView inflated from the MediaGridView layout and fed by
 * MediaGridAdapter, which reads the element's ItemsSource directly. The renderer listens to the
 * element's Refresh event to tell the adapter its data changed. A grid tap becomes an
 * OnItemSelected call on the element with the item at that position. Each cell comes from the
 * MediaGridItem layout and shows the item's title, a thumbnail decoded from ImageSource bytes or a
 * fallback drawable, and a check box bound to IsShared. JavaObjectWrapper carries managed objects
 * through Java-typed slots such as view tags and GetItem results.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using MineVik.MobileShared.Droid.Renderers;
using MineVik.MobileShared.Models;
using MineVik.MobileShared.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Content;
using Android.Widget;
using Android.Views;
using Android.App;
using Android.Content.Res;
using Android.Graphics;
using AView = Android.Views.View;
using Key = MineVik.MobileShared.Models.Key;
using ContentPage = Xamarin.Forms.ContentPage;


[assembly: ExportRenderer(typeof(MediaGridView), typeof(MediaGridViewRenderer))]

namespace MineVik.MobileShared.Droid.Renderers
{
    public class MediaGridViewRenderer : ViewRenderer<MediaGridView, global::Android.Views.View>
    {
        private MediaGridView view;
        private GridView native_view;
        private MediaGridAdapter grid_adapter;

        public MediaGridViewRenderer()
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<MediaGridView> e)
        {
            base.OnElementChanged(e);
            // The native grid and adapter are made once, on the first attach; the adapter keeps
            // the element passed at that time.
            if (Control == null)
            {
                var inflater = Android.App.Application.Context.GetSystemService(Context.LayoutInflaterService) as LayoutInflater;
                native_view = (inflater.Inflate(Resource.Layout.MediaGridView, null)) as GridView;
                grid_adapter = new MediaGridAdapter(Context, Element);
                native_view.Adapter = grid_adapter;
				native_view.ItemClick += ItemClicked;
                SetNativeControl(native_view);
            }

            // Refresh moves from the old element to the new one, so only the current element can
            // trigger a rebind.
            if (e.OldElement != null)
            {
                view.Refresh -= RefreshGrid;
            }

            if (e.NewElement != null)
            {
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
	
			// Each size change sets the grid's layout height to a fixed 1000 pixels.
			native_view.LayoutParameters.Height = 1000;
        }

        /// <summary>
        /// e.Id equals the tapped position because the adapter's GetItemId returns the position.
        /// The loop walks ItemsSource to that index, so Id 2 selects the third item. If the source
        /// is shorter, item stays null and OnItemSelected receives null.
        /// </summary>
        private void ItemClicked(object sender, AdapterView.ItemClickEventArgs e)
        {
            if(view.ItemsSource != null)
            {
                Models.BaseMediaItem item = null;
				int count = 0;
				foreach (var i in view.ItemsSource)
                {
					if (count == e.Id)
                    {
                        item = i;
                        break;
                    }
					count++;
                }
				view.OnItemSelected(item);
            }
        }

        /// <summary>
        /// Tells the grid to rebind its cells from ItemsSource; nothing happens while ItemsSource
        /// is null.
        /// </summary>
        private void RefreshGrid(object sender, EventArgs e)
        {
            if (view.ItemsSource != null)
            {
                grid_adapter.NotifyDataSetChanged();
            }
        }
    }


    /// <summary>
    /// Adapter that reads MediaGridView.ItemsSource on every call instead of keeping a copy. Its
    /// count and cells therefore follow the current sequence after a data-set-changed notice.
    /// </summary>
    public class MediaGridAdapter : BaseAdapter
    {
        Context context;
        private MediaGridView grid_view;
   
        public MediaGridAdapter(Context c, MediaGridView view)
        {
            context = c;
            grid_view = view;
        }

		/// <summary>
		/// Counts by full enumeration on every call; a null ItemsSource gives 0.
		/// </summary>
		public override int Count
        {
            get {
                int count_items = 0;
                if(grid_view.ItemsSource != null)
                {
                    foreach (var item in grid_view.ItemsSource)
                    {
                        count_items++;
                    }
                }
                return count_items; 
            }
        }

        /// <summary>
        /// counter starts at -1 and rises with each successful MoveNext, so it equals position only
        /// when that index exists. For position 2, three moves give 0, 1, 2 and Current is the
        /// third item. A shorter sequence leaves the wrapper's Obj null.
        /// </summary>
        public override Java.Lang.Object GetItem(int position)
        {
            object return_item = null;
            int counter = -1;
            var enumerator = grid_view.ItemsSource.GetEnumerator();

            enumerator.Reset();
            while(counter < position && enumerator.MoveNext())
            {
                counter++;
            }

            if(counter == position)
            {
                return_item = enumerator.Current;
            }

            return new JavaObjectWrapper<object> { Obj = return_item } as Java.Lang.Object;
        }

        /// <summary>
        /// The position doubles as the id, which ItemClicked relies on.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        /// <summary>
        /// Finds the item at position by walking ItemsSource; the as-cast gives null for items that
        /// are not AquariumPresentationItem. A new cell is inflated when no recycled view is
        /// passed; otherwise the recycled one is refilled. In both branches the image is sized 300
        /// by 228 pixels, and the check box's visibility, tint, state and tag are refreshed.
        /// </summary>
        public override AView GetView(int position, AView convertView, ViewGroup parent)
        {
            LinearLayout return_layout;
            ImageView image_view;
            TextView title_view;
            CheckBox chk_box;
            int count = 0;

            AquariumPresentationItem item = null;
            foreach (var i in grid_view.ItemsSource)
            {
                if (count == position)
                {
                    item = i as AquariumPresentationItem;
                    break;
                }
                count++;
            }

            if (convertView == null)
            {
                var inflater = Android.App.Application.Context.GetSystemService(Context.LayoutInflaterService) as LayoutInflater;
                return_layout = inflater.Inflate(Resource.Layout.MediaGridItem, null) as LinearLayout;
                image_view = return_layout.FindViewById<ImageView>(Resource.Id.mediaItemImage);
                image_view.LayoutParameters.Height = 228;
                image_view.LayoutParameters.Width = 300;

                chk_box = return_layout.FindViewById<CheckBox>(Resource.Id.chkBox);
                chk_box.Visibility = grid_view.ShowCheckbox ? ViewStates.Visible : ViewStates.Invisible;
                // Unchecked and checked states both get CheckboxColor, so the box tint does not
                // change with its state.
                ColorStateList color_state = new ColorStateList(new int[][] { new int[] { -global::Android.Resource.Attribute.StateChecked }, new int[] { global::Android.Resource.Attribute.StateChecked } }, new int[]{ grid_view.CheckboxColor.ToAndroid(),
                                                                                                                                                                              grid_view.CheckboxColor.ToAndroid()});
                chk_box.Checked = item.IsShared;
                chk_box.ButtonTintList = color_state;
				// The click handler reads the item currently bound to this view from its tag and flips
				// its IsShared flag.
				chk_box.Tag = new JavaObjectWrapper<AquariumPresentationItem> { Obj = item };
				// Attached only when a cell is first inflated. Recycled cells keep this handler,
				// which reads whatever item the tag holds at click time.
				chk_box.Click += (sender, args) => {
					var bound_item = ((JavaObjectWrapper<AquariumPresentationItem>)((AView)sender).Tag).Obj;
					// Flips the bound item's flag on each click; the box's Checked state is read
					// back from IsShared only when the cell is bound again.
					bound_item.IsShared = bound_item.IsShared ? false : true;
				};

				title_view = return_layout.FindViewById<TextView>(Resource.Id.mediaItemTitle);
                // A null or empty title is shown as an empty string.
                title_view.Text = string.IsNullOrEmpty(item.Title) ? "" : item.Title;

                // The image bytes are decoded on every bind; a null or zero-length array shows the
                // aquarium_no_thumbnail drawable instead.
                if (item.ImageSource != null && item.ImageSource.Length > 0)
                    image_view.SetImageBitmap(BitmapFactory.DecodeByteArray(item.ImageSource, 0, item.ImageSource.Length));
                else
                    image_view.SetImageResource(Resource.Drawable.aquarium_no_thumbnail);
            }
            else
            {
                return_layout = (LinearLayout)convertView;
                title_view = return_layout.FindViewById<TextView>(Resource.Id.mediaItemTitle);
                title_view.Text = string.IsNullOrEmpty(item.Title) ? "" : item.Title;

                chk_box = return_layout.FindViewById<CheckBox>(Resource.Id.chkBox);
                chk_box.Visibility = grid_view.ShowCheckbox ? ViewStates.Visible : ViewStates.Invisible;
                ColorStateList color_state = new ColorStateList(new int[][] { new int[] { -global::Android.Resource.Attribute.StateChecked }, new int[] { global::Android.Resource.Attribute.StateChecked } }, new int[]{ grid_view.CheckboxColor.ToAndroid(),
                                                                                                                                                                       grid_view.CheckboxColor.ToAndroid()});
                chk_box.Checked = item.IsShared;
                chk_box.ButtonTintList = color_state;
                // Resetting the tag points the handler added at inflation to the item this
                // recycled cell now shows.
                chk_box.Tag = new JavaObjectWrapper<AquariumPresentationItem> { Obj = item };

                image_view = return_layout.FindViewById<ImageView>(Resource.Id.mediaItemImage);
                image_view.LayoutParameters.Height = 228;
                image_view.LayoutParameters.Width = 300;
                if (item.ImageSource != null && item.ImageSource.Length > 0)
                    image_view.SetImageBitmap(BitmapFactory.DecodeByteArray(item.ImageSource, 0, item.ImageSource.Length));
                else
                    image_view.SetImageResource(Resource.Drawable.aquarium_no_thumbnail);
            }
            return return_layout;
        }
    }

    /// <summary>
    /// Lets a managed value of any type sit where Android expects a Java object; Obj holds that
    /// value.
    /// </summary>
    public class JavaObjectWrapper<T>:Java.Lang.Object
    {
        public T Obj { get; set; }
    }
}
