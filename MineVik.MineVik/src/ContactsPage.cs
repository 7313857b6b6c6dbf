/*
 * Shows the contacts linked to one entity as a list, with a centred message in its place when
 * there are none. The page builds a ContactsViewModel from the entity id and binds to it; list
 * rows, both visibility switches and the appear/disappear calls all go through that view model.
 * Tapping a row opens the contact's profile through ProfileNavigator, with the whole contact list
 * and the tapped position passed along.
 */
using System;
using Xamarin.Forms;
using MineVik.MobileShared.Converters;
using MineVik.MineVik.ViewModels;
using MineVik.MineVik.Resources;
using MineVik.DataModel;
using MineVik.DataModel.Core;
using MineVik.DataModel.Settings;

namespace MineVik.MineVik
{
    public class ContactsPage : BaseContentPage
    {
        private ContactsViewModel vm;

        public ContactsPage(string entity_id)
        {
            Title = Strings.title_contacts;
            // The view model is created before SetupLayout runs, so the bindings and the selection
            // handler below have a view model to read.
            vm = new ContactsViewModel(entity_id);
            BindingContext = vm;

            SetupLayout();
        }

        private void SetupLayout()
        {
            var peopleList = new ListView
            {
                Footer = "",
                HasUnevenRows = true,
                ItemTemplate = new DataTemplate(typeof(EntityContactCell))
            };
            peopleList.SetBinding(ItemsView<Cell>.ItemsSourceProperty, new Binding("ItemsSource"));
            peopleList.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasContacts"));
            // Setting SelectedItem to null below raises ItemSelected again with a null item; the
            // early return ignores that second event and leaves the row unhighlighted.
            peopleList.ItemSelected += (sender, e) => 
            { 
                if (e.SelectedItem == null) return; 
                var selected = (RecentEntity)e.SelectedItem;

                peopleList.SelectedItem = null;

                // Finds the tapped row's position in EntityContactList by matching ID to EntityID,
                // so the navigator can start from that contact within the full list.
                int index = vm.EntityContactList.FindIndex(x => x.ID == selected.EntityID);            
                ProfileNavigator.NavigateToEntity(Navigation, vm.EntityContactList, index, enumEntityType.Contact, null);
            };

            var contactsError = new Label
            {
                Text = Strings.no_contacts,
                Opacity = 0.5,
                FontSize = 24,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // Bound to the same HasContacts flag as the list but negated, so exactly one of the
            // two is shown.
            contactsError.SetBinding(Label.IsVisibleProperty, new Binding 
            { 
                Path = "HasContacts",
                Converter = new NegateBooleanConverter()
            });

            var layout = new StackLayout
            {
                Spacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = 
                {
                    peopleList, 
                    contactsError
                }
            };

            // The layout goes inside the inherited ActivityIndicator container, which becomes the
            // page content.
            ActivityIndicator.Content = layout;
            Content = ActivityIndicator;
        }        

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Forwards the page's appear and disappear events to the view model.
            vm.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            vm.OnDisappearing();
        }
    }
}
