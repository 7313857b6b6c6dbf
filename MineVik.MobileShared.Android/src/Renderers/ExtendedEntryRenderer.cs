/*
 * Registers a renderer for Xamarin.Forms Entry that swaps the native edit text's background for a
 * borderless drawable resource, passing any failure to the shared exception handler.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Widget;
using MineVik.MobileShared.Android.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Entry), typeof(ExtendedEntryRenderer))]
namespace MineVik.MobileShared.Android.Renderers
{
	public class ExtendedEntryRenderer : BaseEntryRenderer
    {
        public ExtendedEntryRenderer(Context context) : base(context) { }

		protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
		{
			base.OnElementChanged(e);
            // Catching here means a failed drawable lookup leaves the default background instead
            // of failing element creation.
            try
            {
                if (Control != null)
                {
                    Control.Background = Context.GetDrawable(Resource.Layout.noBorderEditText);
                }
            }
            catch (Exception ex)
            {
                Utility.ExceptionHandler.HandleException(ex, false);
            }
		}
	}
}
