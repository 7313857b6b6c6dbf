/*
 * ListView that shows each entry of OptionList as a RadioButtonItem and marks one as selected by
 * swapping its image between a selected and an unselected source. The selection comes either from
 * a tap (ItemSelected, matched by item reference) or from OptionSelected (matched by item Title).
 * Bindable-property change callbacks forward to the instance Update methods, which rebuild or
 * re-mark the items list. After marking, ItemsSource and ItemTemplate are reassigned so the cells
 * pick up the new images.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MineVik.MobileShared;
using Xamarin.Forms;

namespace MineVik.MineVik
{
    public class RadioButtonListView : ListView
    {
        /// <summary>
        /// Rebuilt as a new list by UpdateOptions; selected_item_idx indexes into it.
        /// </summary>
        List<RadioButtonItem> items;
        /// <summary>
        /// -1 means no item is marked.
        /// </summary>
        int selected_item_idx = -1;
        String selected_imgsrc = "radio_selected.png";
        String unselected_imgsrc = "radio_unselected.png";

        #region Properties

        /// <summary>
        /// Defaults to RadioButtonCell; a change replaces ItemTemplate with that cell type.
        /// </summary>
        public static readonly BindableProperty TemplateCellProperty = BindableProperty.Create<RadioButtonListView, Type>(p => p.TemplateCell, typeof(RadioButtonCell), BindingMode.TwoWay, null, TemplateCellChanged);

        public Type TemplateCell { 
			get { return (Type)GetValue(TemplateCellProperty); }
			set { SetValue(TemplateCellProperty, value); }
		}

        /// <summary>
        /// Matched against item Titles. If set before OptionList, nothing matches the empty list,
        /// and UpdateOptions applies it later.
        /// </summary>
        public static readonly BindableProperty OptionSelectedProperty = BindableProperty.Create<RadioButtonListView, String>(p => p.OptionSelected, string.Empty, BindingMode.TwoWay, null, OptionSelectedChanged);

        public String OptionSelected {
			get { return (String)GetValue(OptionSelectedProperty); }
			set { SetValue(OptionSelectedProperty, value); }
		}

        public static readonly BindableProperty OptionListProperty = BindableProperty.Create<RadioButtonListView, IList>(p => p.OptionList, null, BindingMode.TwoWay, null, OptionListChanged);
		public IList OptionList {
			get { return (IList)GetValue(OptionListProperty); }
			set { SetValue(OptionListProperty, value); }
		}

		/// <summary>
		/// Stored into selected_imgsrc and re-applied through OptionSelected when it changes.
		/// </summary>
		public static readonly BindableProperty RadioSelectedImageProperty = BindableProperty.Create<RadioButtonListView, String>(p => p.RadioSelectedImage, "radio_selected.png", BindingMode.TwoWay, null, RadioSelectedImageChanged);
		public String RadioSelectedImage {
			get { return (String)GetValue(RadioSelectedImageProperty); }
			set { SetValue(RadioSelectedImageProperty, value); }
		}

        #endregion

        static void TemplateCellChanged(BindableObject obj, Type oldValue, Type newValue)
        {
            var view = obj as RadioButtonListView;
            if (view != null)
            {
                view.ItemTemplate = new DataTemplate(newValue);
            }
        }

        static void RadioSelectedImageChanged (BindableObject obj, String oldValue, String newValue)
		{
            var view = obj as RadioButtonListView;
			if (view != null) {
                view.UpdateRadioSelectedImage(newValue);
			}
		}

		static void OptionSelectedChanged (BindableObject obj, String oldValue, String newValue)
		{
            var view = obj as RadioButtonListView;
			if (view != null) {
                view.UpdateOptionSelected(newValue);
			}
		}

		static void OptionListChanged (BindableObject obj, IList oldValue, IList newValue)
		{
            var view = obj as RadioButtonListView;
			if (view != null) {
                view.UpdateOptions();
			}
		}

		/// <summary>
		/// The template starts from TemplateCell's default type, RadioButtonCell.
		/// </summary>
		public RadioButtonListView ()
		{
            this.items = new List<RadioButtonItem>();
            this.ItemTemplate = new DataTemplate (TemplateCell);
            this.ItemSelected += (sender, e) => {
                // A null SelectedItem, as raised when the selection is cleared, leaves the marks
                // unchanged.
                if(e.SelectedItem == null)
                {
                    return;
                }
                if(selected_item_idx > -1) {
                    this.items[selected_item_idx].ImageSource = unselected_imgsrc;
                }
                // Found by reference, so SelectedItem must be an item from this list; the previous
                // mark was cleared just above.
                selected_item_idx = this.items.FindIndex (a => a == e.SelectedItem);
                var radioBtnItem = e.SelectedItem as RadioButtonItem;
                radioBtnItem.ImageSource = selected_imgsrc;
                // Reassigning the source and template makes the list redraw with the changed
                // images.
                this.ItemsSource = this.items;
                this.ItemTemplate = new DataTemplate (TemplateCell);
			};
		}

		/// <summary>
		/// Requires OptionList to be non-null. Each option becomes a new unselected item, in a
		/// new list so that the ListView sees its ItemsSource change.
		/// </summary>
		public void UpdateOptions()
        {
            this.items = new List<RadioButtonItem>();
            selected_item_idx = -1;
            foreach(var option in this.OptionList)
            {
                var item = new RadioButtonItem()
                {
                    Source = option,
                    ImageSource = unselected_imgsrc
                };
                this.items.Add(item);
            }
            // OptionSelected is applied only when no index is held. The index is cleared with the
            // old items, so OptionSelected is re-applied to the new list.
            if(selected_item_idx == -1) {
                UpdateOptionSelected(this.OptionSelected);
            }
            this.ItemsSource = this.items;
        }

		public void UpdateOptionSelected(String selected)
        {
            // The old mark is cleared first. If the new title matches nothing, no item stays
            // marked and the list is not refreshed.
            if(selected_item_idx != -1) {
                this.items[selected_item_idx].ImageSource = unselected_imgsrc;
            }
            selected_item_idx = this.items.FindIndex (a => a.Title == selected);
			if (selected_item_idx != -1) {
                this.items[selected_item_idx].ImageSource = selected_imgsrc;
                ScrollToSelectedItem ();
				this.ItemsSource = this.items;
				this.ItemTemplate = new DataTemplate (TemplateCell);
			}
		}

		public void ScrollToSelectedItem (bool animate = false, ScrollToPosition scroll_dir = ScrollToPosition.MakeVisible)
		{
            // Does nothing with an empty list or an index outside 0..Count-1, such as the -1 of no
            // selection.
            if(this.items.Count == 0 || selected_item_idx >= this.items.Count || selected_item_idx < 0) {
                return;
            }
			ScrollTo (this.items[selected_item_idx], ScrollToPosition.MakeVisible, animate);
		}

        /// <summary>
        /// Re-applying OptionSelected redraws the currently selected item with the new image.
        /// </summary>
        public void UpdateRadioSelectedImage (String image)
        {
            selected_imgsrc = image;
            UpdateOptionSelected(this.OptionSelected);
        }
    }
}
