/*
 * Shows the attachments of a new secure message as a horizontal, scrolling strip with one tile per
 * item of the bound Attachments collection. Setting Attachments moves the collection-change
 * subscription to the new collection and rebuilds every tile. Later Add, Remove and Reset
 * notifications are applied one change at a time on the UI thread, and view_dict finds the tile
 * that belongs to a removed item. Images get a square thumbnail tile and other files a card with
 * icon, name and size; both carry a round delete button at the top-right corner. Tapping a tile
 * raises AttachmentSelected, and the delete button animates the tile away and raises
 * AttachmentDeleted.
 */
using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using MineVik.MobileShared.Converters;
using System.IO;
using MineVik.MobileShared.Views;

namespace MineVik.MobileShared.SecureMessage
{
    public class SecureMessageNewAttachmentList : BarlessScrollView
    {
        #region Content Views

        /// <summary>
        /// Horizontal row holding the tiles; it is the scroll view's content.
        /// </summary>
        protected StackLayout layout;

        /// <summary>
        /// Side length of image thumbnails; file cards are two units shorter.
        /// </summary>
        private int thumb_dimen = 56;
        /// <summary>
        /// Width cap applied to a file card once its measured width goes past it.
        /// </summary>
        private double attachment_frame_max_width = 100;
        /// <summary>
        /// Maps each attachment to its tile so that a Remove notification can find the view to take
        /// out. It holds at most one tile per item.
        /// </summary>
        private Dictionary<SecureMessageAttachmentItem, AbsoluteLayout> view_dict = new Dictionary<SecureMessageAttachmentItem, AbsoluteLayout>();

        public Color DeleteColor
        {
            get { return (Color)GetValue(DeleteColorProperty); }
            set { SetValue(DeleteColorProperty, value); }
        }

        public IEnumerable<SecureMessageAttachmentItem> Attachments
        {
            get { return (IEnumerable<SecureMessageAttachmentItem>)GetValue(AttachmentsProperty); }
            set { SetValue(AttachmentsProperty, value); }
        }

        public event EventHandler<ContentEventArgs> AttachmentSelected;
        public event EventHandler<ContentEventArgs> AttachmentDeleted;

        #endregion

        #region Constructors

        public SecureMessageNewAttachmentList()
        {
            layout = new StackLayout
            {
                Spacing = 10,
                Margin = new Thickness(10,0,10,0),
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            // Each size change of the row, such as after a tile is added, scrolls with animation
            // to the last tile so the newest attachment is in view.
            layout.SizeChanged += async (object sender, EventArgs e) => 
            {
                if (layout.Children.Count > 0)
                {
                    await ScrollToAsync(layout.Children[layout.Children.Count - 1], ScrollToPosition.End, true);
                }
            };

            this.Orientation = ScrollOrientation.Horizontal;
            this.HorizontalOptions = LayoutOptions.FillAndExpand;
            this.Content = layout;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Matches only these exact upper-case strings. "PNG" counts as an image, while "png" or
        /// null falls through to a file card.
        /// </summary>
        private bool IsImageAttachment(String ext)
        {
            if (ext == "PNG" || ext == "JPG" || ext == "BMP" || ext == "GIF" || ext == "JPEG")
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// PDF gets the PDF icon, and TXT, DOC and DOCX get the document icon. Anything else,
        /// including null, gets the generic file icon. The match is case-sensitive, as in
        /// IsImageAttachment.
        /// </summary>
        private ImageSource GetFileThumbnail(String ext)
        {
            if (ext == "PDF")
            {
                return ImageSource.FromFile("ic_pdf.png");
            }
            else if (ext == "TXT" || ext == "DOC" || ext == "DOCX")
            {
                return ImageSource.FromFile("ic_doc.png");
            }
            else
            {
                return ImageSource.FromFile("ic_file.png");
            }
        }

        /// <summary>
        /// The tile type is chosen from the attachment's Extension alone.
        /// </summary>
        private AbsoluteLayout CreateFrame(SecureMessageAttachmentItem attachment)
        {
            if (IsImageAttachment(attachment.Extension))
            {
                return CreateImageFrame(attachment);
            }
            else
            {
                return CreateFileFrame(attachment);
            }
        }

        /// <summary>
        /// Builds a file card: icon, file name and size inside a rounded frame. That frame is
        /// wrapped in a translucent black frame whose 0.5 padding shows as a thin edge, and the
        /// delete button is laid over the same wrapper.
        /// </summary>
        private AbsoluteLayout CreateFileFrame(SecureMessageAttachmentItem attachment)
        {
            Image thumb = new Image
            {
                Margin = 0,
                WidthRequest = 25,
                HeightRequest = 25,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Source = GetFileThumbnail(attachment.Extension)
            };

            Label file_name = new Label
            {
                Text = attachment.Path,
                TextColor = Color.Black,
                FontSize = 12,
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.MiddleTruncation,
                VerticalOptions = LayoutOptions.Center
            };

            Label file_size = new Label
            {
                Text = attachment.FileSize,
                TextColor = Color.Black.MultiplyAlpha(0.8),
                FontSize = 10
            };

            StackLayout info_layout = new StackLayout
            {
                Spacing = 0,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Children = { file_name, file_size }
            };

            StackLayout content = new StackLayout
            {
                Padding = 5,
                BackgroundColor = Color.Transparent,
                Orientation = StackOrientation.Horizontal,
                Children = { thumb, info_layout }
            };

            // The card is thumb_dimen-2, i.e. 54 high. The outer frame's 0.5 padding on each side
            // brings the whole to 55.
            Frame frame_content = new Frame
            {
                Padding = 0,
                HasShadow = false,
                CornerRadius = 5,
                BorderColor = Color.Transparent,
                IsClippedToBounds = true,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.End,
                MinimumHeightRequest = thumb_dimen-2,
                HeightRequest = thumb_dimen-2,
                Content = content
            };

            // Caps the card at attachment_frame_max_width. A 140-wide card gets WidthRequest 100;
            // the next layout reports 100, so the check stops firing. The file name's middle
            // truncation shortens it to fit the narrower card.
            frame_content.SizeChanged += (object sender, EventArgs e) =>
            {
                if (frame_content.Width > attachment_frame_max_width)
                {
                    frame_content.WidthRequest = attachment_frame_max_width;
                    frame_content.MinimumWidthRequest = attachment_frame_max_width;
                }
            };

            frame_content.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => {
                    OnAttachmentSelected(attachment);
                })
            });

            // add drop shadow
            Frame frame = new Frame
            {
                Padding = 0.5,
                Margin = new Thickness(0, 15, 15, 0),
                HasShadow = false,
                CornerRadius = 5,
                BackgroundColor = Color.Black.MultiplyAlpha(0.3),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = frame_content
            };

            // The button color is read from DeleteColor when the tile is built, so changing
            // DeleteColor later affects only tiles created afterward.
            ViewButton btn = new ViewButton
            {
                ShapeType = ShapeType.Circle,
                Color = DeleteColor,
                StrokeWidth = 0,
                WidthRequest = 30,
                MinimumWidthRequest = 30,
                HeightRequest = 30,
                MinimumHeightRequest = 30,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
                View = new CrossIcon
                {
                    LineWidth = 2,
                    LineHeight = 12,
                    IconColor = Color.White
                }
            };

            var wrapper = new AbsoluteLayout
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };

