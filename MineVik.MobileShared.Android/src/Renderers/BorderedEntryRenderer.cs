/*
 * Registers a renderer for Xamarin.Forms Entry that gives the native edit text a fixed height,
 * extra text padding and a rounded background drawable once the base renderer has created the
 * control.
 */
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using MineVik.MobileShared.Android.Renderers;
using MineVik.MobileShared.Views;
using Java.Interop;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AView = global::Android.Views.View;
using Context = Android.Content.Context;
using Element = Xamarin.Forms.Element;
using static Android.Widget.EditText;

[assembly: ExportRenderer(typeof(Entry), typeof(BorderedEntryRenderer))]
namespace MineVik.MobileShared.Android.Renderers
{
    public class BorderedEntryRenderer : BaseEntryRenderer
    {
        public BorderedEntryRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            // Control is only present after the base call has built the native view, so styling is
            // skipped when none was created.
            if (Control != null)
            {
                // TextView.SetHeight works in pixels, so 95 is a raw pixel height, not a
                // density-independent size.
                Control.SetHeight(95);
                // Adds 5 to the existing left padding, forces top to 15 and bottom to 0, and keeps
                // the current end padding as the right value.
                Control.SetPadding(Control.PaddingLeft + 5, 15, Control.PaddingEnd, 0);
                // The rounded look comes entirely from this drawable resource, which replaces the
                // default underline background.
                Control.Background = Context.GetDrawable(Resource.Layout.rounded_edit_text);
            }
        }
    }    
}
