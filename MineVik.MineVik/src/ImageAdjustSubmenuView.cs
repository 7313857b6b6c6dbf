/*
 * Builds a bottom-docked image-adjustment panel with three parts: a horizontally scrolling row of
 * icon-and-label tiles, a stack of range sliders, and close and done buttons. Tapping a tile calls
 * SelectOption. SelectOption first resets every tile's highlight and every slider's visibility,
 * then highlights the tapped tile, so after the first selection at most one slider is visible.
 * Every slider's ValueChanged raises UpdatedFilter with no payload, so a listener learns only that
 * something changed and has to read the values itself, for example from the properties the bound
 * sliders write to. Show and Hide slide the panel vertically, and both buttons hide the panel
 * before raising Close or Done.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;

using MineVik.MineVik.Resources.SVG;
using MineVik.MobileShared.Views;
using NControl.Controls;

namespace MineVik.MineVik
{
    public class ImageAdjustSubmenuView : AbsoluteLayout
    {
        /// <summary>
        /// Tiles for the scrolling row; the constructor wires each one's Clicked to SelectOption
        /// with the slider field of the same name.
        /// </summary>
        SvgIconDescView brightness;
        SvgIconDescView contrast;
        SvgIconDescView gamma;
        SvgIconDescView hue;
        SvgIconDescView saturation;
        SvgIconDescView blur;
        SvgIconDescView emboss;

        /// <summary>
        /// One slider per tile; SetupSliders sets their ranges, and SelectOption and
        /// UnselectAllOptions switch their visibility.
        /// </summary>
        LiftSlider brightness_slider;
        LiftSlider contrast_slider;
        LiftSlider gamma_slider;
        LiftSlider hue_slider;
        LiftSlider saturation_slider;
        LiftSlider blur_slider;
        LiftSlider emboss_slider;

        /// <summary>
        /// Kept as a field so that Show can scroll it from code.
        /// </summary>
        ScrollView options_scroll;

        /// <summary>
        /// Set at the start of Show and Hide, before their slide animations finish, so it reports
        /// the requested state rather than the position on screen.
        /// </summary>
        public bool Showing { get; protected set; }
        
        /// <summary>
        /// Close and Done are raised after the matching button starts hiding the panel.
        /// UpdatedFilter is raised on every slider value change. All three carry EventArgs.Empty.
        /// </summary>
        public event EventHandler<EventArgs> Close;
        public event EventHandler<EventArgs> Done;
        public event EventHandler<EventArgs> UpdatedFilter;

        public ImageAdjustSubmenuView()
        {
            // The horizontal row that becomes the scroll view's content, so tiles that don't fit
            // the width can be scrolled sideways.
            StackLayout options_layout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
            };

            // Scroll bars are hidden in both directions, and EndAndExpand asks for the bottom of
            // the available space.
            options_scroll = new ScrollView
            {
                Margin = new Thickness(10, 5, 10, 5),
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
                VerticalScrollBarVisibility = ScrollBarVisibility.Never,
                Orientation = ScrollOrientation.Horizontal,
                Content = options_layout,
            };

            SvgImage close = new SvgImage
            {
                SvgAssemblyType = typeof(ResourceLoader),
                SvgResource = typeof(ResourceLoader).Namespace + ".close.svg",
                ColorMapping = "#000000=#FFFFFF",
                HeightRequest = 25,
                WidthRequest = 25,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
            };

            // A transparent circle with no stroke, so only the wrapped icon is visible and its
            // taps raise Clicked.
            ViewButton close_button = new ViewButton
            {
                WidthRequest = 35,
                HeightRequest = 35,
                StrokeWidth = 0,
                ShapeType = ShapeType.Circle,
                Color = Color.Transparent,
                Margin = new Thickness(10, 5, 0, 0),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Start,
                View = close,
            };
            close_button.Clicked += delegate
            {
                OnClose();
            };

            SvgImage done = new SvgImage
            {
                SvgAssemblyType = typeof(ResourceLoader),
                SvgResource = typeof(ResourceLoader).Namespace + ".done.svg",
                ColorMapping = "#000000=#FFFFFF",
                HeightRequest = 30,
                WidthRequest = 30,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
            };

            ViewButton done_button = new ViewButton
            {
                WidthRequest = 35,
                HeightRequest = 35,
                StrokeWidth = 0,
                ShapeType = ShapeType.Circle,
                Color = Color.Transparent,
                Margin = new Thickness(0, 5, 10, 0),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Start,
                View = done,
            };
            done_button.Clicked += delegate 
            {
                OnDone();
            };

            // The initial ColorMapping is the same unselected mapping that UnselectAllOptions
            // restores.
            brightness = new SvgIconDescView
            {
                Description = "Brightness",
                ColorMapping = "#000000=#FFFFFF",
                SvgResource = typeof(ResourceLoader).Namespace + ".brightness.svg"
            };
            // The order of these Add calls is the left-to-right order of tiles in the row.
            options_layout.Children.Add(brightness);
            // The handler reads brightness_slider when the tap happens, not now; the slider is
            // only created later in SetupSliders, so at this point the field is still null.
            brightness.Clicked += delegate 
            {
                SelectOption(brightness, brightness_slider);
            };

            contrast = new SvgIconDescView
            {
                Description = "Contrast",
                ColorMapping = "#000000=#FFFFFF",
                SvgResource = typeof(ResourceLoader).Namespace + ".contrast.svg"
            };
            options_layout.Children.Add(contrast);
            contrast.Clicked += delegate
            {
                SelectOption(contrast, contrast_slider);
            };

            gamma = new SvgIconDescView
            {
                Description = "Gamma",
                ColorMapping = "#000000=#FFFFFF",
                SvgResource = typeof(ResourceLoader).Namespace + ".gamma.svg"
            };
            gamma.Clicked += delegate
            {
                SelectOption(gamma, gamma_slider);
            };

            hue = new SvgIconDescView
            {
                Description = "Hue",
                ColorMapping = "#000000=#FFFFFF",
                SvgResource = typeof(ResourceLoader).Namespace + ".hue.svg"
            };
            options_layout.Children.Add(hue);
            hue.Clicked += delegate
            {
                SelectOption(hue, hue_slider);
            };

            saturation = new SvgIconDescView
            {
                Description = "Saturation",
                ColorMapping = "#000000=#FFFFFF",
                SvgResource = typeof(ResourceLoader).Namespace + ".saturation.svg"
            };
            options_layout.Children.Add(saturation);
            saturation.Clicked += delegate 
            {
                SelectOption(saturation, saturation_slider);
            };

            blur = new SvgIconDescView
            {
                Description = "Blur",
                ColorMapping = "#000000=#FFFFFF",
                SvgResource = typeof(ResourceLoader).Namespace + ".blur.svg"
            };
            blur.Clicked += delegate 
            {
                SelectOption(blur, blur_slider);
            };

            emboss = new SvgIconDescView
            {
                Description = "Emboss",
                ColorMapping = "#000000=#FFFFFF",
                SvgResource = typeof(ResourceLoader).Namespace + ".camera.svg"
            };
            emboss.Clicked += delegate 
            {
                SelectOption(emboss, emboss_slider);
            };

			// Creates the slider fields that the tile handlers read on tap and returns their
			// layout.
			var sliders_layout = SetupSliders();

            // Each child gets the proportional rectangle (0,0,1,1) with AbsoluteLayoutFlags.All,
            // so every child covers the whole panel and they overlap; children added later are
            // drawn on top, which leaves options_scroll uppermost.
            Children.Add(close_button, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            Children.Add(done_button, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
			Children.Add(sliders_layout, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            Children.Add(options_scroll, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            // 120 units tall; Hide's 140-unit downward translation exceeds this, so the panel ends
            // up fully below its laid-out position.
            HeightRequest = MinimumHeightRequest = 120;
            BackgroundColor = Color.FromHex("#202124");
            HorizontalOptions = LayoutOptions.FillAndExpand;
            VerticalOptions = LayoutOptions.EndAndExpand;
        }

        /// <summary>
        /// async void: callers can't await it, and it returns to them at its first await. The row
        /// first jumps without animation to saturation at the end, and the panel slides in over 250
        /// ms. After a further 250 ms pause the row scrolls back to brightness with animation, so
        /// it sweeps right to left while brightness is already highlighted.
        /// </summary>
        public async void Show()
        {
            Showing = true;
            await options_scroll.ScrollToAsync(saturation, ScrollToPosition.End, false);
            // Brightness is selected on every Show, which drops whatever tile was active before
            // the panel was hidden.
            SelectOption(brightness, brightness_slider);
            // TranslateTo(0,0) restores the laid-out position whatever offset Hide left behind.
            await this.TranslateTo(0, 0, 250, null);
            await Task.Delay(250);
            await options_scroll.ScrollToAsync(brightness, ScrollToPosition.Start, true);
        }

        /// <summary>
        /// Only the translation changes: the panel stays in its parent layout with the same size
        /// and moves down 140 over 250 ms.
        /// </summary>
        public async void Hide()
        {
            Showing = false;
            await this.TranslateTo(0, 140, 250, null);
        }

        /// <summary>
        /// Creates the seven sliders with their ranges and change handlers and returns the stack
        /// that the constructor layers into the panel.
        /// </summary>
        private StackLayout SetupSliders()
		{
            // The range -1..1 puts zero at the midpoint. The value is bound two-way to a
            // Brightness property on the inherited BindingContext, so dragging writes it back and
            // source changes move the slider.
            brightness_slider = new LiftSlider
            {
                Minimum = -1,
                Maximum = 1,
            };
			brightness_slider.SetBinding(Slider.ValueProperty, "Brightness", BindingMode.TwoWay);
			// ValueChanged fires for binding-driven changes as well as drags, so a change in the
			// bound property also raises UpdatedFilter.
			brightness_slider.ValueChanged += delegate
			{
				OnUpdatedFilter();
			};

			contrast_slider = new LiftSlider
			{
				Minimum = 0,
				Maximum = 2,
			};
			contrast_slider.SetBinding(Slider.ValueProperty, "Contrast", BindingMode.TwoWay);
			contrast_slider.ValueChanged += delegate
			{
				OnUpdatedFilter();
			};

			// The range 0.5..6 keeps the value above zero.
			gamma_slider = new LiftSlider
			{
				Minimum = 0.5,
				Maximum = 6,
			};
			gamma_slider.SetBinding(Slider.ValueProperty, "Gamma", BindingMode.TwoWay);
			gamma_slider.ValueChanged += delegate
			{
				OnUpdatedFilter();
			};

			// The range is symmetric about zero, about -3.1416 to 3.1416.
			hue_slider = new LiftSlider
			{
				Minimum = -Math.PI,
				Maximum = Math.PI,
			};
			hue_slider.SetBinding(Slider.ValueProperty, "Hue", BindingMode.TwoWay);
			hue_slider.ValueChanged += delegate
			{
				OnUpdatedFilter();
			};

			saturation_slider = new LiftSlider
			{
				Minimum = 0,
				Maximum = 2,
			};
			saturation_slider.SetBinding(Slider.ValueProperty, "Saturation", BindingMode.TwoWay);
			saturation_slider.ValueChanged += delegate
			{
				OnUpdatedFilter();
			};

			// The range 0.01..25 keeps the value above zero.
			blur_slider = new LiftSlider
			{
				Minimum = 0.01,
				Maximum = 25,
			};
			blur_slider.ValueChanged += delegate
			{
				OnUpdatedFilter();
			};

			emboss_slider = new LiftSlider
			{
				Minimum = -1,
				Maximum = 1,
			};
			emboss_slider.ValueChanged += delegate
			{
				OnUpdatedFilter();
			};

			// The side margins of 40 and the top margin of 30 inset the sliders from the panel
			// edges; zero spacing stacks them with no gaps.
			var sliders_layout = new StackLayout
			{
				VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(40, 30, 40, 0),
                Spacing = 0,
			};
			sliders_layout.Children.Add(brightness_slider);
			sliders_layout.Children.Add(contrast_slider);
			sliders_layout.Children.Add(hue_slider);
			sliders_layout.Children.Add(saturation_slider);

			return sliders_layout;
		}

        /// <summary>
        /// Returns every tile to white icon and label and hides every slider; SelectOption relies
        /// on this to leave a single selection.
        /// </summary>
        private void UnselectAllOptions()
        {
            brightness.ColorMapping = "#000000=#FFFFFF";
            brightness.TextColor = Color.White;
            brightness_slider.IsVisible = false;

            contrast.ColorMapping = "#000000=#FFFFFF";
            contrast.TextColor = Color.White;
            contrast_slider.IsVisible = false;

            gamma.ColorMapping = "#000000=#FFFFFF";
            gamma.TextColor = Color.White;
            gamma_slider.IsVisible = false;

            hue.ColorMapping = "#000000=#FFFFFF";
            hue.TextColor = Color.White;
            hue_slider.IsVisible = false;

            saturation.ColorMapping = "#000000=#FFFFFF";
            saturation.TextColor = Color.White;
            saturation_slider.IsVisible = false;

            blur.ColorMapping = "#000000=#FFFFFF";
            blur.TextColor = Color.White;
            blur_slider.IsVisible = false;

            emboss.ColorMapping = "#000000=#FFFFFF";
            emboss.TextColor = Color.White;
            emboss_slider.IsVisible = false;
        }

        /// <summary>
        /// Clears everything first, so afterwards exactly one tile is highlighted and its slider
        /// shown, even when the same tile is tapped twice. Taking Slider rather than LiftSlider
        /// lets any slider type be passed.
        /// </summary>
        private void SelectOption(SvgIconDescView option, Slider slider)
        {
            UnselectAllOptions();
            // The same mapping string as the unselected state, but with #4885ED in place of
            // #FFFFFF, and a label in the same color, mark the active tile.
            option.ColorMapping = "#000000=#4885ED";
            option.TextColor = Color.FromHex("#4885ED");
            slider.IsVisible = true;
        }

        /// <summary>
        /// Public, so outside code can dismiss the panel the same way the close button does: hide
        /// first, then raise Close.
        /// </summary>
        public void OnClose()
        {
            // Hide returns at its first await, so Close fires while the slide-out is still
            // running.
            Hide();
            if (Close != null)
            {
                Close(this, EventArgs.Empty);
            }
        }

        private void OnDone()
        {
            // As in OnClose, Done is raised while the slide-out animation is still running.
            Hide();
            if (Done != null)
            {
                Done(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Carries no values; receivers have to read the adjustment settings themselves.
        /// </summary>
        private void OnUpdatedFilter()
        {
			if (UpdatedFilter != null)
			{
                UpdatedFilter(this, EventArgs.Empty);
            }
        }
	}
}
