/*
 * Renderer for every Editor that draws the rounded_edit_text drawable as its background and
 * adjusts the native padding.
 */
using Android.Content;
using Android.Graphics.Drawables;
using MineVik.MobileShared.Android.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Editor), typeof(BorderedEditorRenderer))]
namespace MineVik.MobileShared.Android.Renderers
{
    public class BorderedEditorRenderer : EditorRenderer
    {
        public BorderedEditorRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            base.OnElementChanged(e);

            if (Control != null)
            {
                // Left padding grows by 5 over its current value, top becomes 7, right takes the
                // current end padding, and bottom becomes 0; all values are pixels.
                Control.SetPadding(Control.PaddingLeft + 5, 7, Control.PaddingEnd, 0);
                Control.Background = Context.GetDrawable(Resource.Layout.rounded_edit_text);
            }
        }
    }
}
