/*
 * Holds a two-way bindable Date for date-picking popups and exposes three events. DateTimeChanged
 * fires from the Date change callback, while SelectionChanged and SelectionCancelled fire only
 * when derived code calls the protected On methods.
 */
using System;

using Xamarin.Forms;
using MineVik.MobileShared;
using MineVik.MobileShared.Views;

namespace MineVik.MineVik
{
	public class BaseDatePopup : Card
	{
		public static readonly BindableProperty DateTimeProperty = BindableProperty.Create(propertyName: "Date", returnType: typeof(DateTime), declaringType: typeof(BaseDatePopup), defaultValue: default(DateTime), propertyChanged: OnDateChanged, defaultBindingMode: BindingMode.TwoWay);
		public DateTime Date
		{
			get { return (DateTime)GetValue(DateTimeProperty); }
			set { SetValue(DateTimeProperty, value); }
		}

        public BaseDatePopup() : base()
		{
		}

		/// <summary>
		/// Writing newValue back to Date stores an equal value, so this callback does not run
		/// again; DateTimeChanged then fires with empty args.
		/// </summary>
		private static void OnDateChanged(BindableObject obj, object oldValue, object newValue)
		{
			var control = obj as BaseDatePopup;

			if (control != null)
			{
				control.Date = (DateTime)newValue;
				control.OnDateTimeChanged(newValue);
			}
		}

		#region EventHandler

		public event EventHandler<EventArgs> DateTimeChanged;
		public event EventHandler<ContentEventArgs> SelectionChanged;
		public event EventHandler<EventArgs> SelectionCancelled;

		protected virtual void OnDateTimeChanged(object item)
		{
			if (DateTimeChanged != null)
			{
				DateTimeChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Wraps the chosen item in ContentEventArgs.Content; CalendarPicker casts it to DateTime.
		/// </summary>
		protected virtual void OnSelectionChanged(object item)
		{
			if (SelectionChanged != null)
			{
				SelectionChanged(this, new ContentEventArgs { Content = item });
			}
		}

		/// <summary>
		/// The item argument is ignored; listeners receive EventArgs.Empty.
		/// </summary>
		protected virtual void OnSelectionCancelled(object item)
		{
			if (SelectionCancelled != null)
			{
				SelectionCancelled(this, EventArgs.Empty);
			}
		}
		#endregion
	}
}
