/*
 * Shows one tab of GPS appointments as a list, bound to a PatientGPSPageItem set as BindingContext
 * that carries the view model plus this tab's Id and Index. Pull-to-refresh hands Id to the view
 * model, and tapping a row opens PatientGpsUpdatePage for that appointment. When ShowList is false
 * the list hides and a label showing NoItemsText takes its place; a downward swipe on that label
 * passes Index to the view model.
 */
using System;
using System.Linq;
using Xamarin.Forms;

using MineVik.MobileShared.Converters;

namespace MineVik.MineVik
{
	public class GPSContentView : ContentView
	{
		protected ListView list_view;

		public string Title { get; protected set; }

		public GPSContentView()
		{
			list_view = new ListView(ListViewCachingStrategy.RetainElement)
			{
				Footer = "",
				Margin = new Thickness(0, 10, 0, 0),
				HasUnevenRows = true,
				IsPullToRefreshEnabled = true,
				SeparatorVisibility = SeparatorVisibility.None,
				ItemTemplate = new DataTemplate(typeof(PatientGpsCell))
			};
			// These paths resolve against the PatientGPSPageItem itself, not against the view
			// model it carries.
			list_view.SetBinding(ListView.IsRefreshingProperty, "IsRefreshing");
			list_view.SetBinding(ListView.IsVisibleProperty, "ShowList");
			list_view.SetBinding(ListView.ItemsSourceProperty, "ItemsSource");

			list_view.Refreshing += (object s, EventArgs e) => {
				// The cast relies on BindingContext being a PatientGPSPageItem; any other type
				// throws InvalidCastException here.
				PatientGPSPageItem item = (PatientGPSPageItem)BindingContext;

				item.VM.PullToRefresh(item.Id);
			};

			list_view.ItemSelected += async (object sender, SelectedItemChangedEventArgs e) =>
			{
				if (e.SelectedItem == null) return;

				ViewModels.PatientGPSViewModel vm = ((PatientGPSPageItem)BindingContext).VM;
				Models.GpsAppointmentItem item = (Models.GpsAppointmentItem)e.SelectedItem;

				// Clearing the selection lets the same row be tapped again. Doing so raises
				// ItemSelected once more with null, which the check above ignores.
				list_view.SelectedItem = null;
				await Navigation.PushAsyncSingle(new PatientGpsUpdatePage(vm, item), true);
			};

			Label no_items_lbl = new Label
			{
				FontSize = 24,
				Opacity = 0.54,
				TextColor = Color.Black,
				FontAttributes = FontAttributes.Bold,
				HorizontalTextAlignment = TextAlignment.Center,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalTextAlignment = TextAlignment.Center,
				VerticalOptions = LayoutOptions.FillAndExpand,
			};
			no_items_lbl.SetBinding(Label.IsVisibleProperty, new Binding("ShowList", converter: new NegateBooleanConverter()));
			no_items_lbl.SetBinding(Label.TextProperty, "NoItemsText");

			SwipeGestureRecognizer swipeGesture = new SwipeGestureRecognizer
			{
				Direction = SwipeDirection.Down
			};
			swipeGesture.Swiped += OnSwiped;
			// A hidden list cannot be pulled, so the empty-state label carries its own downward
			// swipe.
			no_items_lbl.GestureRecognizers.Add(swipeGesture);

			StackLayout layout = new StackLayout();

			layout.Children.Add(list_view);
			layout.Children.Add(no_items_lbl);

			// Build the page.
			Content = layout;
		}

		void OnSwiped(object sender, SwipedEventArgs e)
		{
			// Only Down reaches the view model; the other directions are ignored.
			switch (e.Direction)
			{
				case SwipeDirection.Left:
				case SwipeDirection.Right:
				case SwipeDirection.Up:
					break;
				case SwipeDirection.Down:
					PatientGPSPageItem item = (PatientGPSPageItem)BindingContext;

					item.VM.StatusSelected(item.Index);
					break;
			}
		}
	}

}
