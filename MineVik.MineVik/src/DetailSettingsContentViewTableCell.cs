/*
 * Builds a white table row that stacks a bold title, a grey description and a view supplied by the
 * caller. The constructor creates the labels and layout once. After that, the three bindable
 * properties drive the row through their static change callbacks, which move to the main thread
 * before changing a label or swapping the view. Each supplied view is wired so that a tap on it
 * reaches the cell's OnTapped.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using MineVik.MobileShared.Views;
using MineVik.MobileShared;

namespace MineVik.MineVik
{
    public class DetailSettingsContentViewTableCell : NoHighlightViewCell
    {
        public DetailSettingsContentViewTableCell()
        {
            BuildContent();
        }

		public event EventHandler<ContentEventArgs> CellTapped;

		Label title;
		Label description;
		View content_view;
		StackLayout layout;

		/// <summary>
		/// Two-way by default, so a binding that gives no mode also pushes title changes back to
		/// its source.
		/// </summary>
		public static readonly BindableProperty TitleProperty = BindableProperty.Create(
			propertyName: "Title",
			returnType: typeof(string),
			declaringType: typeof(DetailSettingsContentViewTableCell),
			defaultValue: string.Empty,
			defaultBindingMode: BindingMode.TwoWay,
			propertyChanged: OnTitleChanged);

		public string Title
		{
			get => (string)this.GetValue(TitleProperty);
			set { SetValue(TitleProperty, value); }
		}

		public static readonly BindableProperty DescriptionProperty = BindableProperty.Create(
			propertyName: "Description",
			returnType: typeof(string),
			declaringType: typeof(DetailSettingsContentViewTableCell),
			defaultValue: string.Empty,
			defaultBindingMode: BindingMode.OneWay,
			propertyChanged: OnDescriptionChanged);

		public string Description
		{
			get => (string)this.GetValue(DescriptionProperty);
			set { SetValue(DescriptionProperty, value); }
		}

		public static readonly BindableProperty ContentViewProperty = BindableProperty.Create(
			propertyName: "ContentView",
			returnType: typeof(View),
			declaringType: typeof(DetailSettingsContentViewTableCell),
			defaultValue: new ContentView(),
			defaultBindingMode: BindingMode.OneWay,
			propertyChanged: OnContentViewChanged);

		public View ContentView
		{
			get => (View)this.GetValue(ContentViewProperty);
			set { SetValue(ContentViewProperty, value); }
		}

		void BuildContent()
		{
			title = new Label()
			{
				FontSize = 18,
				TextColor = Color.Black,
				FontAttributes = FontAttributes.Bold
			};

			description = new Label()
			{
				FontSize = 12,
				TextColor = Color.Gray
			};

			// Starts from the property's default view, which gets the minimum size and red
			// background set here; views assigned later through ContentView get none of these
			// settings.
			content_view = ContentView;
			content_view.MinimumHeightRequest = 10;
			content_view.MinimumWidthRequest = 10;
			content_view.BackgroundColor = Color.Red;

			// Device.OnPlatform takes iOS, Android, then Windows Phone values: top padding is 10,
			// 5 or 0 and bottom padding is 10, 0 or 0.
			layout = new StackLayout()
			{
				BackgroundColor = Color.White,
				Padding = new Thickness(15, Device.OnPlatform<int>(10, 5, 0), 15, Device.OnPlatform<int>(10, 0, 0)),

				Children =
				{
					title,
					description,
					content_view
				}
			};

			Height = 120d;
			View = layout;
		}

		static void OnTitleChanged(BindableObject obj,object oldValue, object newValue)
		{
			if (obj is DetailSettingsContentViewTableCell row)
			{
				// The update is queued on the main thread, so the label text changes after the
				// setter has returned, not during it.
				Device.BeginInvokeOnMainThread(() =>
				{
					row.title.Text = (string)newValue;
				});
			}
		}

		static void OnDescriptionChanged(BindableObject obj, object oldValue, object newValue)
		{
			if (obj is DetailSettingsContentViewTableCell row)
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					row.description.Text = (string)newValue;
				});
			}
		}

		static void OnContentViewChanged(BindableObject obj, object oldValue, object newValue)
		{
			if (obj is DetailSettingsContentViewTableCell row)
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					// The old view is removed and the new one appended, so the supplied view
					// always sits last, after the title and description.
					row.layout.Children.Remove(row.content_view);
					row.content_view = (View)newValue;

					// Every assignment adds a tap recognizer that calls the cell's OnTapped, so a
					// tap on the inner view is handled as a tap on the row.
					row.content_view.GestureRecognizers.Add(new TapGestureRecognizer
					{
						Command = new Command(async () => {
							row.OnTapped();
						})
					});

					row.layout.Children.Add(row.content_view);
				});
			}
		}
	}
}
