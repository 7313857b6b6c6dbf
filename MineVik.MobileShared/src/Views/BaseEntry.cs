using System;
using Xamarin.Forms;

namespace MineVik.MobileShared.Views
{
	/// <summary>
	/// <see cref="BaseEntry"/> extends the <see cref="Entry"/> which is a platform specific text Entry. 
	/// It presents a single-line text entry
	/// </summary>
	public class BaseEntry : Entry
	{
		/// <summary>
		/// App-wide switches read by the platform renderers when the control is created.
		/// </summary>
		public static bool DisableClipboard;
		public static bool AutoCapitalization;

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseEntry"/> class.
        /// </summary>
		public BaseEntry()
		{
		}

		/// <summary>
		/// The cursor color property.
		/// </summary>
		public static readonly BindableProperty CursorColorProperty =
			BindableProperty.Create("CursorColor", typeof(Color), typeof(BaseEntry), Color.Black, BindingMode.TwoWay);


		/// <summary>
		/// The selct all text property.
		/// </summary>
		public static readonly BindableProperty SelectAllProperty =
			BindableProperty.Create("SelectAll", typeof(bool), typeof(BaseEntry), false, BindingMode.TwoWay);

		/// <summary>
		/// The placeholder text color property.
		/// </summary>
		public static readonly BindableProperty PlaceholderTextColorProperty =
			BindableProperty.Create("PlaceholderTextColor", typeof(Color), typeof(BaseEntry), Color.Gray, BindingMode.TwoWay);

		/// <summary>
		/// The padding property.
		/// </summary>
		public static readonly BindableProperty PaddingProperty =
			BindableProperty.Create("Padding", typeof(Thickness), typeof(BaseEntry), new Thickness(-1, -1, -1, -1), BindingMode.TwoWay);

		/// <summary>
		/// Occurs when completed.
		/// </summary>
		public event EventHandler<EventArgs> Completed;

		/// <summary>
		/// Gets or sets the color of the cursor.
		/// </summary>
		/// <value>The color of the cursor.</value>
		public Color CursorColor
		{
			// CursorColor, SelectAll, PlaceholderTextColor and Padding have no change callbacks,
			// so nothing in this class acts on their values.
			get { return (Color)GetValue(CursorColorProperty); }
			set { SetValue(CursorColorProperty, value); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether this instance should select all text.
		/// </summary>
		/// <value><c>true</c> if this instance should select all text; otherwise, <c>false</c>.</value>
		public bool SelectAll
		{
			get { return (bool)GetValue(SelectAllProperty); }
			set { SetValue(SelectAllProperty, value); }
		}

		/// <summary>
		/// Gets or sets the color of the placeholder text.
		/// </summary>
		/// <value>The color of the placeholder text.</value>
		public Color PlaceholderTextColor
		{
			get { return (Color)GetValue(PlaceholderTextColorProperty); }
			set { SetValue(PlaceholderTextColorProperty, value); }
		}

		/// <summary>
		/// Gets or sets the padding.
		/// </summary>
		/// <value>The padding.</value>
		public Thickness Padding
		{
			get { return (Thickness)GetValue(PaddingProperty); }
			set { SetValue(PaddingProperty, value); }
		}

        /// <summary>
        /// Invokes the completed.
        /// </summary>
        public void InvokeCompleted()
		{
			// This passes null event args, so handlers must not read e. The event is declared anew
			// in this class, so it is raised only here and not by the base Entry's own completion.
			if (Completed != null) Completed(this, null);
		}
	}
}
