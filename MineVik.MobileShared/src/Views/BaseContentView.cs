using System;
using Xamarin.Forms;
using System.ComponentModel;


namespace MineVik.MobileShared.Views
{
	/// <summary>
	/// <see cref="BaseContentView"/> extends <see cref="ContentView"/>
	/// and provides a polymorphic way to specify which child element visual object
	///  should be used by the parent.
	/// </summary>
	public class BaseContentView : ContentView, INotifyPropertyChanged
	{
		/// <summary>
		/// This hides ContentView's own content property. The displayed child changes only through
		/// OnContentChanged.
		/// </summary>
		public static readonly BindableProperty ContentProperty =
            BindableProperty.Create("Content", typeof(View), typeof(BaseContentView), null, BindingMode.OneWay, propertyChanged: OnContentChanged);

		/// <summary>
		/// Gets or sets the content.
		/// </summary>
		/// <value>The content.</value>
		public new View Content
		{
			get { return (View)GetValue(ContentProperty); }
			set { SetValue(ContentProperty, value); }
		}

		private void SetBaseContent(View view) {
			base.Content = view;
		}

		/// <summary>
		/// Called when the content is changed.
		/// </summary>
		/// <param name="obj">Object.</param>
		/// <param name="oldValue">Old value.</param>
		/// <param name="newValue">New value.</param>
		private static void OnContentChanged(BindableObject obj, object oldValue, object newValue)
		{
			var layout = obj as BaseContentView;

			if (layout != null)
			{
				// SetBaseContent hands the view to ContentView for display.
				layout.SetBaseContent((View)newValue);
			}
		}
	}
}
