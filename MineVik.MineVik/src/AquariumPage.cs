/*
 * Builds the aquarium screen: a tab strip above a carousel whose items come from the view model's
 * CarouselItems, with each kept in step with the other through SelectedPage. View-model events
 * change the title, show toasts and push a player page once media has downloaded. A settings icon
 * sits in the nav bar only while the first tab is selected. A third patient tab, and a hamburger
 * handler that asks to save shared edits, are added only when the share feature is supported.
 * OnAppearing and OnDisappearing run view-model commands and switch the status bar colour and
 * drawer gesture.
 */
using System;
using Xamarin.Forms;
using MineVik.MineVik.ViewModels;
using MineVik.MobileShared;
using MineVik.MobileShared.Popups;
using MineVik.MobileShared.Views;
using System.Linq;
using CarouselView.FormsPlugin.Abstractions;
using Tab = MineVik.MobileShared.Views.Tab;

namespace MineVik.MineVik
{
    public class AquariumPage : BaseContentPage
    {
        /// <summary>
        /// Created in the constructor before any handler is wired; every handler and lifecycle
        /// override reads it.
        /// </summary>
        AquariumViewModel vm;

		/// <summary>
		/// Settings icon shown in the nav bar only while carousel position 0 is selected.
		/// </summary>
		Image imgMediaNavIcon;

        /// <summary>
        /// The tabs-and-carousel stack, kept so SelectedPage can force a re-layout after the nav
        /// bar item changes.
        /// </summary>
        StackLayout layout;
        /// <summary>
        /// Its Position is the tab index: 0 main, 1 playlist, 2 patient (present only with the
        /// share feature).
        /// </summary>
        CarouselViewControl carousel_view;

        public AquariumPage() : this(null)
        {
        }

        public AquariumPage(String patID) {
            
            Title = MineVik.Resources.Strings.title_aquarium;

            // A null or empty ID both pick the view-model constructor without a patient ID.
            if (patID == null || patID.Length == 0)
            {
                vm = new AquariumViewModel(this.PopupLayout);
            }
            else 
            {
                vm = new AquariumViewModel(this.PopupLayout, patID);
            }
            // The title gets the name appended only when it is non-empty; UI changes are queued
            // onto the main thread so the handler works whatever thread raises the event.
            vm.LoadedPage += (sender, e) => {
                if(!String.IsNullOrEmpty(vm.Name)) {
                    Device.BeginInvokeOnMainThread(() => {
                        Title = MineVik.Resources.Strings.title_aquarium + " (" + vm.Name + ")";
                        UpdateNavbar();
                    });
                }
            };
            vm.ShowToast += (sender, e) => {
                Device.BeginInvokeOnMainThread(()=>{
                    // e.Content is cast to String; the toast stays 2000 ms in the middle of the
                    // screen.
                    TextToast t = new TextToast((String)e.Content);
                    this.ToastLayout.ShowToast(t, 2000, ToastWrapper.Position.Mid);
                });
            };
            // e.Content must be a List of AquariumPresentation; the player page is built from it
            // and its events are wired before it is pushed.
            vm.MediaDownloaded += async(sender, e) => {

                var player_page = await BaseContentPage.BuildPage<AquariumPlayerPage>((System.Collections.Generic.List<DataModel.Aquarium.AquariumPresentation>)e.Content);
                // After shared videos finish playing, the page moves on to the passcode page and
                // clears the flag so later playback does not navigate again.
                player_page.PresentationsFinishedPlaying += (s2, e2) => {
                    if(vm.PlayingSharedVideos) {
						BaseContentPage.NavigateToPage(this.Navigation, typeof(QuestionnairePasscodePage), false);
						vm.PlayingSharedVideos = false;
					}
                };
                // Each presentation that starts is reported to the view model only in
                // shared-videos mode.
                player_page.PlayingPresentation += (s, args) => {
				    if (vm.PlayingSharedVideos)
				    {
					    vm.PatientPlayingSharedPresentation((DataModel.Aquarium.AquariumPresentation)args.Content);
				    }
                };
                await this.Navigation.PushAsyncSingle(player_page, true);
            };
            this.BindingContext = vm;

            SetNavBarColor(Color.FromHex(MineVik.Resources.Colors.aquarium_primary));

            this.imgMediaNavIcon = new Image
            {
                Source = "ic_settings_white.png"
            };
            this.imgMediaNavIcon.HeightRequest = 15;
            this.imgMediaNavIcon.WidthRequest = 15;

            // Clicks are ignored while content is busy. carousel_view is assigned later in
            // SetupLayout, which is fine because this runs only on a click.
            // ShowingAquariumSettings is set before navigating so OnDisappearing skips its
            // caching.
            NavBarItemClicked += (sender, e) => {

                if (!vm.IsContentBusy)
                {
                    if (carousel_view.Position == 0)
                    { // videos tab
                        vm.ShowingAquariumSettings = true;
                        NavigateToPage(this.Navigation, typeof(AquariumSettingsPage), vm);
                    }
                    else if (carousel_view.Position == 2 && vm.ShowEditSharedIcon) // patient tab
                    {
                        vm.IsInEditSharedMode = true;
                    }
                }
            };


            // Runs after vm exists, since SetupLayout subscribes to vm events and binds to it.
            SetupLayout();
                
        }

