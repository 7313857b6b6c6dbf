/*
 * Patient tab view that stacks a patient card, a list of shared presentations, an empty-state
 * label, reorder instructions and save/cancel buttons. When an AquariumPageItem is the binding
 * context, the view switches its context to the item's VM and hands the item's PopupLayout to the
 * patient card. When the view is placed in a CarouselView, it subscribes TabFocused to the
 * carousel's Appearing event. That handler opens the patient search if no patient is set and the
 * carousel's Position is 2. The instructions and the save/cancel buttons are shown only while the
 * view model reports IsInEditSharedMode.
 */
using System;
using MineVik.MineVik.ViewModels;
using MineVik.MineVik.Resources;
using Xamarin.Forms;
using MineVik.MobileShared.Models;
using MineVik.MobileShared.Views;

namespace MineVik.MineVik
{
    public class AquariumPatientPage : ContentView
    {
        /// <summary>
        /// Set in OnBindingContextChanged; the list selection and both button handlers dereference
        /// it.
        /// </summary>
        AquariumViewModel _view_model;
        AquariumPatientCard patient_card;
        StackLayout layout;
        /// <summary>
        /// Cached carousel so that TabFocused can read its Position.
        /// </summary>
        CarouselView parent;

        public AquariumPatientPage ()
        {
            SetupLayout();
        }

        void SetupLayout()
        {
            patient_card = new AquariumPatientCard()
            {
                Margin = new Thickness(10, 10, 10, 10)
            };

            var shared_label = new Label()
                   {
                       Text = Strings.aquarium_no_media_shared,
                       TextColor = Color.Gray,
                       FontSize = 22,
                       FontAttributes = FontAttributes.Bold,
                       HorizontalTextAlignment = TextAlignment.Center
                   };

            // The inverse converter makes this label visible exactly when the list, bound directly
            // to the same property below, is hidden.
            shared_label.SetBinding(VisualElement.IsVisibleProperty, new Binding("PatientHasSharedPresentations",
            mode: BindingMode.Default, converter: new InverseBooleanConverter()));

            DragAndDropListView shared_list = new DragAndDropListView()
                {
                    HasUnevenRows = true,
                    BackgroundColor = Color.Transparent,
                    Footer = ""
                };

            shared_list.SetBinding(DragAndDropListView.ItemTemplateProperty, "PatientShareItemTemplate");
            // TwoWay lets a value written by the list flow back to PatientShareItemsSource.
            shared_list.SetBinding(DragAndDropListView.ItemsSourceProperty, 
                                   new Binding("PatientShareItemsSource", mode: BindingMode.TwoWay));
            shared_list.SetBinding(DragAndDropListView.IsVisibleProperty, "PatientHasSharedPresentations");

            shared_list.ItemSelected += (sender, e) => {

                // Resetting SelectedItem to null below raises ItemSelected again with a null item,
                // and this return skips that second call.
                if (e.SelectedItem == null)
                    return;

                var p = (AquariumPresentationItem)e.SelectedItem;
                // Clearing the selection lets the same row be tapped again later.
                shared_list.SelectedItem = null;

                _view_model.SharedPresentationSelectedCommand.Execute(p);
            };

            var shared_instructions_label = new Label()
                {
                    Text = Strings.aq_share_reorder_instructions,
                    Margin = new Thickness(10,0,10,0),
                    FontSize = 16,
                    TextColor = Color.Gray,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalTextAlignment = TextAlignment.Center
                };

            shared_instructions_label.SetBinding(VisualElement.IsVisibleProperty, "IsInEditSharedMode");

            var save_button = new ExtendedButton()
            {
                Text = Strings.btn_save,
                BackgroundColor = Color.FromHex(Colors.aquarium_primary_dark),
                CornerRadius = 5,
                Padding = 0,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold
            };

            save_button.Clicked += (sender, e) =>
            {
                _view_model.SetSharedPresentations();
            };

            var cancel_button = new ExtendedButton()
            {
                Text = Strings.btn_cancel,
                BackgroundColor = Color.FromHex(Colors.aquarium_primary_dark),
                CornerRadius = 5,
                Padding = 0,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold
            };

            // Cancel asks the view model to reload the current patient's shared presentations.
            cancel_button.Clicked += (sender, e) =>
            {
                _view_model.ReloadSharedPresentationsForCurrentPatient();
            };

            // Two equal columns hold Save and Cancel side by side; EndAndExpand pushes the row to
            // the bottom of the stack.
            var save_grid = new Grid()
            {
                Margin = new Thickness(15, 0, 15, 15),
                RowSpacing = 0,
                ColumnSpacing = 15,
                VerticalOptions = LayoutOptions.EndAndExpand,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                },
                Children =
                {
                    { save_button, 0, 0 },
                    { cancel_button, 1, 0 },
                }
            };

            save_grid.SetBinding(Grid.IsVisibleProperty, "IsInEditSharedMode");


            layout = new StackLayout()
            {
                BackgroundColor = Color.White,
                Children =
                {
                    patient_card,
                    shared_instructions_label,
                    shared_label,
                    shared_list,
                    save_grid
                }
            };

            Content = layout;
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();

            // A null Parent, as after removal, returns early. A parent that is not a CarouselView
            // makes this cast throw.
            parent = (CarouselView)Parent;
            if (parent == null)
                return;
            // ClearEvents is called on the carousel before TabFocused is subscribed.
            parent.ClearEvents();
            parent.Appearing += TabFocused;
        }

        public void TabFocused(object sender, EventArgs args)
        {
            // All three conditions must hold: no patient selected, carousel Position equal to 2,
            // and a patient card present.
            if(_view_model.Patient == null && parent.Position == 2 && patient_card != null)
            {
                patient_card.ShowPatientSearch();
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Same context swap as the filter card. The PopupLayout is handed to the patient card
            // before rebinding, and rebinding re-enters this method and stops at the equality
            // check.
            if(BindingContext != null && BindingContext != _view_model)
            {
                var page_item = (AquariumPageItem)BindingContext;
                _view_model = page_item.VM;
                patient_card.pop_layout = page_item.PopupLayout;
                BindingContext = _view_model;
            }
        }
    }
}
