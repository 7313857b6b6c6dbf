/*
 * Radio-button popup for picking a treatment, bound to TreatmentOptionList and TreatmentSelection
 * on the popup's BindingContext. Inside a 300-wide relative layout the bold title sits at offset
 * 20,20, with the radio list placed under it. Tapped rows go to ListBasePopup's OnItemSelected.
 * The height overrides report the item count times the row height, so 4 treatments at 30 each give
 * 120, and let the list's height be set from outside.
 */
using System;
using System.Linq;

using Xamarin.Forms;
using MineVik.MobileShared;
using MineVik.MobileShared.Views;
using MineVik.DataModel.Core;
using MineVik.MineVik.Resources;

namespace MineVik.MineVik
{
    public class ChooseTreatmentPopup : ListBasePopup
    {
        private RadioButtonListView list_view;

        public ChooseTreatmentPopup ()
        {
            // Outer width comes from Numbers.popup_width_size; the layout and list inside stay at
            // 300.
            this.WidthRequest = Numbers.popup_width_size;
            this.BackgroundColor = Color.White;
            SetupLayout ();
        }

        private void SetupLayout ()
        {

            RelativeLayout rl = new RelativeLayout ();
            rl.WidthRequest = 300;

            Label title =
                new Label () {
                    Text = Strings.choose_treatment,
                    FontSize = 18,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.Black
                };
            rl.Children.Add (title,
                          Constraint.RelativeToParent (
                              (RelativeLayout parent) => {
                    return parent.X + 20;
                }),
                          Constraint.RelativeToParent (
                              (RelativeLayout parent) => {
                    return parent.Y + 20;
                })
            );

            // Rows are fixed at 30, which ListHeight relies on when multiplying by the item count.
            list_view =
                new RadioButtonListView () {
                    RowHeight = 30,
                    SeparatorVisibility = SeparatorVisibility.None,
                    WidthRequest = (300),
                    RadioSelectedImage = "radio_selected_aquarium.png"
                };
            list_view.SetBinding (RadioButtonListView.OptionListProperty, "TreatmentOptionList");
            list_view.SetBinding (RadioButtonListView.OptionSelectedProperty, "TreatmentSelection");
            // The selected item goes to the base class unchanged.
            list_view.ItemSelected += (object sender, SelectedItemChangedEventArgs e) => {
                this.OnItemSelected (e.SelectedItem);
            };

            rl.Children.Add (list_view,
                          Constraint.RelativeToParent (
                              (RelativeLayout parent) => {
                    return parent.X;
                }),
                          Constraint.RelativeToView (title,
                              (RelativeLayout parent, View sibling) => {
                    // The list's top is parent.X plus the title's height plus 30; a 24-high title
                    // with parent.X of 0 puts the list at 54.
                    return parent.X + sibling.Height + 20 + 10;
                })
            );

            Content = rl;

        }

        protected override int ListHeight ()
        {
            // Cast throws if any item is not a RadioButtonItem or if ItemsSource is null; no
            // options yields a height of 0.
            var num_of_list_items = list_view.ItemsSource.Cast<RadioButtonItem> ().Count ();
            return num_of_list_items * RowHeight ();
        }

        protected override int RowHeight ()
        {
            return list_view.RowHeight;
        }

        /// <summary>
        /// Sets only the list's HeightRequest, leaving the popup's own size alone.
        /// </summary>
        public override void SetListViewHeight (double height)
        {
            list_view.HeightRequest = height;
        }
    }
}