        void SetupLayout()
        {

            var tabs = new TabContainer { 
                BackgroundColor = Color.FromHex(MineVik.Resources.Colors.aquarium_primary),
                SelectorColor = Color.White
			};
              
            carousel_view = new CarouselView
            {
                Position = 0,
                AnimateTransition = true,
                HeightRequest = 200,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ItemTemplate = new AquariumTemplateSelector()
            };
            // Resolves against the BindingContext, which is vm.
            carousel_view.SetBinding(CarouselViewControl.ItemsSourceProperty, "CarouselItems");

            // A swipe moves the tab selector and updates the nav bar; the TabSelected handler
            // below does the reverse for taps.
            carousel_view.PositionSelected += (object sender, PositionSelectedEventArgs e) =>
            {
                var position = e.NewValue;
                tabs.PageSelected = position;
                this.SelectedPage(position);
            };

			tabs.TabSelected += (sender, e) => {
				// e.Content carries the tapped tab's index as an int.
				var index = (int)e.Content;
				carousel_view.Position = index;
				this.SelectedPage(index);
			};

            var main_tab = new Tab
            {
                Title = MineVik.Resources.Strings.aq_main_tab,
			    Color = Color.Transparent
            };

            var playlist_tab = new Tab {
                Title = MineVik.Resources.Strings.aq_playlist_tab,
                Color = Color.Transparent
            };

            // Check to see if we should add the Share tab
            if (Program.FeatureSupported(enumAppFeature.AquariumShare))
            {
                var patient_tab_layout = new Tab
                {
                    Title = MineVik.Resources.Strings.aq_patient_tab,
                    Color = Color.Transparent
                };

                // Order matters: list index equals carousel position, so the patient tab is index
                // 2.
                tabs.Pages = new System.Collections.Generic.List<Tab>() { main_tab, playlist_tab, patient_tab_layout };

                // Sharing with no patient chosen jumps to the patient tab at index 2.
                vm.SharedWithNoPatientSelected += (sender, e) =>
                {
                    carousel_view.Position = 2;
                    this.SelectedPage(2);
                };

                // Outside edit-shared mode the drawer opens at once. Inside it a yes/no popup
                // comes first: both answers turn the background gesture back on, dismiss the popup
                // and open the drawer, and Yes also saves through SetSharedPresentations.
                this.HamIconClicked += (sender, e) =>
                {
                    if(vm.IsInEditSharedMode) {
                        var confirm_popup = new YesNoPopup();
                        confirm_popup.SetMessage(MineVik.Resources.Strings.confirm_aquarium_save_patient_share);
                        confirm_popup.SelectionConfirmed += (s, args) =>
                        {
                            vm.SetSharedPresentations();
                            this.PopupLayout.EnableBackgroundGesture = true;
                            this.PopupLayout.DismissLayout();
                            HamburgerMenu.mdp.IsPresented = true;
                        };
                        confirm_popup.SelectionCancelled += (s, args) =>
                        {
                            this.PopupLayout.EnableBackgroundGesture = true;
                            this.PopupLayout.DismissLayout();
                            HamburgerMenu.mdp.IsPresented = true;
                        };
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // The background gesture stays off while the popup is shown and is
                            // turned back on in either answer handler.
                            this.PopupLayout.EnableBackgroundGesture = false;
                            this.PopupLayout.ShowPopup(confirm_popup);
                        });
                    } 
                    else
                    {
                        HamburgerMenu.mdp.IsPresented = true;
                    }

                };

            } else {
                tabs.Pages = new System.Collections.Generic.List<Tab>() { main_tab, playlist_tab };
            }
               
