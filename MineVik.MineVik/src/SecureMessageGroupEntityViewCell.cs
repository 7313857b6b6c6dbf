/*
 * Builds a chat-group row showing an image chosen from the entity's type code, its name and
 * message time, and a round badge with the unread count. The row lays out left to right, and the
 * text column expands so the badge is pushed to the right edge. The badge's text and its
 * visibility are both bound to UnreadCount, so a single property drives both.
 */
using Xamarin.Forms;
using ImageCircle.Forms.Plugin.Abstractions;
using MineVik.MobileShared.Views;
using MineVik.MobileShared.Converters;

namespace MineVik.MineVik
{
	/// <summary>
	/// A chat entity cell appears within the chat message group page
	/// and displays info about the selected person(s) of interest to
	/// which a user send a secure chat message
	/// </summary>
	public class SecureMessageGroupEntityViewCell : ViewCell
	{
		public SecureMessageGroupEntityViewCell ()
		{
			const int image_dimension = 56;

			// Profile image
			var profileImage = new CircleImage
			{
				Aspect = Aspect.AspectFill,
				WidthRequest = image_dimension,
				HeightRequest = image_dimension,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				BorderColor = Color.FromHex(Resources.Colors.prof_image_border_color),
				BorderThickness = 1
			};
			// The image is picked from EntityTypeCode through a converter, so it reflects the kind
			// of entity rather than a per-person photo.
			profileImage.SetBinding (
				Image.SourceProperty,
				"EntityTypeCode",
				converter: new EntityTypeToImgSourceConverter ());

			//title Label
			var titleLabel = new Label
			{
				FontSize = 18,
				TextColor = Color.Black,
				FontAttributes = FontAttributes.Bold
			};
			titleLabel.SetBinding(Label.TextProperty, "Name");

			//message date
			var dateLabel = new Label ()
			{
				FontSize = 16,
				TextColor = Color.Black,
			};
			dateLabel.SetBinding (Label.TextProperty, "MsgTime");

			// FillAndExpand lets this column take all width left between the image and the badge.
			StackLayout titleDateStack = new StackLayout ()
			{
				Spacing = 10,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Center,
				Children = {
					titleLabel, dateLabel
				}
			};

			//unread message count
			var unreadLabel = new Label {
				FontSize = 18,
				TextColor = Color.White,
				FontAttributes = FontAttributes.Bold
			};
			unreadLabel.SetBinding (Label.TextProperty, "UnreadCount");
			// Device.OnPlatform takes iOS, Android and Windows Phone values in that order, so the
			// badge is 40 units on iOS and 50 on Android. InputTransparent lets taps on the badge
			// reach the cell.
			var unreadCountCircle = new ViewButton {
				ShapeType = ShapeType.Circle,
				Color = Color.FromHex(Resources.Colors.primary),
				WidthRequest = Device.OnPlatform(40, 50, 0),
				MinimumWidthRequest = Device.OnPlatform (40, 50, 0),
				HeightRequest = Device.OnPlatform(40, 50, 0),
				MinimumHeightRequest = Device.OnPlatform (40, 50, 0), 
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Center,
				Margin = new Thickness (0, 10, 10, 10),
				StrokeWidth = 0f,
				InputTransparent = true,
				View = unreadLabel
			};
			// The badge shows or hides according to UnreadCount, passed through a converter that
			// maps the string to a bool.
			unreadCountCircle.SetBinding (VisualElement.IsVisibleProperty,
				"UnreadCount",
				converter: new NonEmptyStringBoolConverter());

			//layout for cell
			View = new StackLayout() { 
				Spacing = 10,
				HeightRequest = 100,
				Padding = new Thickness (15, 0, 10, 0),
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Children = 
				{
					profileImage, titleDateStack, unreadCountCircle
				}
			};

		}
	}
}
