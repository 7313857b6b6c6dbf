/*
 * Shows patient image thumbnails in a wrapping grid that is rebuilt from scratch whenever
 * ItemsSource receives a new list. The tap and pan handlers given to the constructor are stored
 * and attached to every thumbnail built later, so the caller handles all gestures in one place.
 * Each image's Image gets its source from the ThumbImage bytes through a converter. Images with at
 * least one analysis are wrapped in an AbsoluteLayout that stacks a tracing marker over the
 * thumbnail, and the gestures go on that wrapper instead. Pan handling is attached on Android
 * only.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MineVik.DataModel.Core.Images;
using MineVik.MineVik.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MineVik.Data.Core;
using MineVik.MobileShared.Views;
using Xamarin.Forms.Internals;
using MineVik.MobileShared.Converters;

namespace MineVik.MineVik
{
	public class PatientImagesGrid : ContentView
	{
		/// <summary>
		/// UpdateItems runs whenever a different value is set. Setting the same list instance again
		/// does not raise it, so changes made inside that list stay hidden until another list is
		/// assigned. The default is null, which gives an empty grid.
		/// </summary>
		public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
			propertyName: "ItemsSource",
			returnType: typeof(List<IPatientTimepointImage>),
			declaringType: typeof(PatientImagesGrid),
			defaultValue: default(List<IPatientTimepointImage>),
			defaultBindingMode:BindingMode.OneWay,
			propertyChanged: UpdateItems);

		public List<IPatientTimepointImage> ItemsSource 
		{ 
			get { return (List<IPatientTimepointImage>)GetValue(ItemsSourceProperty); } 
			set { SetValue(ItemsSourceProperty, value); }
		}
			
		WrapLayout layout;
		/// <summary>
		/// Shared by every thumbnail; the sender is the TapGestureRecognizer whose CommandParameter
		/// holds the tapped image.
		/// </summary>
		EventHandler OnTapped;
		EventHandler<PanUpdatedEventArgs> OnPanned;

		/// <summary>
		/// The handlers must be supplied here because UpdateItems reads them each time it builds a
		/// thumbnail.
		/// </summary>
		public PatientImagesGrid(EventHandler tapped, EventHandler<PanUpdatedEventArgs> panned)
		{
			OnTapped = tapped;
			OnPanned = panned;
			layout = new WrapLayout  
			{
				Spacing = 5,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};

			this.Content = layout;
		}
	
		static void UpdateItems(BindableObject bindable, object oldValue, object newValue)
		{
			var grid = (PatientImagesGrid)bindable;
			var list = (List<IPatientTimepointImage>)newValue;

			// Clearing comes before the null check, so a null or empty list leaves no stale
			// thumbnails behind.
			grid.layout.Children.Clear ();

			if (list == null)
				return;

			foreach (var img in list) 
			{
				// Requested and minimum sizes both come from the image's own Width and Height, so
				// the wrap layout reserves exactly that cell size.
				var thumbnail_image = new Image
				{
					WidthRequest = img.Width,
					MinimumWidthRequest = img.Width,
					HeightRequest = img.Height,
					MinimumHeightRequest = img.Height
				};	
				var tapGestureRecognizer = new TapGestureRecognizer();
				// Carries the image itself, so the shared Tapped handler can tell which thumbnail
				// was hit.
				tapGestureRecognizer.CommandParameter = img;
				tapGestureRecognizer.Tapped += grid.OnTapped;

				var panGestureRecognizer = new PanGestureRecognizer();
				panGestureRecognizer.PanUpdated += grid.OnPanned;

				thumbnail_image.BindingContext = img;

				thumbnail_image.SetBinding (Image.SourceProperty, new Binding ("ThumbImage", converter: new ByteToImageFieldConverter ()));
					
				// A null Analyses collection counts the same as an empty one: the plain thumbnail
				// branch is used.
				if (img.ImageInfo.Analyses != null && img.ImageInfo.Analyses.Count > 0) 
				{
					var tracing_image = new Image
					{
						Source = "tracing.png",
						WidthRequest = 30,
						MinimumWidthRequest = 30,
						HeightRequest = 30,
						MinimumHeightRequest = 30,
						VerticalOptions = LayoutOptions.End,
						HorizontalOptions = LayoutOptions.Start
					};	

					var absoluteLayout = new AbsoluteLayout {
						WidthRequest = img.Width,
						MinimumWidthRequest = img.Width,
						HeightRequest = img.Height,
						MinimumHeightRequest = img.Height
					};

					// With AbsoluteLayoutFlags.All, the rectangle (0, 0, 1, 1) is proportional, so
					// the thumbnail fills the whole wrapper.
					absoluteLayout.Children.Add (thumbnail_image,
						new Rectangle(0d,                  //X axis
							0d,                 //Y axis
							1d,                //Width, = parent width
							1d),               //Height, = parent height
						AbsoluteLayoutFlags.All);

					// Added second, so it is drawn above the thumbnail in the same full-size
					// rectangle.
					absoluteLayout.Children.Add (tracing_image,
						new Rectangle(0d,                  //X axis
							0d,                 //Y axis
							1d,                //Width, = parent width
							1d),               //Height, = parent height
						AbsoluteLayoutFlags.All);

					// Placed on the wrapper so a tap anywhere on the combined cell reaches
					// OnTapped.
					absoluteLayout.GestureRecognizers.Add (tapGestureRecognizer);
					if (Device.OS == TargetPlatform.Android)
						absoluteLayout.GestureRecognizers.Add(panGestureRecognizer);

					grid.layout.Children.Add (absoluteLayout);
				} 
				else 
				{
					thumbnail_image.GestureRecognizers.Add (tapGestureRecognizer);
					if (Device.OS == TargetPlatform.Android)
						thumbnail_image.GestureRecognizers.Add (panGestureRecognizer);

					grid.layout.Children.Add (thumbnail_image);
				}
			}
		}
	}
}
