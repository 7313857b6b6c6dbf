/*
 * Builds a vertical stack with one tappable frame per attachment, and rebuilds all of them each
 * time Attachments is assigned. Extensions PNG, JPG, JPEG, BMP and GIF get an image frame: a
 * 100×100 thumbnail bound to the item's ThumbnailData, covered by a gray spinner overlay while
 * IsLoading is true. Any other extension gets a file frame showing an icon, the Path text and the
 * FileSize text. Incoming sets each frame's side (start or end), and each frame's tap runs Command
 * with its attachment as the parameter. Both kinds of frame are held to at most 150 units wide
 * after layout.
 */
using System;
using Xamarin.Forms;

using MineVik.MobileShared.Converters;
using System.Collections.Generic;
using System.Windows.Input;
using System.Linq;

namespace MineVik.MobileShared.SecureMessage
{
	public class SecureMessageAttachmentFrames : StackLayout
	{
		/// <summary>
		/// Read only while frames are built and has no change callback, so existing frames keep
		/// their side until Attachments is set again.
		/// </summary>
		public static readonly BindableProperty IncomingProperty = BindableProperty.Create(
			propertyName: "Incoming",
			returnType: typeof(bool),
			declaringType: typeof(SecureMessageAttachmentFrames),
			defaultValue: false,
			defaultBindingMode: BindingMode.OneWay,
			propertyChanged: null);

		/// <summary>
		/// Each assignment clears and rebuilds every child frame.
		/// </summary>
		public static readonly BindableProperty AttachmentsProperty = BindableProperty.Create(
			 propertyName: "Attachments",
			 returnType: typeof(IEnumerable<SecureMessageAttachmentItem>),
			 declaringType: typeof(SecureMessageAttachmentFrames),
			 defaultValue: null,
			 defaultBindingMode: BindingMode.OneWay,
			 propertyChanged: OnAttachmentsChanged);

		/// <summary>
		/// Frames bind to this property by name, so they pick up a Command assigned after they were
		/// built.
		/// </summary>
		public static readonly BindableProperty CommandProperty = BindableProperty.Create(
			 propertyName: "Command",
			 returnType: typeof(ICommand),
			 declaringType: typeof(SecureMessageAttachmentFrames),
			 defaultValue: null,
			 defaultBindingMode: BindingMode.OneWay,
			 propertyChanged: null);

		public bool Incoming
		{
			get { return (bool)GetValue(IncomingProperty); }
			set { SetValue(IncomingProperty, value); }
		}

		public IEnumerable<SecureMessageAttachmentItem> Attachments
		{
			get { return (IEnumerable<SecureMessageAttachmentItem>)GetValue(AttachmentsProperty); }
			set { SetValue(AttachmentsProperty, value); }
		}

		public ICommand Command
		{
			get { return (ICommand)GetValue(CommandProperty); }
			set { SetValue(CommandProperty, value); }
		}

		/// <summary>
		/// File frames are thumb_dimen - 2 = 54 units tall.
		/// </summary>
		int thumb_dimen = 56;
		double attachment_frame_max_width = 150;
		/// <summary>
		/// Side length of the square image thumbnail.
		/// </summary>
		double attachment_frame_min_width = 100;

		public SecureMessageAttachmentFrames() : base()
		{
			attachment_frame_max_width = 150;
			Spacing = 2;
			Padding = 0;
			Margin = 0;
		}

		/// <summary>
		/// The comparison is exact and case-sensitive, so "png" or "Png" gets a file frame rather
		/// than an image frame.
		/// </summary>
		bool IsImageAttachment(string ext)
		{
			if (ext == "PNG" || ext == "JPG" || ext == "BMP" || ext == "GIF" || ext == "JPEG")
				return true;

			return false;
		}

		/// <summary>
		/// PDF maps to ic_pdf.png, TXT/DOC/DOCX to ic_doc.png, and every other extension to
		/// ic_file.png; these also match only in uppercase.
		/// </summary>
		ImageSource GetFileThumbnail(string ext)
		{
			if (ext == "PDF")
				return ImageSource.FromFile("ic_pdf.png");
			if (ext == "TXT" || ext == "DOC" || ext == "DOCX")
				return ImageSource.FromFile("ic_doc.png");
			else
				return ImageSource.FromFile("ic_file.png");
		}

