/*
 * Extends BorderedEditorRenderer for ExpandableBorderedEditor by giving the native editor an even
 * inner padding after the base setup.
 */
using Android.Content;
using MineVik.MobileShared.Android.Renderers;
using MineVik.MobileShared.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(ExpandableBorderedEditor), typeof(ExpandableBorderedEditorRenderer))]
namespace MineVik.MobileShared.Android.Renderers
{
    public class ExpandableBorderedEditorRenderer : BorderedEditorRenderer
    {
        // Constructor
		public ExpandableBorderedEditorRenderer(Context context) : base(context)
        {

        }

        //when element created
        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            base.OnElementChanged(e);                       
            // Runs after the base call so this padding overrides whatever the base renderer
            // applied.
            if (Control != null)
            {
                Control.SetPadding(15, 15, 15, 15);
            }
        }
    }
}
