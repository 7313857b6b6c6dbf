/*
 * Page that captures photos of treatment cards. Once the view model reports its locations loaded,
 * the page picks a location: through a popup when there are several, directly when there is one,
 * and not at all when there are none. It passes that location to LocationSelectedCommand and opens
 * the camera. Each captured image goes to ImageCapturedCommand, and each save to the server opens
 * the camera again. A failed send offers a resend popup, and cancelling the camera returns to a
 * new HomePage.
 */
using System.Linq;
using MineVik.Data.Core.Ocean;
using MineVik.DataModel.Locations;
using MineVik.MineVik.Interfaces;
using MineVik.MineVik.ViewModels;
using MineVik.MineVik.Views.Popups;
using MineVik.MobileShared;
using MineVik.MobileShared.Popups;
using MineVik.Utility;
using Xamarin.Forms;

namespace MineVik.MineVik
{
  public class TreatmentCardImageCapturePage : BaseContentPage
	{
	  TreatmentCardImageCaptureViewModel vm;

		public TreatmentCardImageCapturePage()
		{
		    Title = MineVik.Resources.Strings.title_txcardimagecapture;
		    vm = new TreatmentCardImageCaptureViewModel();
	      BindingContext = vm;

		    SetupLayout ();
		}

		private async void SetupLayout()
		{
		    vm.ImageSendFailed += (sender, e) => ConfirmResendImage();
            
            vm.LocationsLoaded += (sender, e) => PromptForLocationIfNecessaryAndShowCamera();

            // The camera reopens on the main thread with the same size and quality settings, so
            // capture repeats until the user cancels.
            vm.ImageSavedToServer += (sender, e) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                    {
                        var camera = DependencyService.Get<ICamera>();
                        camera.TakePhotoAsync(new OceanAsyncCallback<byte[]>(ImageCaptureCallback), Program.GetImageCaptureSizeSetting().Size, Program.GetImageCaptureQualitySetting().Quality);
                    });
            };
		}

        private void PromptForLocationIfNecessaryAndShowCamera()
        {
            // Reads the view model back from BindingContext rather than the vm field; both refer
            // to the same object unless BindingContext is replaced.
            var vm = (TreatmentCardImageCaptureViewModel)BindingContext;

            if (vm != null && vm.LocationList.Count > 0)
            {
                if (vm.LocationList.Count > 1)
                {
                    ShowLocationsPopup();
                    return;
                }

                ShowCameraForLocation(vm.LocationList.First());
            }
        }

        public void ShowLocationsPopup()
        {
            // Show locations popup
            var location = new ChooseLocationPopup(vm.LocationList);
            location.ItemSelected += (s, args) =>
            {
                PopupLayout.DismissLayout();
                ShowCameraForLocation((Location) args.Content);
            };
            // The popup listens to PopupLayout size changes, and background gestures on the layout
            // are switched off before the popup is shown.
            PopupLayout.SizeChanged += location.PageSizeChanged;
            PopupLayout.EnableBackgroundGesture = false;
            Device.BeginInvokeOnMainThread(() => PopupLayout.ShowPopup(location));
        }

        public void ShowCameraForLocation(Location location)
        {
            // The location is passed to the view model before the camera opens.
            vm.LocationSelectedCommand.Execute(location);
            Device.BeginInvokeOnMainThread(() =>
            {
                var camera = DependencyService.Get<ICamera>();
                camera.TakePhotoAsync(new OceanAsyncCallback<byte[]>(ImageCaptureCallback),
                    Program.GetImageCaptureSizeSetting().Size, Program.GetImageCaptureQualitySetting().Quality);
            });
        }

	    public void ImageCaptureCallback(IOceanAsyncResult<byte[]> ar)
	    {
            // Cancelling the camera replaces the navigation page with a fresh HomePage and sets it
            // as the hamburger menu's detail, on the main thread.
            if (!ar.Cancel)
            {
                vm.ImageCapturedCommand.Execute(ar.Result);
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    App.NavigationPage = new NavigationPage(new HomePage());
                    HamburgerMenu.mdp.Detail = App.NavigationPage;
                });
            }
	    }

	    public void ConfirmResendImage()
	    {
            var confirm_popup = new ConfirmPopup
            {
                Title = MineVik.Resources.Strings.confirm,
                Message = MineVik.Resources.Strings.image_not_sent,
            };
            // Confirming resends the stored image, pops a modal from the menu's navigation and
            // closes the popup. Cancelling only closes the popup.
            confirm_popup.Confirmed += (s, args) =>
            {
                vm.ResendCapturedImageCommand.Execute(null);
                HamburgerMenu.mdp.Navigation.PopModalAsync();
                PopupLayout.DismissLayout();
            };
            confirm_popup.Cancelled += (s, args) =>
            {
                PopupLayout.DismissLayout();
            };
            Device.BeginInvokeOnMainThread(() => PopupLayout.ShowPopup (confirm_popup));
        }

        protected override bool OnBackButtonPressed()
        {
            // Back inserts a new HomePage beneath the current root and pops to it. Returning true
            // stops the default back handling.
            this.Navigation.InsertPageBefore(new HomePage(), this.Navigation.NavigationStack.First());
            this.Navigation.PopToRootAsync(true);
            return true;
        }
	}
}
