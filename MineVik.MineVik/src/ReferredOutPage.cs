/*
 * Shows the entities referred out from the given entity id, or a centred note when there are none;
 * HasReferrals and NoReferrals on the view model pick which of the two is visible. Selecting a row
 * finds its position in RefEntityList by ID and hands the list and index to ProfileNavigator. Page
 * appear and disappear events are forwarded to the view model.
 */
using Xamarin.Forms;
namespace MineVik.MineVik
{
    public class ReferredOutPage : BaseContentPage
    {
        ViewModels.ReferredOutViewModel _vm;
        public ReferredOutPage(string entity_id)
        {
            Title = MineVik.Resources.Strings.title_referredout;

            _vm = new ViewModels.ReferredOutViewModel(entity_id);

            // The context is set before SetupLayout, so the bindings created there resolve
            // immediately.
            this.BindingContext = _vm;

            SetupLayout();
        }

        void SetupLayout()
        {
            ListView peopleList = new ListView
            {
                HasUnevenRows = true,
                ItemTemplate = new DataTemplate(typeof(EntityCell)),
                Footer = ""
            };
            peopleList.SetBinding(ListView.ItemsSourceProperty, "ItemsSource");
            peopleList.SetBinding(ListView.IsVisibleProperty, "HasReferrals");
            peopleList.ItemSelected += (sender, e) =>
            {
                var selected = (DataModel.Settings.RecentEntity)e.SelectedItem;

                if (selected != null)
                {
                    // FindIndex returns -1 when no entity matches the selected ID, and that value
                    // is passed to the navigator unchanged.
                    var index = _vm.RefEntityList.FindIndex(x => x.ID == selected.EntityID);
                    ProfileNavigator.NavigateToEntity(this.Navigation, _vm.RefEntityList, index, selected.EntityType);
                    // Clearing the selection lets the same row be tapped again; the resulting
                    // ItemSelected with a null item is ignored by the null check.
                    peopleList.SelectedItem = null;
                }
            };

            Label noPeople = new Label
            {
                Text = MineVik.Resources.Strings.no_referrals_note,
                Opacity = 0.5,
                FontSize = 24,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            noPeople.SetBinding(Label.IsVisibleProperty, "NoReferrals");

            var content = new StackLayout
            {
                BackgroundColor = Color.FromHex(MineVik.Resources.Colors.main_bg),
                VerticalOptions = LayoutOptions.Fill,
                Children = {
                    peopleList,
                    noPeople
                }
            };

            // The layout is placed inside the base page's ActivityIndicator, which then becomes
            // the whole page content.
            ActivityIndicator.Content = content;
            Content = ActivityIndicator;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ((global::MineVik.MineVik.ViewModels.ReferredOutViewModel)BindingContext).OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ((global::MineVik.MineVik.ViewModels.ReferredOutViewModel)BindingContext).OnDisappearing();
        }
    }
}
