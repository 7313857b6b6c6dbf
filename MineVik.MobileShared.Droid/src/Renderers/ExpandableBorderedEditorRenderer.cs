/*
 * Extends the bordered editor, keeping its rounded background but replacing its padding with a
 * uniform 15 pixels on every side.
 */
using Android.Content;
using MineVik.MobileShared.Droid.Renderers;
using MineVik.MobileShared.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace MineVik.MobileShared.Droid.Renderers
{
    public class ExpandableBorderedEditorRenderer : BorderedEditorRenderer
    {
        public ExpandableBorderedEditorRenderer(Context context)
            : base(context)
        {

        }
        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            base.OnElementChanged(e);
            if (Control != null)
            {
                // This runs after the base renderer has set its own padding, so these values win.
                Control.SetPadding(15, 15, 15, 15);
            }            
        }
    }
}
