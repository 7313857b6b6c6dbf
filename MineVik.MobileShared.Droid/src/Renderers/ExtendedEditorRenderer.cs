/*
 * Renderer for every Editor that, once the native control exists, replaces its background with the
 * drawable resource Resource.Layout.noBorderEditText. A null control leaves the view unchanged.
 */
using MineVik.MobileShared.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Editor), typeof(ExtendedEditorRenderer))]

namespace MineVik.MobileShared.Droid.Renderers
{
    public class ExtendedEditorRenderer : EditorRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            base.OnElementChanged(e);

            if (Control != null)
            {
                Control.Background = Resources.GetDrawable(Resource.Layout.noBorderEditText);
            }
        }
    }
}
