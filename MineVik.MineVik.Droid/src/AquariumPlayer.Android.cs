using System;
using System.Collections.Generic;
using Android.Content;
using MineVik.DataModel.Aquarium;
using MineVik.MineVik.Interfaces;
using MineVik.MobileShared.Android;
using MineVik.Utility;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(MineVik.MineVik.Droid.AquariumPlayer))]
namespace MineVik.MineVik.Droid
{
    public class AquariumPlayer : IAquariumPlayer
    {
        /// <summary>
        /// Hands the presentations and the patient they were shared with (if any) to
        /// AquariumPlayerActivity through ActivityData, then starts it. Without a patient the key is
        /// removed, so the player records no viewing for an earlier patient.
        /// </summary>
        public void PlayVideo(List<AquariumPresentation> media, String patID = null)
        {
            try
            {
                Context context = Forms.Context as Android.App.Activity;
                Intent intent = new Intent(context, typeof(AquariumPlayerActivity));
                intent.AddFlags(ActivityFlags.NewTask);

                ActivityData.DataObject["AquariumPresentation"] = media;
                if (string.IsNullOrEmpty(patID))
                {
                    ActivityData.DataObject.Remove("PatientID");
                }
                else
                {
                    ActivityData.DataObject["PatientID"] = patID;
                }

                context.StartActivity(intent);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
        }
    }
}
