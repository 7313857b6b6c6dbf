/*
 * A view with no drawing of its own. It holds a bindable item source and checkbox settings, and it
 * turns item-source changes into Refresh events for its subscribers. Replacing ItemsSource moves
 * the collection-change subscription from the old collection to the new one, then refreshes. Any
 * later change in an observable collection also refreshes. The public OnItemSelected and
 * OnCheckboxChanged methods let outside code raise the selection and checkbox events.
 */
using System;
using Xamarin.Forms;
using System.Collections.Generic;
using MineVik.MobileShared.Models;

namespace MineVik.MobileShared.Views
{
	public class MediaGridView : Xamarin.Forms.View
	{

		/// <summary>
		/// Raised by RefreshGrid, which runs whenever ItemsSource is replaced or an observable
		/// source reports a change.
		/// </summary>
		public event EventHandler<EventArgs> Refresh;

		public event EventHandler<ContentEventArgs>ItemSelected;
		public event EventHandler<ContentEventArgs>CheckBoxChanged;

		public MediaGridView()
		{
		}

		/// <summary>
		/// Does nothing when no one has subscribed.
		/// </summary>
		public void RefreshGrid()
		{
			if (Refresh != null) {
				Refresh (this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// CheckboxColor defaults to black and ShowCheckbox defaults to false. Both register
		/// CheckboxChanged as their change callback.
		/// </summary>
		public static readonly BindableProperty CheckboxColorProperty =
			BindableProperty.Create("CheckboxColor", typeof(Color), typeof(MediaGridView), Color.Black, propertyChanged: CheckboxChanged);

		public Color CheckboxColor {
			get {return (Color)GetValue (CheckboxColorProperty); }
			set { SetValue (CheckboxColorProperty, value); }
		}


		public static readonly BindableProperty ShowCheckboxProperty =
			BindableProperty.Create("ShowCheckbox", typeof(bool), typeof(MediaGridView), false, propertyChanged: CheckboxChanged);

		public bool ShowCheckbox {
			get {return (bool)GetValue (ShowCheckboxProperty); }
			set { SetValue (ShowCheckboxProperty, value); }
		}

		static void CheckboxChanged(BindableObject bindable, object oldValue, object newValue)
		{
			var control = (MediaGridView)bindable;
		}

		//ItemSource

		public static readonly BindableProperty ItemsSourceProperty =
			BindableProperty.Create("ItemsSource", typeof(IEnumerable<BaseMediaItem>), typeof(MediaGridView), null, propertyChanged: ItemSourceChanged);

		/// <summary>
		/// Any IEnumerable of BaseMediaItem is accepted. Only a collection that also implements
		/// INotifyCollectionChanged gives live updates; any other source refreshes only when it is
		/// replaced.
		/// </summary>
		public IEnumerable<BaseMediaItem> ItemsSource {
			get {return (IEnumerable<BaseMediaItem>)GetValue (ItemsSourceProperty); }
			set { SetValue (ItemsSourceProperty, value); }
		}

		/// <summary>
		/// The handler is removed before it is added, so it is attached at most once. The grid
		/// refreshes even when the new source is null.
		/// </summary>
		static void ItemSourceChanged(BindableObject bindable, object oldValue, object newValue)
		{
			var control = (MediaGridView)bindable;
			var newItemSource = (IEnumerable<BaseMediaItem>)newValue;

			if (oldValue is System.Collections.Specialized.INotifyCollectionChanged) {
				(oldValue as System.Collections.Specialized.INotifyCollectionChanged).CollectionChanged -= control.CollectionChanged;
			}

			if (newItemSource != null) {
				if (newItemSource is System.Collections.Specialized.INotifyCollectionChanged) {
					(newItemSource as System.Collections.Specialized.INotifyCollectionChanged).CollectionChanged -= control.CollectionChanged;
					(newItemSource as System.Collections.Specialized.INotifyCollectionChanged).CollectionChanged += control.CollectionChanged;
				}
			}
			control.RefreshGrid();
		}

		/// <summary>
		/// Every kind of change (add, remove, move, reset) triggers the same full refresh, and the
		/// event details are ignored.
		/// </summary>
		void CollectionChanged (object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			RefreshGrid ();
		}


		/// <summary>
		/// The item is passed on unchanged as Content and may be null.
		/// </summary>
		public void OnItemSelected(object item)
		{
			if (ItemSelected != null) {
				ItemSelected (this, new ContentEventArgs{Content = item});
			}
		}

		public void OnCheckboxChanged(object item)
		{
			if (CheckBoxChanged != null) {
				CheckBoxChanged (this, new ContentEventArgs{Content = item});
			}
		}

	}

}
