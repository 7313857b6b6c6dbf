/*
 * Draws one calendar day: a colored background box with the day number centered, an appointment
 * count at the bottom left and a notes icon at the bottom right. All of these are stretched over
 * the whole cell and bound to properties of the cell's BindingContext. Tap and pan handlers passed
 * to the constructor are attached as gesture recognizers. The tap recognizer's CommandParameter
 * follows the BindingContext, so a tap handler receives the bound item.
 */
using System;
using Xamarin.Forms;

namespace MineVik.MineVik
{
	public class DayGridCell : AbsoluteLayout
	{
		/// <summary>
		/// These are stored before SetupLayout runs, because it decides from them which recognizers
		/// to create.
		/// </summary>
		EventHandler OnTapped;
		EventHandler<PanUpdatedEventArgs> OnPanned;
		TapGestureRecognizer tapGestureRecognizer;

		public DayGridCell(EventHandler tapped, EventHandler<PanUpdatedEventArgs> panned)
		{
			OnTapped = tapped;
			OnPanned = panned;

			SetupLayout();
		}

		/// <summary>
		/// Keeps the tap parameter in step with the bound item; the null check covers cells built
		/// without a tap handler.
		/// </summary>
		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
			if (tapGestureRecognizer != null)
			{
				tapGestureRecognizer.CommandParameter = BindingContext;
			}
		}

		void SetupLayout()
		{
			BoxView rectangle = new BoxView();
			rectangle.SetBinding(BoxView.ColorProperty, "DayBGColor");

			if (OnTapped != null)
			{
				tapGestureRecognizer = new TapGestureRecognizer();
				tapGestureRecognizer.Tapped += OnTapped;

				// On iOS the recognizer goes on the whole cell, elsewhere on the background box
				// only; the labels and icon are input-transparent, so taps pass through them.
				if (Device.OS == TargetPlatform.iOS)
				{
					this.GestureRecognizers.Add(tapGestureRecognizer);
				}
				else
				{
					rectangle.GestureRecognizers.Add(tapGestureRecognizer);
				}
			}
			if (OnPanned != null)
			{
				PanGestureRecognizer panGestureRecognizer = new PanGestureRecognizer();
				panGestureRecognizer.PanUpdated += OnPanned;

				if (Device.OS == TargetPlatform.iOS)
				{
					this.GestureRecognizers.Add(panGestureRecognizer);
				}
				else
				{
					rectangle.GestureRecognizers.Add(panGestureRecognizer);
				}
			}
			// Proportional bounds of 0,0,1,1 with all flags make each child fill the cell;
			// children added later draw on top.
			Children.Add(rectangle,
				new Rectangle(0, 0, 1, 1), // "x, y, width, height," all between 0 and 1    
				AbsoluteLayoutFlags.All);

			Label dayNumLabel = new Label
			{
				FontSize = (Device.Idiom == TargetIdiom.Phone ? 18 : 32),
				FontAttributes = FontAttributes.Bold,
				HorizontalTextAlignment = TextAlignment.Center,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalTextAlignment = TextAlignment.Center,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				BackgroundColor = Color.Transparent,
				InputTransparent = true
			};
			dayNumLabel.SetBinding(Label.TextProperty, "DayNum");
			dayNumLabel.SetBinding(Label.TextColorProperty, "DayTextColor");
			Children.Add(dayNumLabel,
				new Rectangle(0, 0, 1, 1),
				AbsoluteLayoutFlags.All);

			Label appointmentsCountLabel = new Label
			{
				FontSize = (Device.Idiom == TargetIdiom.Phone ? 10 : 22),
				BackgroundColor = Color.Transparent,
				Margin = new Thickness(2, 0, 0, 0),
				HorizontalOptions = LayoutOptions.StartAndExpand,
				HorizontalTextAlignment = TextAlignment.Start,
				VerticalOptions = LayoutOptions.EndAndExpand,
				VerticalTextAlignment = TextAlignment.End,
				InputTransparent = true
			};
			appointmentsCountLabel.SetBinding(Label.TextProperty, "AppointmentsCount");
			appointmentsCountLabel.SetBinding(Label.TextColorProperty, "DayTextColor");
			Children.Add(appointmentsCountLabel,
				new Rectangle(0, 0, 1, 1),
				AbsoluteLayoutFlags.All);

			Image notesImage = new Image
			{
				Source = "daynotes.png",
				WidthRequest = (Device.Idiom == TargetIdiom.Phone ? 15 : 30),
				HeightRequest = (Device.Idiom == TargetIdiom.Phone ? 15 : 30),
				HorizontalOptions = LayoutOptions.EndAndExpand,
				VerticalOptions = LayoutOptions.EndAndExpand,
				InputTransparent = true
			};
			// The icon's visibility follows the item's Notes property.
			notesImage.SetBinding(VisualElement.IsVisibleProperty, "Notes");
			Children.Add(notesImage,
				new Rectangle(0, 0, 1, 1),
				AbsoluteLayoutFlags.All);

		}



	}
}