            var content_layout = new StackLayout
            {
                Padding = 0,
                Spacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { 
                        tabs, 
                        carousel_view 
                }
            };

            this.layout = content_layout;

            // The content is wrapped in the ActivityIndicator container, and that container
            // becomes the page content.
            this.ActivityIndicator.Content = layout;
            this.Content = this.ActivityIndicator;
        }

        /// <summary>
        /// Turns off the drawer swipe and sets the dark aquarium status bar, both of which
        /// OnDisappearing undoes. On return to the patient tab with an item pending a patient
        /// choice: if loading is done and no patient was picked, the item's IsShared is reverted
        /// and the pending state cleared; otherwise edit-shared mode resumes.
        /// </summary>
        protected override void OnAppearing ()
        {
            base.OnAppearing ();
            vm.AppearingCommand.Execute (null);

            App.Current.SetStatusbarColor(Color.FromHex(MineVik.Resources.Colors.aquarium_primary_dark));
            HamburgerMenu.mdp.IsGestureEnabled = false;

            if (carousel_view.Position == 2 && vm.PresentationItemSharedWithNoPatientSelected != null)
            {
                if (!vm.IsLoadingSharedPresentations && vm.Patient == null)
                {
                    vm.PresentationItemSharedWithNoPatientSelected.IsShared = false;
                    vm.PresentationItemSharedWithNoPatientSelected = null;
                    vm.PlaylistSharedWithNoPatientSelected = false;
                } else {
                    vm.IsInEditSharedMode = true;
                }
            }
        }

        /// <summary>
        /// While settings or the player is showing, it returns without calling base, so nothing is
        /// cached and the aquarium status bar and disabled drawer gesture remain.
        /// </summary>
        protected override void OnDisappearing ()
        {
            if (vm.ShowingAquariumSettings || vm.ShowingAquariumPlayer)
            {
                return;
            }
            else 
            {
                base.OnDisappearing();
				vm.CachePageCommand.Execute(null);
                App.Current.SetStatusbarColor(Color.FromHex(MineVik.Resources.Colors.primary_dark));
                HamburgerMenu.mdp.IsGestureEnabled = true;
            }     
        }

        #region Android Hardware Button
        protected override bool OnBackButtonPressed ()
        {
            // Inserting a new HomePage before the first stacked page and popping to root makes
            // HomePage the root; returning true consumes the default back handling.
            this.Navigation.InsertPageBefore (new HomePage (), this.Navigation.NavigationStack.First());
			this.Navigation.PopToRootAsync(true);
            return true;
        }
        #endregion

        /// <summary>
        /// The settings icon is shown only for index 0 and cleared for every other tab.
        /// </summary>
        void SelectedPage(int page_index)
        {
            if(page_index == 0) {
                this.SetNavBarItem(this.imgMediaNavIcon);
            } else {
                this.SetNavBarItem(null);
            }
            this.layout.ForceLayout();
        }
    }
}
