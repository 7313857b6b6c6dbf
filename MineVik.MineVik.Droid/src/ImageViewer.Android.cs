/*
 * Implements the Xamarin.Forms image-viewer dependency on Android: the requested data goes into
 * the shared ActivityData.DataObject dictionary, and then the matching activity is started.
 * ShowPatientImage hands an image and an optional list to ImageViewerActivity, which reads them
 * back in OnCreate. ShowToothChart hands an id to ToothChartViewerActivity. The entries must be
 * written before StartActivity so they are in place when the new activity starts.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using MineVik.Utility;
using Xamarin.Forms;
using MineVik.DataModel.Core.Images;
using MineVik.MineVik.Interfaces;
using MineVik.MobileShared.Android;

[assembly: Xamarin.Forms.Dependency(typeof(MineVik.MineVik.Droid.ImageViewer))]
namespace MineVik.MineVik.Droid
{
    public class ImageViewer : IImageViewer
    {
        public void ShowPatientImage(IPatientTimepointImage image, List<IPatientTimepointImage> images, bool addHistory)
        {
            try
            {
				Context context = Forms.Context as Android.App.Activity;
				Intent intent = new Intent(context, typeof(ImageViewerActivity));
				ActivityFlags flags = ActivityFlags.NewTask;
				// Without addHistory, ClearTop is added so an existing viewer already in the task
				// is brought forward instead of another one being stacked on top.
				if (!addHistory)
				{
					flags |= ActivityFlags.ClearTop;
				}
				intent.AddFlags(flags);

				// Remove-then-Add replaces the entry left by an earlier call.
				if (ActivityData.DataObject.ContainsKey("PatientTimepointImage")) 
				{
					ActivityData.DataObject.Remove("PatientTimepointImage");
				}
				ActivityData.DataObject.Add("PatientTimepointImage", image);

				// The old list is removed even when images is null, so a list from an earlier call
				// never lingers for the next viewer.
				if (ActivityData.DataObject.ContainsKey("PatientTimepointImages")) 
				{
					ActivityData.DataObject.Remove("PatientTimepointImages");
				}
				if (images != null)
				{
					ActivityData.DataObject.Add("PatientTimepointImages", images);
				}

				context.StartActivity (intent);
			}
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
        }

        public void ShowToothChart(string id)
        {
	        try
	        {
		        Context context = Forms.Context as Android.App.Activity;
		        Intent intent = new Intent(context, typeof(ToothChartViewerActivity));
		        ActivityFlags flags = ActivityFlags.NewTask;
		        intent.AddFlags(flags);

		        // Same replace pattern as above, so each call passes only its own id.
		        if (ActivityData.DataObject.ContainsKey("ToothChartID"))
		        {
			        ActivityData.DataObject.Remove("ToothChartID");
		        }
		        ActivityData.DataObject.Add("ToothChartID", id);
		        context.StartActivity(intent);
	        }
	        catch (Exception ex)
	        {
		        ExceptionHandler.HandleException(ex, true);
	        }

        }
        
    }
}