		Frame CreateFrame(SecureMessageAttachmentItem attachment)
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
		/// The content frame sits inside an outer frame with 0.5 padding and a translucent black
		/// background, so that background shows as a thin border around the white-less inner frame.
		/// </summary>
		Frame CreateFileFrame(SecureMessageAttachmentItem attachment)
		{
			var img_thumb = new Image
			{
				Margin = 0,
				Source = GetFileThumbnail(attachment.Extension),
				WidthRequest = 25,
				HeightRequest = 25,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
			};

			// Middle truncation keeps both the start and the end of a long path visible.
			var label_filename = new Label
			{
				Text = attachment.Path,
				TextColor = Color.Black,
				FontSize = 12,
				FontAttributes = FontAttributes.Bold,
				LineBreakMode = LineBreakMode.MiddleTruncation,
			};

			var label_filesize = new Label
			{
				Text = attachment.FileSize,
				TextColor = Color.Black.MultiplyAlpha(0.8),
				FontSize = 10,
			};

			var filename_container = new StackLayout
			{
				Spacing = 0,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Children = { label_filename, label_filesize }
			};

			var content_container = new StackLayout
			{
				Padding = 5,
				Orientation = StackOrientation.Horizontal,
				Children = { img_thumb, filename_container }
			};

			Frame frame_content = new Frame
			{
				Padding = 0,
				CornerRadius = 5,
				HasShadow = false,
				IsClippedToBounds = true,
				BorderColor = Color.Transparent,
				HorizontalOptions = Incoming == true ? LayoutOptions.Start : LayoutOptions.End,
				VerticalOptions = LayoutOptions.End,
				MinimumHeightRequest = thumb_dimen - 2,
				HeightRequest = thumb_dimen - 2,
				Content = content_container
			};

			// Width limit after layout: a measured width of 200 sets both width requests to 150.
			// The relayout that follows reports 150, which is not above the limit, so the handler
			// stops there.
			frame_content.SizeChanged += (object sender, EventArgs e) =>
			{
				if (frame_content.Width > attachment_frame_max_width)
				{
					frame_content.WidthRequest = attachment_frame_max_width;
					frame_content.MinimumWidthRequest = attachment_frame_max_width;
				}
			};

			var frame_border_container = new Frame
			{
				Padding = 0.5,
				HasShadow = false,
				CornerRadius = 5,
				BackgroundColor = Color.Black.MultiplyAlpha(0.3),
				HorizontalOptions = Incoming == true ? LayoutOptions.Start : LayoutOptions.End,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Content = frame_content
			};

			// The BindingContext is this control, so the "Command" path resolves to its Command
			// property; CommandParameter passes the tapped attachment.
			var tgr = new TapGestureRecognizer { CommandParameter = attachment, BindingContext = this };
			tgr.SetBinding(TapGestureRecognizer.CommandProperty, "Command");
			frame_border_container.GestureRecognizers.Add(tgr);

			return frame_border_container;
		}

		Frame CreateImageFrame(SecureMessageAttachmentItem attachment)
		{
			var img_thumb = new Image
			{
				Margin = 0,
				WidthRequest = attachment_frame_min_width,
				MinimumWidthRequest = attachment_frame_min_width,
				HeightRequest = attachment_frame_min_width,
				MinimumHeightRequest = attachment_frame_min_width,
				Aspect = Aspect.AspectFill,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				BindingContext = attachment
			};

			// ByteToImageFieldConverter turns the attachment's ThumbnailData into the image
			// source, and the binding updates it when the data arrives.
			img_thumb.SetBinding(
				Image.SourceProperty,
				new Binding("ThumbnailData", converter: new ByteToImageFieldConverter()));

			var loading_control = new ActivityIndicator
			{
				IsRunning = true,
				Color = Color.White,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
			};

			var overlay = new ContentView
			{
				BackgroundColor = Color.Gray,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Content = loading_control,
				BindingContext = attachment
			};

			// The overlay stays visible only while the attachment's IsLoading is true.
			overlay.SetBinding(VisualElement.IsVisibleProperty, "IsLoading");

			var content = new AbsoluteLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
			};

			// With AbsoluteLayoutFlags.All, the rectangle (0,0,1,1) is proportional, so each child
			// fills the whole layout. The overlay is added second, so it draws over the image.
			content.Children.Add(img_thumb, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
			content.Children.Add(overlay, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

			var attach_frame = new Frame
			{
				Padding = 0,
				CornerRadius = 5,
				HasShadow = false,
				IsClippedToBounds = true,
				HorizontalOptions = Incoming == true ? LayoutOptions.Start : LayoutOptions.End,
				VerticalOptions = LayoutOptions.End,
				Content = content
			};

			// Same 150-unit width limit as for file frames.
			attach_frame.SizeChanged += (object sender, EventArgs e) =>
			{
				if (attach_frame.Width > attachment_frame_max_width)
				{
					attach_frame.WidthRequest = attachment_frame_max_width;
					attach_frame.MinimumWidthRequest = attachment_frame_max_width;
				}
			};


			var tgr = new TapGestureRecognizer { CommandParameter = attachment, BindingContext = this };
			tgr.SetBinding(TapGestureRecognizer.CommandProperty, "Command");
			attach_frame.GestureRecognizers.Add(tgr);
			
			return attach_frame;
		}

		void UpdateItems()
		{
			// Clearing first means that a null Attachments leaves the stack empty.
			Children.Clear();

			if (Attachments != null)
			{
				foreach (var item in Attachments)
				{
					Children.Add(CreateFrame(item));
				}
			}
		}

		static void OnAttachmentsChanged(BindableObject obj, object oldValue, object newValue)
		{
			(obj as SecureMessageAttachmentFrames).UpdateItems();
		}
	}
}
