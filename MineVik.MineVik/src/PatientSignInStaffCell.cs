/*
 * Builds a list row for sign-in mode that shows a patient's circular photo, title and date of
 * birth beside their appointment time. Every value comes from bindings on the cell's
 * BindingContext, so the cell only lays the row out and never sets text itself.
 */
using ImageCircle.Forms.Plugin.Abstractions;
using Xamarin.Forms;
using MineVik.MobileShared.Converters;

namespace MineVik.MineVik
{
	/// <summary>
	/// Basic ViewCell displayed while in Sign In mode, showing a patient's
	/// image, title, date of birth and appointment time
	/// </summary>
	public class PatientSignInStaffCell : ViewCell
	{
		public PatientSignInStaffCell ()
		{
			// Shared sizes for this row, in device-independent units; the appointment label uses
			// its own size of 20.
			const int image_dimension = 48;
			const int FONT_SIZE = 22;
			const int SMALL_FONT_SIZE = 18;

			// Profile image
			var profilePic = new CircleImage
			{
				Aspect = Aspect.AspectFill,
				WidthRequest = image_dimension,
				HeightRequest = image_dimension,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				BorderColor = Color.FromHex(Resources.Colors.prof_image_border_color),
				BorderThickness = 1
			};
			// The photo is bound to raw PatientImage data through a converter that is given a
			// default image file name.
			profilePic.SetBinding (
				Image.SourceProperty, 
				new Binding (
					"PatientImage", 
					converter: new ByteToImageFieldConverter ("profile_default.png")));

			// Title Lbl
			var titleLabel = new Label { FontSize = FONT_SIZE, TextColor = Color.Black, VerticalTextAlignment = TextAlignment.Center, LineBreakMode = LineBreakMode.WordWrap };
			titleLabel.SetBinding(Label.TextProperty, "Title"); 

			// Patient DOB Lbl
			var dobLabel = new Label { FontSize = SMALL_FONT_SIZE, TextColor = Color.Black, FontAttributes = FontAttributes.Bold, VerticalTextAlignment = TextAlignment.Center, LineBreakMode = LineBreakMode.WordWrap };
			dobLabel.SetBinding(Label.TextProperty, "DOBStr"); 

			// Title sits above the date of birth, with 5 units between them.
			var titleDOBLayout = new StackLayout { 
				Spacing = 5,
				Children = { titleLabel, dobLabel }
			};

			// Photo and text block run side by side, so the text wraps in whatever width is left
			// after the 48-unit image and 10-unit gap.
			var mainLayout = new StackLayout ()
				{
					Spacing = 10,
					Orientation = StackOrientation.Horizontal,
					Children = { profilePic, titleDOBLayout }
				};

			var appTimeLbl = new Label { FontSize = 20, TextColor = Color.Black, VerticalTextAlignment = TextAlignment.Center, LineBreakMode = LineBreakMode.WordWrap };
			appTimeLbl.SetBinding (Label.TextProperty, "AppointmentTimeStr");

			// The star widths split the row 3:1, so the photo and text block get three quarters of
			// the width and the appointment time one quarter. Padding is only on the left (20) and
			// top (10), so the time label reaches the right edge.
			View = new Grid { 
				Padding = new Thickness(20, 10, 0, 0),
				ColumnSpacing = 10,
				RowSpacing = 0,
				RowDefinitions = {
					new RowDefinition { Height = GridLength.Auto }
				},
				ColumnDefinitions = { 
					new ColumnDefinition { Width = new GridLength (3, GridUnitType.Star) },
					new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) }
				},
				Children = {
					{ mainLayout, 0, 0 },
					{ appTimeLbl, 1, 0 }
				}
			};
		}
	}
}
