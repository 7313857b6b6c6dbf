/*
 * Builds reusable Xamarin.Forms cells for a settings screen, plus a background thumbnail filler
 * and a content wrapper for carousel pages. The settings cells read their starting value from
 * Program or PasscodeGracePeriodController when they are built. They write every user change
 * straight back through Program setters, so no cell keeps state the rest of the app depends on.
 * The two slider cells snap a 0–100 slider to fixed steps and map each step to an enum value.
 * ProfileThumbnailLoader walks a thumbnail list on a pool thread, and a shared flag lets the
 * caller stop it between items.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Xamarin.Forms;
using Newtonsoft.Json;

using MineVik.MineVik.Resources;
using MineVik.MobileShared.Views;
using MineVik.Utility;
using MineVik.Data.Images;
using MineVik.DataModel.Core;
using MineVik.DataModel.Core.Settings;
using MineVik.DataModel.Settings;


namespace MineVik.MineVik
{
    /// <summary>
    /// Two-line cell with a bold title and a gray description, both driven by bindable properties
    /// so they can be set from XAML or bindings.
    /// </summary>
    public class SettingsCell : ViewCell
    {
        private Label _title;
        private Label _description;

        /// <summary>
        /// Title binds TwoWay by default while Description binds OneWay; each change is forwarded
        /// to its label by the matching static handler.
        /// </summary>
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(propertyName: "Title", returnType: typeof(String), declaringType: typeof(SettingsCell), defaultValue: string.Empty, defaultBindingMode: BindingMode.TwoWay, validateValue: null, propertyChanged: OnTitleChanged);
        public static readonly BindableProperty DescriptionProperty = BindableProperty.Create(propertyName: "Description", returnType: typeof(String), declaringType: typeof(SettingsCell), defaultValue: string.Empty, defaultBindingMode: BindingMode.OneWay, validateValue: null, propertyChanged: OnDescriptionChanged);

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public string Description
        {
            get { return (string)GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }

        public SettingsCell()
        {
            _title = new Label()
                {
                    FontSize = 18.0,
                    TextColor = Color.Black,
                    FontAttributes = FontAttributes.Bold
                };
            
            _description = new Label()
                {
                    FontSize = 12.0,
                    TextColor = Color.Gray
                }; 
            // The top padding comes from Device.OnPlatform, whose arguments are ordered iOS,
            // Android, WinPhone, so it is 10, 5 or 0; the other sides are fixed.
            var stackLayout = new StackLayout()
                {
                    Padding = new Thickness(15.0, Device.OnPlatform<int>(10, 5, 0), 15.0, 10.0),
                    Children = 
                    {
                        _title, _description
                    }
                };
            View = stackLayout;
        }

        /// <summary>
        /// Bindable-property callbacks are static, so the instance is recovered from obj; the label
        /// write is queued to the main thread so a value set from a worker thread still updates the
        /// UI safely.
        /// </summary>
        private static void OnTitleChanged(BindableObject obj, object oldValue, object newValue)
        {
            SettingsCell layout = obj as SettingsCell;
            if (layout != null)
                Device.BeginInvokeOnMainThread(() =>
                    {
                        layout._title.Text = (string)newValue;
                    });
        }

        private static void OnDescriptionChanged(BindableObject obj, object oldValue, object newValue)
        {
            SettingsCell layout = obj as SettingsCell;
            if (layout != null)
                Device.BeginInvokeOnMainThread(() =>
                    {
                        layout._description.Text = (string)newValue;
                    });
        }
    }

    /// <summary>
    /// Row that turns the demo date on or off and picks its value through a DatePopup shown in the
    /// given PopupWrapper.
    /// </summary>
    public class DemoDateCell : ViewCell
    {
        Label demo_date_label;
        Button set_demo_date;
        public DemoDateCell(PopupWrapper popup_layout)
        {
            Label demo_date_row_label = new Label { Text = Strings.demo_date, TextColor = Color.Black, FontSize = 18, HorizontalOptions = LayoutOptions.StartAndExpand };
            var demo_date_switch = new Switch { IsToggled = Program.DemoDateEnabled, HorizontalOptions = LayoutOptions.End };
            // The switch only flips Program.DemoDateEnabled; the Set button checks the switch
            // state again on each click.
            demo_date_switch.Toggled += (sender, e) =>
            {
                Program.DemoDateEnabled = e.Value;
            };
            set_demo_date = new Button { Text = Strings.set, TextColor = Color.White, BackgroundColor = Color.FromHex(Colors.primary), FontAttributes = FontAttributes.Bold, HeightRequest = 35 };
            set_demo_date.Clicked += (object sender, EventArgs e) =>
            {
                // With the switch off, clicking Set does nothing and no popup appears.
                if (!demo_date_switch.IsToggled)
                    return;
                DatePopup datePopup = new DatePopup();
                // An unset DemoDate equals default(DateTime), so the picker opens on today rather
                // than on that minimum value.
                datePopup.Date = !Program.DemoDate.Equals(new DateTime()) ? Program.DemoDate : DateTime.Now;
                datePopup.SelectionCancelled += (object s, EventArgs args) =>
                {
                    popup_layout.DismissLayout();
                };

                // Choosing a date stores it in Program, shows it in the locale's short date
                // pattern and closes the popup; cancelling only closes it.
                datePopup.SelectionChanged += (object s, MobileShared.ContentEventArgs args) =>
                {
                    Program.DemoDate = (DateTime)args.Content;
                    // demo_date_label is assigned later in the constructor, but this handler runs
                    // only after a click, by which time the field is set.
                    demo_date_label.Text = Program.DemoDate.ToString(App.Locale.DateTimeFormat.ShortDatePattern);
                    popup_layout.DismissLayout();
                };
                popup_layout.ShowPopup(datePopup);
            };
            demo_date_label = new Label { Text = Program.DemoDate.ToString(App.Locale.DateTimeFormat.ShortDatePattern), FontSize = 18, VerticalTextAlignment = TextAlignment.Center };
            var u_right_stack = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { demo_date_row_label, demo_date_switch } };
            var u_left_stack = new StackLayout { HorizontalOptions = LayoutOptions.Center, Orientation = StackOrientation.Horizontal, Children = { set_demo_date, demo_date_label } };
            var str = new StackLayout
            {
                Padding = new Thickness(15.0, Device.OnPlatform<int>(10, 5, 0), 15.0, 10.0),
                Children = { u_right_stack, u_left_stack }
            };
            Height = 100;
            this.View = str;
        }
    }
    
    /// <summary>
    /// Four-step slider that picks the image capture size and saves each new choice through
    /// Program.SetImageCaptureSizeSetting.
    /// </summary>
    public class ImageSizeCell : ViewCell
    {
        /// <summary>
        /// Slider step last handled, used to skip saving when the snapped step has not changed.
        /// </summary>
        private double _selection;
        private readonly Slider _size_slider;
        private readonly Label _size_value_label;
        /// <summary>
        /// Setting object read once at construction; its Title and Size are changed in place before
        /// each save.
        /// </summary>
        private readonly ImageCaptureSize _selected_size;

        public ImageSizeCell()
        {
            this.Height = 90;

            _selected_size = Program.GetImageCaptureSizeSetting();

            var size_title_label = new Label { Text = Strings.image_size, FontSize = 18, TextColor = Color.Black, FontAttributes = FontAttributes.Bold };
            _size_value_label = new Label { TextColor = Color.Gray, FontSize = 14, FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Center };

            _size_slider = new Slider
            {
                Minimum = 0,
                Maximum = 100,
            };
            _size_slider.ValueChanged += ImageSizeValueChangedEvent;

            var size_value_stack = new StackLayout
            {
                Padding = new Thickness(0, 10, 0, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    _size_value_label, _size_slider
                }
            };

            // The negative spacing pulls the value label and slider up toward the title.
            var size_stack = new StackLayout
            {
                Spacing = -10,
                Padding = new Thickness(15, 10, 15, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children =
                    {
                        size_title_label, size_value_stack
                    }
            };

            SetInitialValueText();

            View = size_stack;
        }

        /// <summary>
        /// Maps the stored size to its slider step: Small 0, Medium 33.33, Large 66.66, Actual
        /// 99.99. If the size matches none of these, the label stays empty and the slider keeps its
        /// starting value.
        /// </summary>
        private void SetInitialValueText()
        {
            if (_selected_size.Size == eImageCaptureSize.Small)
            {
                _selection = _size_slider.Value = 0;
                _size_value_label.Text = Strings.op_image_size_small;
            }
            else if (_selected_size.Size == eImageCaptureSize.Medium)
            {
                _selection = _size_slider.Value = 33.33;
                _size_value_label.Text = Strings.op_image_size_medium;
            }
            else if (_selected_size.Size == eImageCaptureSize.Large)
            {
                _selection = _size_slider.Value = 66.66;
                _size_value_label.Text = Strings.op_image_size_large;
            }
            else if (_selected_size.Size == eImageCaptureSize.Actual)
            {
                _selection = _size_slider.Value = 99.99;
                _size_value_label.Text = Strings.op_image_size_actual;
            }
        }

        /// <summary>
        /// Snaps the raw slider value to the nearest multiple of 33.33. For example, 40 gives
        /// 40/33.33 ≈ 1.2, which rounds to 1, so the step is 33.33 (Medium). 100 gives ≈ 3.0, so
        /// the step is 99.99 (Actual).
        /// </summary>
        private void ImageSizeValueChangedEvent(object sender, ValueChangedEventArgs e)
        {
            var newStep = (int)Math.Round(e.NewValue / 33.33) * 33.33;
            // Writing the snapped value back makes the thumb jump to the step; the step recomputed
            // from that value is the same, so the slider settles there.
            _size_slider.Value = newStep;

            // Only a change of step updates the label and persists the setting, so small drags
            // within one step do not save again.
            if (newStep != _selection)
            {
                if (newStep == 0)
                {
                    _size_value_label.Text = Strings.op_image_size_small;
                    _selected_size.Title = Strings.op_image_size_small;
                    _selected_size.Size = eImageCaptureSize.Small;

                    Program.SetImageCaptureSizeSetting(_selected_size);
                }
                else if (newStep == 33.33)
                {
                    _size_value_label.Text = Strings.op_image_size_medium;
                    _selected_size.Title = Strings.op_image_size_medium;
                    _selected_size.Size = eImageCaptureSize.Medium;

                    Program.SetImageCaptureSizeSetting(_selected_size);
                }
                else if (newStep == 66.66)
                {
                    _size_value_label.Text = Strings.op_image_size_large;
                    _selected_size.Title = Strings.op_image_size_large;
                    _selected_size.Size = eImageCaptureSize.Large;

                    Program.SetImageCaptureSizeSetting(_selected_size);
                }
                else if (newStep == 99.99)
                {
                    _size_value_label.Text = Strings.op_image_size_actual;
                    _selected_size.Title = Strings.op_image_size_actual;
                    _selected_size.Size = eImageCaptureSize.Actual;

                    Program.SetImageCaptureSizeSetting(_selected_size);
                }
            }
            // The step is recorded even when no branch matched, so the next event compares against
            // what the slider now shows.
            _selection = newStep;
        }
    }

    /// <summary>
    /// Three-step slider for image capture quality, built the same way as the size cell but with
    /// steps of 50.
    /// </summary>
    public class ImageQualityCell : ViewCell
    {
        private double _selection;
        private readonly Slider _quality_slider;
        private readonly Label _quality_value_label;
        private readonly ImageCaptureQuality _selected_quality;

        public ImageQualityCell()
        {
            this.Height = 90;

            _selected_quality = Program.GetImageCaptureQualitySetting();

            var quality_title_label = new Label { Text = Strings.image_quality, FontSize = 18, TextColor = Color.Black, FontAttributes = FontAttributes.Bold };
            _quality_value_label = new Label { TextColor = Color.Gray, FontSize = 14, FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Center };

            _quality_slider = new Slider
            {
                Minimum = 0,
                Maximum = 100,
            };
            _quality_slider.ValueChanged += ImageQualityValueChangedEvent;

            var quality_value_stack = new StackLayout
            {
                Padding = new Thickness(0, 10, 0, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    _quality_value_label, _quality_slider
                }
            };

            var quality_stack = new StackLayout
            {
				Spacing = -10,
				Padding = new Thickness(15, 10, 15, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    quality_title_label, quality_value_stack
                }
            };

            SetInitialValueText();

            View = quality_stack;
        }

        /// <summary>
        /// Good maps to 0, Better to 50 and Best to 100; any other stored quality leaves the label
        /// empty.
        /// </summary>
        private void SetInitialValueText()
        {
            if (_selected_quality.Quality == eImageCaptureQuality.Good)
            {
                _selection = _quality_slider.Value = 0;
                _quality_value_label.Text = Strings.op_image_quality_good;
            }
            else if (_selected_quality.Quality == eImageCaptureQuality.Better)
            {
                _selection = _quality_slider.Value = 50;
                _quality_value_label.Text = Strings.op_image_quality_better;
            }
            else if(_selected_quality.Quality == eImageCaptureQuality.Best)
            {
                _selection = _quality_slider.Value = 100;
                _quality_value_label.Text = Strings.op_image_quality_best;
            }
        }
        
        /// <summary>
        /// Math.Round uses banker's rounding, so ties go to the even multiple. For example, 30/50 =
        /// 0.6 gives 50 (Better), 25/50 = 0.5 gives 0 (Good), and 75/50 = 1.5 gives 100 (Best).
        /// </summary>
        private void ImageQualityValueChangedEvent(object sender, ValueChangedEventArgs e)
        {
            var newStep = (int)Math.Round(e.NewValue / 50) * 50;
            _quality_slider.Value = newStep;

            if (newStep != _selection)
            {
                if (newStep == 0)
                {
                    _quality_value_label.Text = Strings.op_image_quality_good;
                    _selected_quality.Title = Strings.op_image_quality_good;
                    _selected_quality.Quality = eImageCaptureQuality.Good;

                    Program.SetImageCaptureQualitySetting(_selected_quality);
                }
                else if (newStep == 50)
                {
                    _quality_value_label.Text = Strings.op_image_quality_better;
                    _selected_quality.Title = Strings.op_image_quality_better;
                    _selected_quality.Quality = eImageCaptureQuality.Better;

                    Program.SetImageCaptureQualitySetting(_selected_quality);
                }
                else if (newStep == 100)
                {
                    _quality_value_label.Text = Strings.op_image_quality_best;
                    _selected_quality.Title = Strings.op_image_quality_best;
                    _selected_quality.Quality = eImageCaptureQuality.Best;

                    Program.SetImageCaptureQualitySetting(_selected_quality);
                }
            }
            _selection = newStep;
        }
    }

	/// <summary>
	/// Editor row for the default passcode grace period, saved on every keystroke.
	/// </summary>
	public class PasscodeGracePeriodCell : ViewCell
	{
        public PasscodeGracePeriodCell()
		{
			this.Height = 80;

			var grace_period_label = new Label { Text = Strings.passcode_grace_period, FontSize = 18, TextColor = Color.Black, FontAttributes = FontAttributes.Bold };
			var gracePeriodEditor = new BorderedEditor ();
            // The editor starts with the grace period currently returned for the Default type.
            gracePeriodEditor.Text = PasscodeGracePeriodController.GracePeriodForType (PasscodeGracePeriodController.PasscodeGracePeriodType.Default).ToString ();
            gracePeriodEditor.TextChanged += (object sender, TextChangedEventArgs e) => 
			{
				// int.TryParse leaves newValue at 0 when parsing fails. So empty text, "abc" or a
				// number too large for int saves a grace period of 0, while "15" saves 15.
				int newValue = 0;
                int.TryParse(gracePeriodEditor.Text, out newValue);
                Program.SetPasscodeGracePeriod(newValue, PasscodeGracePeriodController.PasscodeGracePeriodType.Default);
			};

			var grace_period_stack = new StackLayout
            {
				Padding = new Thickness(15.0, Device.OnPlatform<int>(10, 5, 0), 15.0, 10.0),
				Children = {
					grace_period_label, gracePeriodEditor
				}
			};

			View = grace_period_stack;
		}
	}

    /// <summary>
    /// Same editor row as PasscodeGracePeriodCell, but it reads and writes the AndroidAquarium
    /// grace period and does not set a row height.
    /// </summary>
    public class AndroidAquariumGracePeriodCell : ViewCell
    {
        public AndroidAquariumGracePeriodCell()
        {
            var grace_period_label = new Label { Text = Strings.android_aq_pass_grace_period, FontSize = 18, TextColor = Color.Black, FontAttributes = FontAttributes.Bold };
            var androidAQGracePeriodEditor = new BorderedEditor ();
            androidAQGracePeriodEditor.Text = PasscodeGracePeriodController.GracePeriodForType (PasscodeGracePeriodController.PasscodeGracePeriodType.AndroidAquarium).ToString ();
            androidAQGracePeriodEditor.TextChanged += (object sender, TextChangedEventArgs e) => 
            {
                int newValue = 0;
                int.TryParse(androidAQGracePeriodEditor.Text, out newValue);
                Program.SetPasscodeGracePeriod(newValue, PasscodeGracePeriodController.PasscodeGracePeriodType.AndroidAquarium);
            };

            var grace_period_stack = new StackLayout
            {
                Padding = new Thickness(15.0, Device.OnPlatform<int>(10, 5, 0), 15.0, 10.0),
                Children = {
                    grace_period_label, androidAQGracePeriodEditor
                }
            };

            View = grace_period_stack;
        }
    }

    /// <summary>
    /// Fills in missing thumbnail images for a list of items on a thread-pool thread, one item at a
    /// time.
    /// </summary>
    public class ProfileThumbnailLoader
    {
        /// <summary>
        /// Cancellation flag shared by every run started from this instance; the worker checks it
        /// before each item.
        /// </summary>
        private bool _cancel;

        public IEnumerable<IProfileThumbnail> ItemsSource { get; set; }

        public ProfileThumbnailLoader()
        {
            this.ItemsSource = null;
        }

        /// <summary>
        /// A null list stores null and returns without queueing any work. Otherwise the flag is
        /// cleared, which also lets any earlier loop from this instance that is still running carry
        /// on.
        /// </summary>
        public void Run(IEnumerable<IProfileThumbnail> items)
        {
            this.ItemsSource = items;
            if(ItemsSource == null)
                return;

            _cancel = false;
            ThreadPool.QueueUserWorkItem(() =>
            {
                try
                {
                    // The foreach reads ItemsSource once when the loop starts, so a later Run with
                    // a new list does not redirect a loop already in progress.
                    foreach (var drill_down_item in ItemsSource)
                    {
                        if (_cancel)
                            break;

                        // Items that already have a ThumbImage are left alone; the rest get the
                        // entity's default image at 48 by 48, assigned on the worker thread.
                        if(drill_down_item.ThumbImage == null)
                            drill_down_item.ThumbImage = DataFactory.GetEntityDefaultImage(Program.GetOcean(), drill_down_item.EntityID, drill_down_item.EntityType, 48, 48);
                    }
                }
                catch (Exception)
                {
                }
            });
        }

        /// <summary>
        /// Takes effect only between items: the item being loaded finishes first, and nothing waits
        /// for the worker to stop.
        /// </summary>
        public void Cancel()
        {
            _cancel = true;
        }
    }

    /// <summary>
    /// Wraps a BaseContentView whose Content is bound to a "Content" property on the binding
    /// context, which the inner view inherits from this cell.
    /// </summary>
    public class CarouselPageCell : ContentView 
    {
        public CarouselPageCell()
        {
            var content_view = new BaseContentView ();
            content_view.SetBinding (BaseContentView.ContentProperty, "Content");
			Content = content_view;
        }
    }
}
