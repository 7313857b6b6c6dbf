/*
 * Gives a Forms Editor a rounded background drawable and adjusts its padding after the base
 * renderer has created the native control.
 */
using Android.Content;
using MineVik.MobileShared.Droid.Renderers;
using MineVik.MobileShared.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace MineVik.MobileShared.Droid.Renderers
{
    public class BorderedEditorRenderer : EditorRenderer
    {
        public BorderedEditorRenderer(Context context)
            :base(context)
        {

        }
        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            base.OnElementChanged(e);
            if (Control != null)
            {
                // Padding is in pixels. The left side grows by 5 over its current value, the top
                // is fixed at 7, the right keeps PaddingEnd, and the bottom is 0.
                Control.SetPadding(Control.PaddingLeft + 5, 7, Control.PaddingEnd, 0);
                Control.Background = this.Resources.GetDrawable(Resource.Layout.rounded_edit_text);
            }
        }

       
    }
}
