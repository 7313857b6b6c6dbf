using MineVik.MineVik.Models;
using MineVik.MineVik.ViewModels;
using Xamarin.Forms;

namespace MineVik.MineVik
{
    /// <summary>
    /// The entities of the selected message group with their last message time and unread count;
    /// pulling refreshes the list and a tap opens the chat with that entity.
    /// </summary>
    public class SecureMessageGroupPage : BaseContentPage
    {
        readonly SecureMessageViewModel vm;

        /// <summary>
        /// custom_group marks a group after the four standard ones; the page shows both kinds alike.
        /// </summary>
        public SecureMessageGroupPage(SecureMessageViewModel m, bool custom_group)
        {
            vm = m;
            BindingContext = vm;
            this.SetBinding(TitleProperty, "GroupTitle");

            var list = new ListView
            {
                HasUnevenRows = true,
                IsPullToRefreshEnabled = true,
                Footer = "",
                ItemTemplate = new DataTemplate(typeof(SecureMessageGroupEntityViewCell)),
                RefreshCommand = new Command(vm.RefreshEntities)
            };
            list.SetBinding(ListView.ItemsSourceProperty, "GroupEntities");
            list.SetBinding(ListView.IsRefreshingProperty, "ListRefreshing");
            list.SetBinding(IsVisibleProperty, "GroupListVis");
            list.ItemSelected += (sender, e) =>
            {
                var entity = e.SelectedItem as SecureMessageGroupEntityItem;
                if (entity == null)
                    return;
                list.SelectedItem = null;
                vm.SelectedGroupEntity(entity.EntityId, entity.EntityTypeCode, entity.Name);
                App.NavigationPage = new NavigationPage(new SecureMessageChatPage(vm));
                HamburgerMenu.mdp.Detail = App.NavigationPage;
            };

            var empty = new Label { Text = MineVik.Resources.Strings.lbl_no_messages, FontSize = 20, TextColor = Color.Gray, HorizontalTextAlignment = TextAlignment.Center, Margin = new Thickness(20) };
            empty.SetBinding(IsVisibleProperty, new Binding("GroupListVis", converter: new MobileShared.Converters.NegateBooleanConverter()));

            ActivityIndicator.Content = new StackLayout { Children = { empty, list } };
            Content = ActivityIndicator;
        }
    }
}
