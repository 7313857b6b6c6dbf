/*
 * Builds the server part of the side menu: a list bound to ServerItemsSource, a separator, and an
 * add-server row. Both handlers cast BindingContext to HamburgerMenuViewModel, so the view must be
 * given one. Picking a server whose activation key has exactly 8 characters makes it active,
 * resets the ocean and shows the start page. Any other length makes it active provisionally and
 * pushes an activation page. Activation there logs out and resets, while cancel puts back the
 * previous server and its doli items, saves settings and pops. Tapping the add row pushes a
 * ServerPage, and saving it refreshes the server list.
 */
using System;
using Xamarin.Forms;
using MineVik.MobileShared.Views;
using MineVik.MobileShared;
using MineVik.MineVik.Models;
using MineVik.MineVik.ViewModels;
using MineVik.Data.Ocean;
using System.Collections.Generic;
using MineVik.DataModel.Settings;
using MineVik.DataModel.Core.Licensing;

namespace MineVik.MineVik
{
    public class ServerMenuOptions : BaseContentView
    {
        public ServerMenuOptions()
        {
            ListView list = new ListView
            {
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.None,
                ItemTemplate = new DataTemplate(typeof(MenuServerCell)),
                Footer = "",
                HeightRequest = 230,
            };

            list.SetBinding(ListView.ItemsSourceProperty, "ServerItemsSource");

            list.ItemSelected += async (object sender, SelectedItemChangedEventArgs e) =>
            {
                // Ignores the null selection, such as the one produced when the selection is
                // cleared at the end of this handler.
                if (e.SelectedItem == null)
                    return;

                HamburgerMenuViewModel vm = (HamburgerMenuViewModel)BindingContext;
                Server server = (Server)e.SelectedItem;

                if (server.ActivationKey.Length != 8){

                    // The current server and doli items are saved before SetActiveServer so the
                    // Cancelled handler can restore them.
                    OceanBase last_ocean = Program.GetOcean();
                    Dictionary<string, IDoliItem> doli_items = Program.GetDoliItems();
                    Program.SetActiveServer(server);
                    ActivationPage page = await BaseContentPage.BuildPage<ActivationPage>(true);
                    page.Activated += (object sdr, EventArgs arg) =>
                    {
                        // A successful activation ends the session under the previous server and
                        // drops the cached ocean.
                        App.Current.Logout();                        
                        Program.ResetOcean();

                    };

                    page.Cancelled += (object sdr, EventArgs arg) =>
                    {
                        // Restores the server taken from the ocean saved earlier and persists it
                        // so the switch does not survive a restart.
                        Program.SetActiveServer(last_ocean.Server);
                        Program.SetDoliItems(doli_items);
                        Program.SaveAppSettings();
                        HamburgerMenu.mdp.Navigation.PopModalAsync();
                    };
                    
                    await (HamburgerMenu.mdp.Navigation.PushModalAsync(page));
                }
                else{
                    Program.SetActiveServer(server);
                    Program.ResetOcean();
                    App.Current.ShowStartPage();
                }                
                // Cleared in both branches, after the awaited modal push in the activation case.
                list.SelectedItem = null;
            };

            BoxView separator = new BoxView { Color = Color.Gray, HeightRequest = 2, HorizontalOptions = LayoutOptions.FillAndExpand };

            Image img = new Image
            {
                Source = "add_sign.png",
                WidthRequest = 30,
                HeightRequest = 30
            };  


            Label lbl = new Label {Text = MineVik.Resources.Strings.pu_add_server, FontSize=18, VerticalTextAlignment=TextAlignment.Center};

            StackLayout add_layout = new StackLayout
            {
                Padding = new Thickness(10, 15, 10, 15),
                VerticalOptions = LayoutOptions.StartAndExpand,
                Orientation = StackOrientation.Horizontal,
                Children = { img, lbl }
            };

            // Each tap builds a new ServerPage with its own Saved and Cancelled handlers.
            add_layout.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async () =>
                {
                    ServerPage page = await BaseContentPage.BuildPage<ServerPage>();
                    page.Saved += (object sender, ContentEventArgs e) =>
                    {
                        ((HamburgerMenuViewModel)BindingContext).RefreshServerSource();
                        HamburgerMenu.mdp.Navigation.PopModalAsync();

                    };
                    page.Cancelled += (object sender, EventArgs e) =>
                    {                      
                        HamburgerMenu.mdp.Navigation.PopModalAsync();
                    };
                    await HamburgerMenu.mdp.Navigation.PushModalAsync(page);
                })
            });

            StackLayout stacksource = new StackLayout
            {
                Spacing = 0,
                Children = { list, separator, add_layout }
            };
            
            Content = stacksource;
        }
    }
}
