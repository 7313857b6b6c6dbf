/*
 * Popup built on ListBasePopup that shows a bold title above a radio-button list. Its bindable
 * properties act as the binding source for both children. The title label and the
 * RadioButtonListView each take this popup as their binding context, so OptionList,
 * OptionSelected, RowHeightProp and RadioSelectedImage flow straight into the list. Because
 * OptionSelected is two-way, it carries the user's choice back out. ItemCount and the list's row
 * height feed ListHeight, and SetListViewHeight sets the list's requested height.
 */
using System.Collections;

using Xamarin.Forms;
using System.Collections.Generic;
using MineVik.MobileShared;

namespace MineVik.MineVik
{
  public class TemplateRadioButtonListPopup : ListBasePopup
  {
    /// <summary>
    /// ItemCount is not derived from OptionList. Callers set it, and ListHeight multiplies it by
    /// the row height.
    /// </summary>
    public static readonly BindableProperty ItemCountProperty = BindableProperty.Create("ItemCount", typeof(int), typeof(TemplateRadioButtonListPopup), 0, BindingMode.OneWay);
    public int ItemCount
    {
      get { return (int)GetValue(ItemCountProperty); }
      set { SetValue(ItemCountProperty, value); }
    }

    public static readonly BindableProperty TitleProperty = BindableProperty.Create("Title", typeof(string), typeof(TemplateRadioButtonListPopup), "", BindingMode.OneWay);
    public string Title
    {
      get { return (string)GetValue(TitleProperty); }
      set { SetValue(TitleProperty, value); }
    }

    /// <summary>
    /// The property name RowHeightProp is the path used by the list's RowHeight binding, and its
    /// default is 30.
    /// </summary>
    public static readonly BindableProperty RowHeightProperty = BindableProperty.Create("RowHeightProp", typeof(int), typeof(TemplateRadioButtonListPopup), 30, BindingMode.OneWay);
    public int RowHeightProp
    {
      get { return (int)GetValue(RowHeightProperty); }
      set { SetValue(RowHeightProperty, value); }
    }

    /// <summary>
    /// The binding is two-way, so a selection made in the list writes back through this property to
    /// whatever is bound to it.
    /// </summary>
    public static readonly BindableProperty OptionSelectedProperty = BindableProperty.Create("OptionSelected", typeof(string), typeof(TemplateRadioButtonListPopup), string.Empty, BindingMode.TwoWay);
    public string OptionSelected
    {
      get { return (string)GetValue(OptionSelectedProperty); }
      set { SetValue(OptionSelectedProperty, value); }
    }

    public static readonly BindableProperty OptionListProperty = BindableProperty.Create("OptionList", typeof(IList), typeof(TemplateRadioButtonListPopup), null, BindingMode.OneWay);
    public IList OptionList
    {
      get { return (IList)GetValue(OptionListProperty); }
      set { SetValue(OptionListProperty, value); }
    }

    public static readonly BindableProperty RadioSelectedImageProperty = BindableProperty.Create("RadioSelectedImage", typeof(string), typeof(TemplateRadioButtonListPopup), "radio_selected.png", BindingMode.OneWay);
    public string RadioSelectedImage
    {
      get { return (string)GetValue(RadioSelectedImageProperty); }
      set { SetValue(RadioSelectedImageProperty, value); }
    }

    Label title;
    RadioButtonListView list_view;

    public TemplateRadioButtonListPopup ()
    {
      WidthRequest = Numbers.popup_width_size;
      BackgroundColor = Color.White;

      SetupLayout ();
    }

    void SetupLayout ()
    {
      var layout = new RelativeLayout {
        WidthRequest = 300,
      };

      title = new Label {
        FontSize = 18,
        FontAttributes = FontAttributes.Bold,
        TextColor = Color.Black,
      };
      // Without this, the label would inherit the popup's own BindingContext and resolve Title
      // against that instead of this popup.
      title.BindingContext = this;  // set context manually
      title.SetBinding (Label.TextProperty, "Title");

      // The title sits 20 units right of and below the parent's origin.
      layout.Children.Add (title,
        Constraint.RelativeToParent((parent) => {
          return parent.X + 20;
        }),
        Constraint.RelativeToParent ((parent) => {
          return parent.Y + 20;
        })
      );

      list_view = new RadioButtonListView {
        SeparatorVisibility = SeparatorVisibility.None,
        WidthRequest = 300,
      };
      list_view.BindingContext = this;  // set context manually
      list_view.SetBinding (RadioButtonListView.OptionListProperty, "OptionList");
      list_view.SetBinding (RadioButtonListView.OptionSelectedProperty, "OptionSelected");
      list_view.SetBinding (ListView.RowHeightProperty, "RowHeightProp");
      list_view.SetBinding (RadioButtonListView.RadioSelectedImageProperty, "RadioSelectedImage");

      list_view.ItemSelected += (sender, e) => {
        OnItemSelected (e.SelectedItem);
      };

      // The list starts at the parent's left edge. Its vertical offset is the title's height plus
      // 30 (the 20 top offset plus a 10 gap), so a 24-high title puts it 54 past parent.X.
      layout.Children.Add (list_view,
        Constraint.RelativeToParent((parent) => {
          return parent.X;
        }),
        Constraint.RelativeToView(title, (parent, sibling) => {
          return parent.X + sibling.Height + 20 + 10;
        })
      );

      this.Content = layout;
    }

    protected override int ListHeight()
    {
      // Height for ItemCount rows at the list's current row height. With the default of 30 and
      // three items, that is 90.
      return ItemCount * RowHeight ();
    }

    protected override int RowHeight()
    {
      // Reads the list's current RowHeight, which comes from the RowHeightProp binding, so
      // ListHeight follows changes to that property.
      return list_view.RowHeight;
    }

    public override void SetListViewHeight (double height)
    {
      list_view.HeightRequest = height;
    }
  }
}
