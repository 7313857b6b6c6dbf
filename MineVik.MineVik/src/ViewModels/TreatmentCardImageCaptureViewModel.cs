/*
 * Sends photos of treatment cards to the server for a chosen location. The constructor loads the
 * signed-in employee's locations and raises LocationsLoaded, and LocationSelectedCommand stores
 * the choice. Each captured image is kept as the last image and sent at once.
 * ResendCapturedImageCommand sends that same image again.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using MineVik.Data.Core.Ocean;
using MineVik.DataModel.Locations;
using MineVik.MineVik.Resources;
using Xamarin.Forms;

namespace MineVik.MineVik.ViewModels
{
    /// <summary>
    /// Photographs paper treatment cards one after another: the signed-in employee's locations are
    /// loaded, one is chosen, and each captured image is sent to the server for that location.
    /// </summary>
    public class TreatmentCardImageCaptureViewModel : BaseViewModel
    {
        Location location;
        /// <summary>
        /// Only the latest capture is kept; a new capture replaces it before it is sent.
        /// </summary>
        byte[] last_image;

        public event EventHandler<EventArgs> LocationsLoaded, ImageSavedToServer, ImageSendFailed;

        public TreatmentCardImageCaptureViewModel()
        {
            LocationList = new List<Location>();
            LocationSelectedCommand = new Command<Location>(l => location = l);
            ImageCapturedCommand = new Command<byte[]>(image =>
            {
                last_image = image;
                SendImage();
            });
            ResendCapturedImageCommand = new Command(SendImage);

            IsContentBusy = true;
            ContentIndicatorMessage = Strings.ai_loading_locations;
            Data.Employees.DataFactory.GetEmployeeLocationsAsync(Program.GetOcean(), Data.Security.DataFactory.AuthenticatedEmpID, ar =>
            {
                IsContentBusy = false;
                // A failed load gives an empty list, and LocationsLoaded is raised either way.
                LocationList = (ar != null && ar.Result != null) ? ar.Result : new List<Location>();
                Raise(LocationsLoaded);
            });
        }

        /// <summary>
        /// Each image is its own record on the server.
        /// </summary>
        void SendImage()
        {
            // Nothing is sent, and no event is raised, until an image has been captured and a
            // location has been chosen.
            if (last_image == null || location == null)
                return;
            IsContentBusy = true;
            ContentIndicatorMessage = Strings.ai_uploading;
            // A fresh braced Guid is made on each call, so a resend stores the image under a new
            // id, not the earlier one.
            Data.Images.DataFactory.SetTxCardImageAsync(Program.GetOcean(), location.ID, Data.Security.DataFactory.AuthenticatedEmpID,
                Guid.NewGuid().ToString("B"), last_image, ar =>
                {
                    IsContentBusy = false;
                    // ImageSendFailed covers both a missing result and a false one.
                    Raise(ar != null && ar.Result ? ImageSavedToServer : ImageSendFailed);
                });
        }

        void Raise(EventHandler<EventArgs> handler)
        {
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        public List<Location> LocationList { get; protected set; }
        public ICommand LocationSelectedCommand { get; protected set; }
        public ICommand ImageCapturedCommand { get; protected set; }
        public ICommand ResendCapturedImageCommand { get; protected set; }
    }
}
