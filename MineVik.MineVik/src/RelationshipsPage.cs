/*
 * Lists the relationships of an entity of a given type, or shows a centred note when there are
 * none; HasRelationships and NoRelationships on the view model decide which is visible. Selecting
 * a row finds its entity in RelsEntityList by ID and opens it through ProfileNavigator, passing
 * ChangedDefault as a callback. That callback and the page's appear event both run the view
 * model's OnAppearing.
 */
using System;
using Xamarin.Forms;

namespace MineVik.MineVik
{
    public class RelationshipsPage : BaseContentPage
    {
        ViewModels.RelationshipsViewModel _vm;
        public RelationshipsPage(string entity_id, DataModel.Core.enumEntityType type)
        {

            Title = MineVik.Resources.Strings.title_relationships;


            _vm = new ViewModels.RelationshipsViewModel(entity_id, type);

            // Set before SetupLayout so the list and label bindings attach to this view model.
            this.BindingContext = _vm;

            SetupLayout();


        }

        void SetupLayout()
        {
            ListView peopleList = new ListView
            {
                HasUnevenRows = true,
                ItemTemplate = new DataTemplate(typeof(EntityDetailCell)),
                Footer = ""
            };
            peopleList.SetBinding(ListView.ItemsSourceProperty, "ItemsSource");
            peopleList.SetBinding(ListView.IsVisibleProperty, "HasRelationships");
            peopleList.ItemSelected += (sender, e) =>
            {
                var selected = (DataModel.Core.Entities.IRelationship)e.SelectedItem;

                if (selected != null)
                {
                    // The selected item is an IRelationship, matched on its EntityID; with no
                    // match FindIndex yields -1, which is passed on as is.
                    var index = _vm.RelsEntityList.FindIndex(x => x.ID == selected.EntityID);
                    // ChangedDefault is handed to the navigator as an EventHandler, and its
                    // invocation reruns this page's view model OnAppearing.
                    ProfileNavigator.NavigateToEntity(this.Navigation, _vm.RelsEntityList, index, selected.EntityType, ChangedDefault);
                    // Resetting SelectedItem re-raises ItemSelected with null, which the null
                    // check skips, and lets the same row be chosen again.
                    peopleList.SelectedItem = null;
                }
            };

            Label noPeople = new Label
            {
                Text = MineVik.Resources.Strings.no_relationships,
                Opacity = 0.5,
                FontSize = 24,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            noPeople.SetBinding(Label.IsVisibleProperty, "NoRelationships");

            var content = new StackLayout
            {
                BackgroundColor = Color.FromHex(MineVik.Resources.Colors.main_bg),
                VerticalOptions = LayoutOptions.Fill,
                Children = {
                    peopleList,
                    noPeople
                }
            };

            // The list and note are hosted inside the base page's ActivityIndicator, which becomes
            // the page content.
            ActivityIndicator.Content = content;
            Content = ActivityIndicator;
        }



        /// <summary>
        /// Reruns the view model's OnAppearing without a page appear event; the cast throws if
        /// BindingContext is no longer a RelationshipsViewModel.
        /// </summary>
        void ChangedDefault(object sender, EventArgs args)
        {
            ((ViewModels.RelationshipsViewModel)BindingContext).OnAppearing();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ((ViewModels.RelationshipsViewModel)BindingContext).OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ((ViewModels.RelationshipsViewModel)BindingContext).OnDisappearing();
        }
    }
}
