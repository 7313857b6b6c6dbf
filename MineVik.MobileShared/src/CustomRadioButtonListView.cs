/*
 * Presents a list of OptionItem values as single-choice radio rows. Setting OptionList wraps each
 * option in a RadioButtonItem, makes that list the ItemsSource and records the preselected row,
 * while TemplateCell chooses the cell type used to draw rows. The ItemSelected handler keeps
 * last_selected_item as the one active row: picking a different row calls OnTapped on the previous
 * row's cell, and picking the same row again clears the record.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Xamarin.Forms;
using NControl.Controls;

namespace MineVik.MobileShared
{
	public class CustomRadioButtonListView : OptionItemListView
	{
		/// <summary>
		/// Cell type used for each row, BaseViewCell by default; each change rebuilds ItemTemplate
		/// from the new type.
		/// </summary>
		public static readonly BindableProperty TemplateCellProperty = BindableProperty.Create(
			propertyName: "TemplateCell",
			returnType: typeof(Type),
			declaringType: typeof(CustomRadioButtonListView),
			defaultValue: typeof(BaseViewCell),
			defaultBindingMode: BindingMode.TwoWay,
			propertyChanged: TemplateCellChanged);

		/// <summary>
		/// Source options; each change rebuilds the row list through UpdateOptions.
		/// </summary>
		public static readonly BindableProperty OptionListProperty = BindableProperty.Create(
			propertyName: "OptionList",
			returnType: typeof(IList),
			declaringType: typeof(CustomRadioButtonListView),
			defaultValue: null,
			defaultBindingMode: BindingMode.TwoWay,
			propertyChanged: OptionListChanged);

		/// <summary>
		/// Wrappers built from OptionList, in the same order, and used as ItemsSource.
		/// </summary>
		List<RadioButtonItem> items;

		public Type TemplateCell
		{
			get { return (Type)GetValue(TemplateCellProperty); }
			set { SetValue(TemplateCellProperty, value); }
		}

		public IList OptionList
		{
			get { return (IList)GetValue(OptionListProperty); }
			set { SetValue(OptionListProperty, value); }
		}

		private static void TemplateCellChanged(BindableObject obj, object oldValue, object newValue)
		{
			var view = obj as CustomRadioButtonListView;

			if (view != null)
			{
				view.ItemTemplate = new DataTemplate((Type)newValue);
			}
		}

		private static void OptionListChanged(BindableObject obj, object oldValue, object newValue)
		{
			var view = obj as CustomRadioButtonListView;

			if (view != null)
			{
				view.UpdateOptions();
			}
		}

		/// <summary>
		/// Holds whatever GetCell returns for the active row, or null when no row is active; the
		/// selection handler casts it to Views.WrapCellLayout to reach its cell.
		/// </summary>
		public object last_selected_item { get; protected set; }

		public CustomRadioButtonListView() : base()
		{
			items = new List<RadioButtonItem>();

			// Uses TemplateCell's value at construction, which is the BaseViewCell default unless
			// a style or subclass has already set it.
			this.ItemTemplate = new DataTemplate(TemplateCell);

			// Three cases: nothing active stores the new row; a different row calls OnTapped on
			// the old row's cell and then stores the new one; the same row again clears the
			// record, so the next pick counts as a first one.
			this.ItemSelected += (object sender, SelectedItemChangedEventArgs e) =>
			{
				var s = (CustomRadioButtonListView)sender;
				var selected = GetCell(s.SelectedItem);

				if (last_selected_item == null)
				{
					this.last_selected_item = selected;
				}
				else if (last_selected_item != selected)
				{
					var cell = (BaseViewCell)((Views.WrapCellLayout)last_selected_item).CellParent;

					cell.OnTapped();

					this.last_selected_item = selected;
				}
				else if (last_selected_item == selected)
				{
					this.last_selected_item = null;
				}
			};
		}

		public void UpdateOptions()
		{
			items = new List<RadioButtonItem>();
			this.last_selected_item = null;

			// OptionList must be non-null here, and every element is cast to OptionItem by the
			// foreach.
			foreach (OptionItem item in (IEnumerable)OptionList)
			{
				var radio_button = new RadioButtonItem
				{
					Source = item,
					Selected = item.Selected,
					Extra = item.Extra
				};

				items.Add(radio_button);

				// If several options are marked Selected, the last one in the list becomes the
				// recorded row.
				if (item.Selected)
					this.last_selected_item = radio_button;
			}

			this.ItemsSource = items;
			// Converts the stored RadioButtonItem with GetCell so it has the same form the
			// selection handler stores and compares against.
			this.last_selected_item = GetCell(this.last_selected_item);
		}
	}
}
