/*
 * Shows a horizontally scrolling strip of rounded 56-unit thumbnails, one for each byte array
 * bound to Images, each with a round delete button pushed past its top-right corner. Assigning
 * Images rebuilds the strip and subscribes to the new collection if it raises change
 * notifications; after that, Add, Remove and Reset events are applied on the main thread.
 * view_dict links each array instance to its thumbnail so that removals can find it. Tapping a
 * thumbnail raises ImageSelected. The delete button animates the thumbnail out and raises
 * ImageDeleted, but the thumbnail leaves the layout only when the array leaves the collection.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MineVik.MobileShared;
using NControl.Controls;
using Xamarin.Forms;

namespace MineVik.MobileShared.Views
{
    public class HorizontalImageListView : BarlessScrollView
    {
        /// <summary>
        /// This color is read only when a thumbnail is built, so a later change colors new delete
        /// buttons but leaves existing ones as they are.
        /// </summary>
        public static readonly BindableProperty DeleteColorProperty =
            BindableProperty.Create ("DeleteColor", typeof (Color), typeof (HorizontalImageListView),
                Color.Black, BindingMode.TwoWay);

        public Color DeleteColor
        {
            get { return (Color)GetValue (DeleteColorProperty); }
            set { SetValue (DeleteColorProperty, value); }
        }
        /// <summary>
        /// Its change callback, OnImagesChanged, moves the collection subscription to the new value
        /// and rebuilds the strip.
        /// </summary>
        public static readonly BindableProperty ImagesProperty =
            BindableProperty.Create ("Images", typeof (IEnumerable<Byte[]>), typeof (HorizontalImageListView),
                null, BindingMode.TwoWay, null, OnImagesChanged);

        public event EventHandler<ContentEventArgs> ImageSelected;
        public event EventHandler<ContentEventArgs> ImageDeleted;

        public IEnumerable<Byte[]> Images
        {
            get { return (IEnumerable<Byte[]>)GetValue (ImagesProperty); }
            set { SetValue (ImagesProperty, value); }
        }

        /// <summary>
        /// The row that holds every thumbnail wrapper; the constructor sets it as the scroll
        /// content.
        /// </summary>
        protected StackLayout layout;

        /// <summary>
        /// Side length used for the image, its frame and the wrapper, as both the requested size
        /// and the minimum size.
        /// </summary>
        int thumb_dimen = 56;

        public HorizontalImageListView ()
        {
            layout = new StackLayout {
                Spacing = 10,
                Margin = new Thickness (10, 0, 10, 0),
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            // Uses the default comparer, so arrays are keyed by reference: two arrays with equal
            // contents are separate entries.
            view_dict = new Dictionary<Byte[], AbsoluteLayout> ();

            Orientation = ScrollOrientation.Horizontal;
            HorizontalOptions = LayoutOptions.FillAndExpand;

            Content = layout; 
        }

        /// <summary>
        /// Rebuilds every thumbnail from Images. view_dict is cleared first, and an array instance
        /// met again keeps only its first view in the dictionary.
        /// </summary>
        void UpdateItems ()
        {
            layout.Children.Clear ();
            view_dict.Clear ();
            if (Images != null) {
                foreach (var item in Images) {
                    var img = CreateImageFrame (item);
                    layout.Children.Add (img);
                    // If the same array appears twice, both thumbnails are shown but only the
                    // first is tracked, so a later Remove or Reset leaves the second one in place.
                    if (!view_dict.ContainsKey (item))
                        view_dict.Add (item, img);
                }
            }
        }

        Dictionary<Byte[], AbsoluteLayout> view_dict;

        AbsoluteLayout CreateImageFrame (Byte[] img_s)
        {
            var img = new Image {
                Margin = 0,
                Source = ImageSource.FromStream (() => { return new MemoryStream (img_s); }),
                Aspect = Aspect.AspectFill,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.End,
                MinimumHeightRequest = thumb_dimen,
                HeightRequest = thumb_dimen,
                MinimumWidthRequest = thumb_dimen,
                WidthRequest = thumb_dimen
            };
            var content = new Frame {
                Padding = 0,
                HasShadow = false,
                CornerRadius = 5,
                BorderColor = Color.Transparent,
                IsClippedToBounds = true,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.End,
                MinimumHeightRequest = thumb_dimen,
                HeightRequest = thumb_dimen,
                MinimumWidthRequest = thumb_dimen,
                WidthRequest = thumb_dimen,
                Content = img
            };
            // A tap anywhere on the frame reports the same array instance the thumbnail was built
            // from.
            content.GestureRecognizers.Add (new TapGestureRecognizer {
                Command = new Command (() =>
                {
                    OnImageSelected (img_s);
                })
            }
            );
            // The negative top and right margins shift the 30-unit button up and to the right,
            // past the thumbnail's corner.
            var clearBtn = new ViewButton {
                Margin = new Thickness (0, -10, -10, 0),
                ShapeType = ShapeType.Circle,
                Color = DeleteColor,
                StrokeWidth = 0,
                WidthRequest = 30,
                MinimumWidthRequest = 30,
                HeightRequest = 30,
                MinimumHeightRequest = 30,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
                View = new CrossIcon {
                    LineWidth = 2,
                    LineHeight = 12,
                    IconColor = Color.White
                }
            };

            var wrapper = new AbsoluteLayout {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                MinimumHeightRequest = thumb_dimen,
                HeightRequest = thumb_dimen,
                MinimumWidthRequest = thumb_dimen,
                WidthRequest = thumb_dimen
            };
            // Both children get the proportional rectangle 0,0,1,1 under AbsoluteLayoutFlags.All,
            // so each spans the whole wrapper; the button, added second, is layered above the
            // frame.
            wrapper.Children.Add (content, new Rectangle { X = 0, Y = 0, Width = 1, Height = 1 }, AbsoluteLayoutFlags.All);
            wrapper.Children.Add (clearBtn, new Rectangle { X = 0, Y = 0, Width = 1, Height = 1 }, AbsoluteLayoutFlags.All);
            // Both 250 ms animations run together, and the event fires only after both finish. The
            // wrapper then stays in the layout, invisible at scale 0, until a Remove or a rebuild
            // drops it.
            clearBtn.Clicked += async (sender, e) => {
                await Task.WhenAll (wrapper.ScaleTo (0.0, 250), wrapper.FadeTo (0.0, 250));
                OnImageDeleted (img_s);
            };
            return wrapper;
        }

        /// <summary>
        /// Only Add, Remove and Reset change the strip; Replace and Move leave it as it is. Each
        /// branch posts its work to the main thread, so layout changes run on the UI thread
        /// whatever thread raised the event.
        /// </summary>
        private void OnCollectionChanged (object sender, NotifyCollectionChangedEventArgs e)
        {
            try {
                if (e.Action == NotifyCollectionChangedAction.Add) {
                    Device.BeginInvokeOnMainThread (() => {
                        if (e.NewItems != null) {
                            // New thumbnails are always appended at the end whatever
                            // NewStartingIndex holds, so an item inserted in the middle of the
                            // collection shows up last.
                            foreach (var item in e.NewItems) {
                                var itm = item as Byte[];
                                var img = CreateImageFrame (itm);
                                layout.Children.Add (img);
                                if (!view_dict.ContainsKey (itm))
                                    view_dict.Add (itm, img);
                            }
                        }
                    });
                } else if (e.Action == NotifyCollectionChangedAction.Remove) {
                    Device.BeginInvokeOnMainThread (() => {
                        foreach (var item in e.OldItems) {
                            // An array that has no tracked thumbnail is skipped.
                            AbsoluteLayout img;
                            view_dict.TryGetValue ((Byte[])item, out img);
                            if (img != null) {
                                layout.Children.Remove (img);
                                view_dict.Remove ((Byte[])item);
                            }
                        }
                    });
                } else if (e.Action == NotifyCollectionChangedAction.Reset) {
                    Device.BeginInvokeOnMainThread (() => {
                        // Reset removes only tracked thumbnails and does not rebuild from Images,
                        // so after the collection is cleared the strip is empty.
                        foreach (var item in view_dict.Values) {
                            if (item != null) {
                                layout.Children.Remove (item);
                            }
                        }
                        view_dict.Clear ();
                    });
                }
            } catch (Exception) {

            }
        }

        /// <summary>
        /// Unsubscribes from the old collection before subscribing to the new one, so the old list
        /// can no longer change this view, and then rebuilds. Example: binding a three-item
        /// observable list shows three thumbnails, and adding a fourth item later appends one more.
        /// </summary>
        private static void OnImagesChanged (BindableObject obj, object oldValue, object newValue)
        {
            var view = obj as HorizontalImageListView;
            if (oldValue is INotifyCollectionChanged) {
                (oldValue as INotifyCollectionChanged).CollectionChanged -= view.OnCollectionChanged;
            }
            if (view.Images is INotifyCollectionChanged) {
                (view.Images as INotifyCollectionChanged).CollectionChanged += view.OnCollectionChanged;
            }
            view.UpdateItems ();
        }

        void OnImageSelected (object img_data)
        {
            // Does nothing when no handler is attached. Content is the array instance the
            // thumbnail was built from, so a handler can find the item by reference.
            if (ImageSelected != null) {
                ImageSelected (this, new ContentEventArgs { Content = img_data });
            }
        }
        void OnImageDeleted (object img_data)
        {
            // Removing the reported array from an observable Images collection is what takes the
            // faded thumbnail out of the layout.
            if (ImageDeleted != null) {
                ImageDeleted (this, new ContentEventArgs { Content = img_data });
            }
        }
    }
}
