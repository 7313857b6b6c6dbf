/*
 * Shows a horizontally scrolling strip of square tiles: a camera tile first, one PreviewFrame per
 * GalleryPreviewItem, and a gallery tile last. Tapping a tile raises TakePicture, PicturePicker or
 * SelectedImage, and SelectedImage carries the tapped item as its Content. Assigning
 * PreviewThumbnails moves the change subscription from the old collection to the new one and
 * rebuilds the whole strip. Later Add, Remove and Reset notifications edit the strip one tile at a
 * time on the main thread, using view_dict to find each item's tile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MineVik.Utility;
using Xamarin.Forms;
using MineVik.MobileShared.Models;
using MineVik.MobileShared.Views;
using NControl.Controls;
using MineVik.MobileShared.Resources.SVG;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace MineVik.MobileShared.SecureMessage
{
  public class SecureGalleryPreview : BarlessScrollView
  {
    /// <summary>
    /// Children stay in a fixed order: camera tile at index 0, then item tiles, then the gallery
    /// tile last. The Add handler depends on the gallery tile being the last child.
    /// </summary>
    protected StackLayout layout;
    /// <summary>
    /// Maps each item to its tile so Remove and Reset can find the view. The camera and gallery
    /// tiles are never stored here, so a Reset leaves them in place.
    /// </summary>
    Dictionary<GalleryPreviewItem, Frame> view_dict;
    /// <summary>
    /// Side length used for both the width and height requests of every tile, so all tiles are 90
    /// by 90 squares.
    /// </summary>
    int thumb_dimen = 90;
    /// <summary>
    /// The default is null and the binding is one-way; OnPreviewThumbnailsChanged runs on every
    /// change of the value.
    /// </summary>
    public static readonly BindableProperty PreviewThumbnailsProperty = BindableProperty.Create("PreviewThumbnails", typeof(ObservableCollection<GalleryPreviewItem>), typeof(SecureGalleryPreview), null, BindingMode.OneWay, null, OnPreviewThumbnailsChanged);
    public ObservableCollection<GalleryPreviewItem> PreviewThumbnails {
      get { return (ObservableCollection<GalleryPreviewItem>)GetValue(PreviewThumbnailsProperty); }
      set { SetValue(PreviewThumbnailsProperty, value); }
    }

    public event EventHandler<EventArgs> TakePicture;

    public event EventHandler<EventArgs> PicturePicker;

    /// <summary>
    /// Content holds the GalleryPreviewItem whose tile raised FrameSelected.
    /// </summary>
    public event EventHandler<ContentEventArgs> SelectedImage;

    public SecureGalleryPreview ()
    {
      this.view_dict = new Dictionary<GalleryPreviewItem, Frame>();
      this.layout = new StackLayout {
        Spacing = 10,
        Margin = new Thickness(10, 5, 10, 5),
        Orientation = StackOrientation.Horizontal,
        HorizontalOptions = LayoutOptions.FillAndExpand,
        VerticalOptions = LayoutOptions.FillAndExpand
      };
      Orientation = ScrollOrientation.Horizontal;
      // Start alignment keeps a short strip from stretching across the whole width.
      HorizontalOptions = LayoutOptions.Start;
      Content = layout;

    }

    /// <summary>
    /// Rebuilds everything from the current collection. With three items the result is five
    /// children: camera, the three item tiles, then gallery. With a null collection only the camera
    /// and gallery tiles remain. Unlike the change handler, this is not sent to the main thread.
    /// </summary>
    void UpdateItems ()
    {
      this.layout.Children.Clear();
      this.view_dict.Clear();
      this.layout.Children.Add(CreateCameraFrame());
      if (PreviewThumbnails != null) {
        foreach (var item in PreviewThumbnails) {
          var frame = CreateImageFrame(item);
          this.layout.Children.Add(frame);
          // An item met again keeps only its first tile in the dictionary.
          if (!this.view_dict.ContainsKey(item)) {
            this.view_dict.Add(item, frame);
          }
        }
      }
      this.layout.Children.Add(CreateGalleryFrame());
    }

    Frame CreateCameraFrame ()
    {
      var box = new BoxView {
        WidthRequest = thumb_dimen,
        HeightRequest = thumb_dimen,
        HorizontalOptions = LayoutOptions.CenterAndExpand,
        VerticalOptions = LayoutOptions.CenterAndExpand,
        Color = Color.FromHex("#F0F0F0")
      };
      var img = new SvgImage {
        Margin = new Thickness(0, 5, 0, 0),
        SvgAssemblyType = typeof(ResourceLoader),
        SvgResource = typeof(ResourceLoader).Namespace + ".camera.svg",
        WidthRequest = 40,
        MinimumWidthRequest = 40,
        HeightRequest = 40,
        MinimumHeightRequest = 40,
        HorizontalOptions = LayoutOptions.CenterAndExpand,
        VerticalOptions = LayoutOptions.CenterAndExpand

      };
      var layout = new AbsoluteLayout {
        HorizontalOptions = LayoutOptions.FillAndExpand,
        VerticalOptions = LayoutOptions.FillAndExpand
      };
      // The proportional rectangle (0,0,1,1) with AbsoluteLayoutFlags.All stretches the grey box
      // and the icon over the whole tile, and the icon is drawn on top.
      layout.Children.Add(box, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
      layout.Children.Add(img, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
      var frame = new Frame {
        Padding = 0,
        CornerRadius = 5,
        HasShadow = false,
        IsClippedToBounds = true,
        HeightRequest = thumb_dimen,
        MinimumHeightRequest = thumb_dimen,
        WidthRequest = thumb_dimen,
        MinimumWidthRequest = thumb_dimen,
        Content = layout
      };
      frame.GestureRecognizers.Add(new TapGestureRecognizer {
        Command = new Command(() => {
          OnTakePicture();
        })
      });
      return frame;
    }

    /// <summary>
    /// Built like the camera tile, but with the gallery icon, and a tap raises PicturePicker.
    /// </summary>
    Frame CreateGalleryFrame ()
    {
      var box = new BoxView {
        WidthRequest = thumb_dimen,
        HeightRequest = thumb_dimen,
        HorizontalOptions = LayoutOptions.CenterAndExpand,
        VerticalOptions = LayoutOptions.CenterAndExpand,
        Color = Color.FromHex("#F0F0F0")
      };
      var img = new SvgImage {
        Margin = new Thickness(0, 5, 0, 0),
        SvgAssemblyType = typeof(ResourceLoader),
        SvgResource = typeof(ResourceLoader).Namespace + ".gallery.svg",
        WidthRequest = 40,
        MinimumWidthRequest = 40,
        HeightRequest = 40,
        MinimumHeightRequest = 40,
        HorizontalOptions = LayoutOptions.CenterAndExpand,
        VerticalOptions = LayoutOptions.CenterAndExpand

      };
      var layout = new AbsoluteLayout {
        HorizontalOptions = LayoutOptions.FillAndExpand,
        VerticalOptions = LayoutOptions.FillAndExpand
      };
      layout.Children.Add(box, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
      layout.Children.Add(img, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
      var frame = new Frame {
        Padding = 0,
        CornerRadius = 5,
        HasShadow = false,
        HeightRequest = thumb_dimen,
        MinimumHeightRequest = thumb_dimen,
        WidthRequest = thumb_dimen,
        IsClippedToBounds = true,
        MinimumWidthRequest = thumb_dimen,
        Content = layout
      };
      frame.GestureRecognizers.Add(new TapGestureRecognizer {
        Command = new Command(() => {
          OnPicturePicker();
        })
      });
      return frame;
    }

    /// <summary>
    /// The lambda captures gpi, so each tile reports its own item through SelectedImage, whatever
    /// its BindingContext later becomes.
    /// </summary>
    Frame CreateImageFrame (GalleryPreviewItem gpi)
    {
      var frame = new PreviewFrame {
        BindingContext = gpi
      };
      frame.FrameSelected += (sender, args) => {
        OnSelectedImage(gpi);
      };

      return frame;
    }

    /// <summary>
    /// Handles only Add, Remove and Reset. Replace and Move are ignored until PreviewThumbnails is
    /// reassigned. Each branch is queued on the main thread and reads the captured event args when
    /// it runs.
    /// </summary>
    void OnCollectionChanged (object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {

      try {
        if (e.Action == NotifyCollectionChangedAction.Add) {
          Device.BeginInvokeOnMainThread(() => {
            if (e.NewItems != null) {
              foreach (var o in e.NewItems) {
                var item = o as GalleryPreviewItem;
                var view = CreateImageFrame(item);
                // Inserting at Count - 1 puts the new tile just before the gallery tile. Example:
                // [camera, A, gallery] has Count 3, so B goes in at index 2, giving [camera, A, B,
                // gallery]. Tiles are placed in arrival order, not at the item's index in the
                // collection.
                layout.Children.Insert(this.layout.Children.Count - 1, view);
                if (!view_dict.ContainsKey(item)) {
                  view_dict.Add(item, view);
                }

              }
            }
          });
        } else if (e.Action == NotifyCollectionChangedAction.Remove) {
          Device.BeginInvokeOnMainThread(() => {

            foreach (var oldItem in e.OldItems) {
              // An item that has no tracked tile is skipped.
              Frame view;
              view_dict.TryGetValue(oldItem as GalleryPreviewItem, out view);
              if (view != null) {
                layout.Children.Remove(view);
                view_dict.Remove((oldItem as GalleryPreviewItem));
              }
            }
          });
        } else if (e.Action == NotifyCollectionChangedAction.Reset) {
          Device.BeginInvokeOnMainThread(() => {

            // Removes only the tiles tracked in view_dict. The camera and gallery tiles stay, so
            // the strip keeps its two action tiles.
            foreach (var item in view_dict.Values) {
              if (item != null) {
                layout.Children.Remove(item);
               
              }
            }
            view_dict.Clear();
          });
        }
      } catch (Exception) {
      }
    }

    /// <summary>
    /// The old collection is unsubscribed first, so changes to a replaced collection no longer
    /// reach this control. The control then subscribes to the new value and rebuilds.
    /// </summary>
    static void OnPreviewThumbnailsChanged (BindableObject obj, object oldValue, object newValue)
    {
      var control = obj as SecureGalleryPreview;
      var oldCollection = oldValue as ObservableCollection<GalleryPreviewItem>;
      if (oldCollection != null) {
        oldCollection.CollectionChanged -= control.OnCollectionChanged;
      }
      // Inside the change callback, PreviewThumbnails already returns the new value.
      if (control.PreviewThumbnails != null) {
        control.PreviewThumbnails.CollectionChanged += control.OnCollectionChanged;
      }
      control.UpdateItems();
    }


    void OnTakePicture ()
    {
      if (TakePicture != null) {
        TakePicture(this, EventArgs.Empty);
      }
    }

    void OnPicturePicker ()
    {
      if (PicturePicker != null) {
        PicturePicker(this, EventArgs.Empty);
      }
    }

    void OnSelectedImage (object obj)
    {
      if (SelectedImage != null) {
        SelectedImage(this, new ContentEventArgs {
          Content = obj
        });
      }
    }
  }
}
