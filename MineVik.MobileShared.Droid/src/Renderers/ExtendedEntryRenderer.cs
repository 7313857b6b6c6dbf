/*
 * Renderer for every Entry that keeps the setup of BaseEntryRenderer and then swaps the native
 * background for the noBorderEditText resource. Any exception from that step goes to
 * ExceptionHandler.HandleException, so a failed lookup does not stop OnElementChanged.
 */
using System;
using MineVik.MobileShared.Droid.Renderers;
using MineVik.MobileShared.Views;
using MineVik.Utility;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Entry), typeof(ExtendedEntryRenderer))]

namespace MineVik.MobileShared.Droid.Renderers
{
    public class ExtendedEntryRenderer : BaseEntryRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            try
            {
                if(Control != null)
                    Control.Background = Resources.GetDrawable(Resource.Layout.noBorderEditText);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, false);
            }
        }
    }
}
