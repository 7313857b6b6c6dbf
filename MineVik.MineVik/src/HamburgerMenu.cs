/*
 * Builds the app's master-detail shell. The master is a MenuPage, and the detail is a navigation
 * stack rooted at HomePage that is also stored in App.NavigationPage. NavigateTo turns a menu item
 * into an action: logout, a QR scan when the item has no target type, a camera page gated on
 * permissions, or otherwise a fresh stack for the target page, after which the menu closes. On
 * iOS, opening the menu hides the keyboard.
 */
using System;

using Xamarin.Forms;
using System.Windows.Input;
using MineVik.MineVik.Models;
using MineVik.MobileShared.Interfaces;

namespace MineVik.MineVik
{
    public class HamburgerMenu : MasterDetailPage
    {
        /// <summary>
        /// Set by the constructor, so each new instance replaces the previous one here.
        /// </summary>
        public static HamburgerMenu mdp;
        public HamburgerMenu()
        {
            mdp = this;
            this.IsGestureEnabled = true;
            if (Device.Idiom == TargetIdiom.Tablet)
            {
                this.MasterBehavior = MasterBehavior.Popover;
            }
            this.Master = new MenuPage();
            // App.NavigationPage is reassigned on every navigation so it tracks the current detail
            // stack.
            App.NavigationPage = new NavigationPage(new HomePage());
            this.Detail = App.NavigationPage;
            this.IsPresentedChanged += this.HideKeyBoard;
        }

        public void RefreshMenu()
        {
            // Rebuilds the master on the UI thread, so callers on other threads can use this.
            Device.BeginInvokeOnMainThread(() =>
            {
                this.Master = new MenuPage();
            });
        }

        public async void NavigateTo(Models.MenuItem menu)
        {
            try
            {
                if (menu == null)
                    return;

                // The LoginPage target means log out, and no page is built.
                if (menu.TargetType == typeof(LoginPage))
                {
                    App.Current.Logout();
                    return;
                }

                if (menu.TargetType == null)
                {
                    App.Current.ScanQRCode();
                    return;
                }

                if (menu.TargetType == typeof(TreatmentCardImageCapturePage))
                {
                    // If permissions are refused, nothing changes and the menu stays open.
                    if(await App.Current.CheckCameraExternalStoragePermissions())
                    {
                        App.NavigationPage = new NavigationPage((Page)Activator.CreateInstance(menu.TargetType));
                        this.Detail = App.NavigationPage;
                        this.IsPresented = false;
                    }
                    return;
                }


                    // The target type must derive from Page and have a public parameterless
                    // constructor, otherwise the exception is swallowed below and nothing happens.
                    App.NavigationPage = new NavigationPage((Page)Activator.CreateInstance(menu.TargetType));
                this.Detail = App.NavigationPage;
                this.IsPresented = false;
            }
            catch (Exception ex)
            {
                // just ignore.
            }
        }

        private void HideKeyBoard(object sender, EventArgs args)
        {
            // IsPresentedChanged fires on both open and close, and this check limits the work to
            // the menu opening.
            if (this.IsPresented && Device.RuntimePlatform == Device.iOS)
            {
                var keyboard = DependencyService.Get<IKeyboard>();
                keyboard.HideKeyboard();
            }
        }
    }
}