            // Both children fill the wrapper. The shadow frame's top and right margin of 15 leaves
            // room for the 30-unit button, which sits at the wrapper's top-right and overlaps the
            // card's corner.
            wrapper.Children.Add(frame,
                new Rectangle(0, 0, 1, 1),
                AbsoluteLayoutFlags.All);
            wrapper.Children.Add(btn,
                new Rectangle(0, 0, 1, 1),
                AbsoluteLayoutFlags.All);

            // Scale and fade run together for 250 ms, and the event is raised only after both
            // finish. The tile stays invisible in the strip until the collection reports that the
            // item was removed.
            btn.Clicked += async (sender, e) => 
            {
                await Task.WhenAll(
                    wrapper.ScaleTo(0, 250),
                    wrapper.FadeTo(0, 250));

                OnAttachmentDeleted(attachment);
            };

            return wrapper;
        }

        /// <summary>
        /// Image tile: the thumbnail bytes are wrapped in a new MemoryStream whenever the source
        /// loads. The top and right margin of 15 sits on the image frame itself, because this tile
        /// has no outer shadow frame.
        /// </summary>
        private AbsoluteLayout CreateImageFrame(SecureMessageAttachmentItem attachment)
        {
            Image thumb = new Image
            {
                Source = ImageSource.FromStream(() =>
                new MemoryStream(attachment.ThumbnailData)),
                Aspect = Aspect.AspectFill,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                MinimumHeightRequest = thumb_dimen,
                HeightRequest = thumb_dimen,
                MinimumWidthRequest = thumb_dimen,
                WidthRequest = thumb_dimen
            };

            Frame frame_content = new Frame
            {
                Padding = 0,
                Margin = new Thickness(0, 15, 15, 0),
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
                Content = thumb
            };

            frame_content.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => {
                    OnAttachmentSelected(attachment);
                })
            });

            ViewButton btn = new ViewButton
            {
                ShapeType = ShapeType.Circle,
                Color = DeleteColor,
                StrokeWidth = 0,
                WidthRequest = 30,
                MinimumWidthRequest = 30,
                HeightRequest = 30,
                MinimumHeightRequest = 30,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
                View = new CrossIcon
                {
                    LineWidth = 2,
                    LineHeight = 12,
                    IconColor = Color.White
                }
            };

            var wrapper = new AbsoluteLayout
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };

            wrapper.Children.Add(frame_content,
                new Rectangle(0, 0, 1, 1),
                AbsoluteLayoutFlags.All);
            wrapper.Children.Add(btn,
                new Rectangle(0, 0, 1, 1),
                AbsoluteLayoutFlags.All);

            btn.Clicked += async (sender, e) => 
            {
                await Task.WhenAll(
                    wrapper.ScaleTo(0, 250),
                    wrapper.FadeTo(0, 250));

                OnAttachmentDeleted(attachment);
            };

            return wrapper;
        }

        /// <summary>
        /// Rebuilds every tile from the current collection. Both the strip and view_dict are
        /// cleared; a repeated item gets a tile but only its first tile is tracked.
        /// </summary>
        private void UpdateItems()
        {
            layout.Children.Clear();
            view_dict.Clear();

            if (Attachments != null)
            {
                foreach (var item in Attachments)
                {
                    var new_view = CreateFrame(item);
                    layout.Children.Add(new_view);
                    if (!view_dict.ContainsKey(item))
                    {
                        view_dict.Add(item, new_view);
                    }
                }
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Each branch queues its work on the UI thread through BeginInvokeOnMainThread, so the
        /// tiles change after this handler returns. Replace and Move notifications leave the strip
        /// unchanged.
        /// </summary>
        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                if (e.Action == NotifyCollectionChangedAction.Add)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (e.NewItems != null)
                        {
                            // New tiles are appended to the end of the row wherever the items were
                            // inserted in the collection. A duplicate item still gets a tile, but
                            // view_dict keeps the first one.
                            foreach (var item in e.NewItems)
                            {
                                var new_attach = item as SecureMessageAttachmentItem;
                                var new_view = CreateFrame(new_attach);
                                layout.Children.Add(new_view);

                                if (!view_dict.ContainsKey(new_attach))
                                {
                                    view_dict.Add(new_attach, new_view);
                                }
                            }
                        }
                    });
                }
                else if (e.Action == NotifyCollectionChangedAction.Remove)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // An item that is no longer tracked is skipped, for example when it was
                        // added twice and its other tile has already been removed.
                        foreach (SecureMessageAttachmentItem attachment in e.OldItems)
                        {
                            AbsoluteLayout view;
                            // TryGetValue leaves view null when the item is not tracked, which
                            // turns the removal into a no-op.
                            view_dict.TryGetValue(attachment, out view);
                            if (view != null)
                            {
                                layout.Children.Remove(view);
                                view_dict.Remove(attachment);
                            }
                        }
                    });
                }
                else if (e.Action == NotifyCollectionChangedAction.Reset)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Only tracked tiles are removed. The map is then emptied so that later
                        // Add notifications start from nothing.
                        foreach (var item in view_dict.Values)
                        {
                            if (item != null)
                            {
                                layout.Children.Remove(item);
                            }
                        }

                        view_dict.Clear();
                    });
                }
            }
            catch (Exception) { }
        }

        #endregion

        #region Data Binding

        public static readonly BindableProperty DeleteColorProperty =
            BindableProperty.Create(
                "DeleteColor",
                typeof(Color),
                typeof(SecureMessageNewAttachmentList),
                Color.Black);

        public static readonly BindableProperty AttachmentsProperty =
            BindableProperty.Create(
                "Attachments",
                typeof(IEnumerable<SecureMessageAttachmentItem>),
                typeof(SecureMessageNewAttachmentList),
                null,
                propertyChanged: OnAttachmentsChanged
            );

        /// <summary>
        /// Moves the change notifications from the old collection to the new one and rebuilds the
        /// strip.
        /// </summary>
        private static void OnAttachmentsChanged(BindableObject obj, object oldValue, object newValue)
        {
            // obj is the control whose Attachments changed; the cast holds because the property is
            // registered on this type.
            SecureMessageNewAttachmentList attachment_list = (SecureMessageNewAttachmentList)obj;

            // Unsubscribing from the old collection first means a replaced collection no longer
            // drives this strip.
            if (oldValue is INotifyCollectionChanged)
            {
                (oldValue as INotifyCollectionChanged).CollectionChanged -= attachment_list.OnCollectionChanged;
            }

            // Attachments already holds newValue here. A plain IEnumerable is drawn only once, and
            // a null value leaves the strip empty after UpdateItems.
            if (attachment_list.Attachments is INotifyCollectionChanged)
            {
                (attachment_list.Attachments as INotifyCollectionChanged).CollectionChanged += attachment_list.OnCollectionChanged;

            }

            attachment_list.UpdateItems();
        }

        #endregion

        #region Event Raisers

        /// <summary>
        /// Raises the event with the SecureMessageAttachmentItem as Content.
        /// </summary>
        private void OnAttachmentSelected(object attachment)
        {
            if (AttachmentSelected != null)
            {
                AttachmentSelected(this, new ContentEventArgs
                {
                    Content = attachment
                });
            }
        }

        /// <summary>
        /// Raised once the delete button's animation completes, with the attachment item as
        /// Content.
        /// </summary>
        private void OnAttachmentDeleted(object attachment)
        {
            if (AttachmentDeleted != null)
            {
                AttachmentDeleted(this, new ContentEventArgs
                {
                    Content = attachment
                });
            }
        }

        #endregion
    }
}
