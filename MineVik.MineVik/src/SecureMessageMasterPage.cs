/*
 * A Xamarin.Forms master page shows a header with a back arrow, a Refresh row, a send-message row
 * and then one view per secure message group. Group lists arrive in two ways: from the view
 * model's RefreshGroups event and from the server-scope cache when the page appears. Both paths go
 * through RefreshGroups, which edits the views on the main thread. The dictionary of views keyed
 * by group Id and the group_content stack share state, and RefreshGroups adds to and removes from
 * both together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NControl.Controls;
using Xamarin.Forms;
using MineVik.MobileShared.Views;
using MineVik.MobileShared;
using static MineVik.Data.Core.FileCache;
using MineVik.DataModel.SecureMessage;
using MineVik.MineVik.Resources;
using MineVik.MineVik.ViewModels;

namespace MineVik.MineVik
{
    public class SecureMessageMasterPage : BaseContentPage
    {
        /// <summary>
        /// Shared view model; fetching groups, selecting a group and the entity search page all
        /// work through this one instance.
        /// </summary>
        SecureMessageViewModel vm;
        /// <summary>
        /// Each entry's view is also a child of group_content, so any removal has to touch both
        /// collections.
        /// </summary>
        Dictionary<Guid, SecureMessageGroupView> group_dict;

        StackLayout group_content;

        /// <summary>
        /// The page never navigates away by itself; the back button only raises this event, so the
        /// owner must handle leaving.
        /// </summary>
        public event EventHandler<EventArgs> Exit;

        public SecureMessageMasterPage(SecureMessageViewModel m)
        {
            this.Title = "NOT VISIBLE";

            vm = m;
            // The event payload is cast straight to a group list; Content of any other type throws
            // InvalidCastException here.
            vm.RefreshGroups += (sender, e) =>
            {
                RefreshGroups((List<SecureMessageGroup>)e.Content);
            };

            this.BindingContext = vm;
            this.BackgroundColor = Color.FromHex(Colors.primary);

            group_dict = new Dictionary<Guid, SecureMessageGroupView>();

            SetupLayout();
        }

        void SetupLayout()
        {
            //back button
            var btn = new ViewButton
            {
                BackgroundColor = Color.Transparent,
                ShapeType = ShapeType.Box,
                StrokeWidth = 0,
                WidthRequest = 40,
                MinimumWidthRequest = 40,
                HeightRequest = 40,
                MinimumHeightRequest = 40,
                View = new ArrowIcon
                {
                    IconColor = Color.White,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                },
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(10,0,0,0)
            };

            btn.Clicked += (sender, e) => { OnExitPage(); };

            var template_name = new Label { Text = "Messaging", TextColor = Color.White, FontSize = 28, Margin = new Thickness(0,0,25,0), FontAttributes = FontAttributes.Bold, VerticalOptions = LayoutOptions.CenterAndExpand, HorizontalOptions = LayoutOptions.CenterAndExpand};

            var header = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { btn, template_name }
            };

            var line = new BoxView { Color = Color.White, Opacity = 0.5, HeightRequest = 3, Margin = new Thickness(15,10,15,0), HorizontalOptions = LayoutOptions.FillAndExpand };

            var refresh_svg = new SvgImage
            {
                SvgAssemblyType = typeof(Resources.SVG.ResourceLoader),
                SvgResource = typeof(Resources.SVG.ResourceLoader).Namespace + ".refresh.svg",
                ColorMapping = "#000000=#FFFFFF",
                HeightRequest = 30,
                WidthRequest = 30,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center

            };

            var refresh_lbl = new Label { Text = "Refresh", TextColor = Color.White, FontSize = 24, FontAttributes = FontAttributes.Bold, VerticalOptions = LayoutOptions.Center};

            var refresh = new StackLayout
            {
                Spacing = 15,
                Margin = new Thickness(25,10,10,10),
                Orientation = StackOrientation.Horizontal,
                Children = { refresh_svg, refresh_lbl },
                GestureRecognizers = {
                new TapGestureRecognizer{
                    Command = new Command(()=>{
                        // The tap only asks the view model for groups; the shown list changes only
                        // through RefreshGroups.
                        vm.GetGroups();
                    })
                }}
            };


            var compose_svg = new SvgImage
            {
                SvgAssemblyType = typeof(Resources.SVG.ResourceLoader),
                SvgResource = typeof(Resources.SVG.ResourceLoader).Namespace + ".send.svg",
                ColorMapping = "#231F20=#FFFFFF",
                HeightRequest = 30,
                WidthRequest = 30,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            var compose_lbl = new Label { 
                Text = Strings.lbl_send_message, 
                TextColor = Color.White, 
                FontSize = 24, 
                FontAttributes = FontAttributes.Bold, 
                VerticalOptions = LayoutOptions.Center 
            };

            var compose = new StackLayout
            {
                Spacing = 15,
                Margin = new Thickness(25, 10, 10, 10),
                Orientation = StackOrientation.Horizontal,
                Children = { compose_svg, compose_lbl },
                GestureRecognizers = {
                    new TapGestureRecognizer{
                        Command = new Command(async ()=>{
                            // The search page is handed this same view model, and
                            // RefreshEntitySearch runs before it is built and pushed modally
                            // inside a NavigationPage on the master's navigation.
                            vm.RefreshEntitySearch();
                            SecureMessageEntitySearchPage page = new SecureMessageEntitySearchPage(vm);
                            await HamburgerMenu.mdp.Master.Navigation.PushModalAsyncSingle(new NavigationPage(page), true);
                        })
                    }}
            };

            var line2 = new BoxView { Color = Color.White, Opacity = 0.5, HeightRequest = 3, Margin = new Thickness(15, 10, 15, 0), HorizontalOptions = LayoutOptions.FillAndExpand };

            group_content = new StackLayout { Spacing = 0 };

            var view = new StackLayout
            {
                Spacing = 0,
                Children = { header, line, refresh, compose, line2, group_content }
            };

            Content = view;
        }

        void OnExitPage()
        {
            // With no subscriber, tapping the back button does nothing.
            if (Exit != null) Exit(this, EventArgs.Empty);
        }

        void RefreshGroups(List<SecureMessageGroup> groups)
        {
            // A null or empty list is ignored, so the current views stay; an empty result never
            // clears the list.
            if (groups != null && groups.Count > 0)
            {
                // The Children edits are queued onto the UI thread, whichever thread called this
                // method.
                Device.BeginInvokeOnMainThread(() =>
                {
                    // remove non visible
                    Dictionary<Guid, SecureMessageGroupView>.KeyCollection keys = group_dict.Keys;
                    if (keys.Count > 0)
                    {
                        List<Guid> keeps = groups.Select(x => x.Id).ToList();
                        // ToList copies the keys first, because removing from group_dict while its
                        // live KeyCollection is being enumerated would throw. Example: shown
                        // {A,B,C}, incoming {B,D} gives removals {A,C}, and D is added in the loop
                        // below.
                        List<Guid> removals = keys.Except(keeps).ToList();
                        foreach (Guid removal in removals)
                        {
                            SecureMessageGroupView view = group_dict[removal];
                            group_content.Children.Remove(view);
                            group_dict.Remove(removal);
                        }
                    }


                    foreach (SecureMessageGroup group in groups)
                    {
                        if (group_dict.ContainsKey(group.Id))
                        {
                            // An existing view is only rebound to the new group object, not moved,
                            // so a changed Index does not reorder it.
                            group_dict[group.Id].BindingContext = group;
                        }
                        else
                        {
                            SecureMessageGroupView view = new SecureMessageGroupView();
                            view.Selected += (sender, e) =>
                            {
                                // The handler captures the group object it was created with, so
                                // later rebinding does not change the name, Id or Index used here.
                                vm.SelectGroup(group.Name, group.Id);
                                // The second argument is true only for Index above 3: Index 4
                                // passes true, Index 3 passes false.
                                HamburgerMenu.mdp.Detail = new SecureMessageGroupPage(vm, group.Index > 3);
                                HamburgerMenu.mdp.IsPresented = false;
                            };
                            view.BindingContext = group;
                            // Index must be between 0 and the current child count, or Insert
                            // throws ArgumentOutOfRangeException. For example, with 2 children an
                            // Index of 5 throws.
                            group_content.Children.Insert(group.Index, view);
                            group_dict.Add(group.Id, view);
                        }
                    }
                });
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Shows the last cached group list straight away. A null result from the cache is
            // ignored by RefreshGroups.
            var groups = Program.GetOceanCache().GetEncryptedData<List<SecureMessageGroup>>(CacheScope.Server, "SecureMessageGroups");
            RefreshGroups(groups);
        }
    }
}
