/*
 * A settings row with a bold title on the left and a CheckBox on the right. The bindable Checked,
 * Title and CheckBoxColor properties push their values into the child views on the main thread.
 * Tapping the row or changing the box flips Checked and raises CellTapped. disable_recursive lets
 * a caller, through DisableRecursive, stop the next box change from being handled as a tap.
 */
using System;

using Xamarin.Forms;

namespace MineVik.MobileShared.ViewTemplates
{
	public class SettingsCheckboxViewCell : Views.NoHighlightViewCell
	{
		public static readonly BindableProperty CheckBoxColorProperty = BindableProperty.Create(
			propertyName: "CheckBoxColor",
			returnType: typeof(Color),
			declaringType: typeof(SettingsCheckboxViewCell),
			defaultValue: default(Color),
			defaultBindingMode: BindingMode.OneWay,
			propertyChanged: OnCheckBoxColorChanged);

		public static readonly BindableProperty TitleProperty = BindableProperty.Create(
			propertyName: "Title",
			returnType: typeof(string),
			declaringType: typeof(SettingsCheckboxViewCell),
			defaultValue: string.Empty,
			defaultBindingMode: BindingMode.OneWay,
			propertyChanged: OnTitleChanged);

		public static readonly BindableProperty CheckedProperty = BindableProperty.Create(
			propertyName: "Checked",
			returnType: typeof(bool),
			declaringType: typeof(SettingsCheckboxViewCell),
			defaultValue: false,
			defaultBindingMode: BindingMode.TwoWay,
			propertyChanged: OnCheckedChanged);

		Label title;
		CheckBox check_box;
		/// <summary>
		/// Set by DisableRecursive and cleared by the next CheckedChanged event that does not go
		/// through OnTapped.
		/// </summary>
		bool disable_recursive;

		public Color CheckBoxColor
		{
			get { return (Color)GetValue(CheckBoxColorProperty); }
			set { SetValue(CheckBoxColorProperty, value); }
		}

		public string Title
		{
			get { return (string)GetValue(TitleProperty); }
			set { SetValue(TitleProperty, value); }
		}

		public bool Checked
		{
			get { return (bool)GetValue(CheckedProperty); }
			set { SetValue(CheckedProperty, value); }
		}

		public event EventHandler<ContentEventArgs> CellTapped;

		public SettingsCheckboxViewCell() : base()
		{
			BuildContent();
		}

		void BuildContent()
		{
			title = new Label
			{
				FontSize = 16,
				TextColor = Color.Black,
				FontAttributes = FontAttributes.Bold,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalTextAlignment = TextAlignment.Center
			};

			check_box = new CheckBox
			{
				HorizontalOptions = LayoutOptions.End
			};

			// A user click makes IsChecked differ from Checked, which runs OnTapped to flip
			// Checked and raise CellTapped. When Checked is set from code, OnCheckedChanged copies
			// it into the box, the two already match, and this handler only clears the flag. After
			// DisableRecursive, the next differing change is also skipped and clears the flag.
			check_box.CheckedChanged += (object sender, CheckedChangedEventArgs e) =>
			{
				if (Checked != check_box.IsChecked && !disable_recursive)
				{
					this.OnTapped();
				}
				else
				{
					disable_recursive = false;
				}
			};

			var content = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Padding = new Thickness(15, 5, 5, 5),
				BackgroundColor = Color.White,
				Children = { title, check_box }
			};

			this.View = content;
		}

		/// <summary>
		/// Flips Checked, whose change callback updates the box, then raises CellTapped.
		/// </summary>
		protected override void OnTapped()
		{
			this.Checked = !this.Checked;

			this.OnCellTapped();
		}

		/// <summary>
		/// Every call in this class passes no argument, so the event's Content is null.
		/// </summary>
		void OnCellTapped(object obj = null)
		{
			if (CellTapped != null)
				CellTapped(
					this,
					new ContentEventArgs
					{
						Content = obj
					});
		}

		public void DisableRecursive()
		{
			disable_recursive = true;
		}

		static void OnCheckBoxColorChanged(BindableObject obj, object oldValue, object newValue)
		{
			var layout = obj as SettingsCheckboxViewCell;

			if (layout != null)
			{
				// All three change callbacks post the update to the main thread, because bindings
				// may set these properties from other threads.
				Device.BeginInvokeOnMainThread(() => layout.check_box.Color = (Color)newValue);
			}
		}

		static void OnCheckedChanged(BindableObject obj, object oldValue, object newValue)
		{
			var layout = obj as SettingsCheckboxViewCell;

			if (layout != null)
			{
				Device.BeginInvokeOnMainThread(() => layout.check_box.IsChecked = (bool)newValue);
			}
		}

		static void OnTitleChanged(BindableObject obj, object oldValue, object newValue)
		{
			var layout = obj as SettingsCheckboxViewCell;

			if (layout != null)
			{
				Device.BeginInvokeOnMainThread(() => layout.title.Text = (string)newValue);
			}
		}
	}
}
