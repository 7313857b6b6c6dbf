using System.Windows.Input;
using MineVik.Data;
using MineVik.Data.Core.Ocean;
using MineVik.Data.Images;
using MineVik.MineVik.ViewModels;
using MineVik.MobileShared.Interfaces;
using Xamarin.Forms;

namespace MineVik.MineVik
{
    /// <summary>
    /// Saves a captured signature by pasting it onto a fixed white canvas and uploading the result.
    /// </summary>
    public class CaptureSignatureViewModel : BaseViewModel
    {
        /// <summary>
        /// In charge of saving the captured signature
        /// </summary>
        public ICommand SaveSignatureCommand { get; protected set; }

        public CaptureSignatureViewModel() : base()
        {
            SaveSignatureCommand = new Command<byte[]>((parameter) => 
            {
                SaveSignature(parameter);

            });
        }

        public void SaveSignature(byte[] sig_data)
        {
            // Shows the saving indicator until SignatureImageCallback clears it.
            IsContentBusy = true;
            ContentIndicatorMessage = Resources.Strings.ai_saving;

            //first, create whiteboard canvas
            IImageEditing img_service = DependencyService.Get<IImageEditing>();

            // A 600 by 250 canvas in white (255, 255, 255), so the uploaded image always has these
            // dimensions and an opaque background.
            byte[] whiteboard = img_service.CreateCanvas(600, 250, 255, 255, 255);

            //now paste the signature on whiteboard at specified coordinates
            byte[] final_sig = img_service.Composite(whiteboard, sig_data, 0, 0);

            DataFactory.SetSignatureImageAsync(Program.GetOcean(), final_sig, new OceanAsyncCallback<bool>(SignatureImageCallback));
        }

        private void SignatureImageCallback(IOceanAsyncResult<bool> result)
        {
            // Clears the busy state whatever the upload result was; a failed upload is told.
            IsContentBusy = false;
            if (!result.Result)
            {
                Device.BeginInvokeOnMainThread(() => OnToastMessage(Resources.Strings.label_upload_failed));
            }
        }
    }
}
