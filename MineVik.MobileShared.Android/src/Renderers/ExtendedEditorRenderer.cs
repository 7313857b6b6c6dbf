/*
 * Registers a renderer for ExtendedEditor that replaces the native editor's background with a
 * borderless drawable resource once the control exists.
 */
using Android.Content;
using MineVik.MobileShared.Android.Renderers;
using MineVik.MobileShared.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(ExtendedEditor), typeof(ExtendedEditorRenderer))]
namespace MineVik.MobileShared.Android.Renderers
{
	public class ExtendedEditorRenderer : EditorRenderer
	{
		protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
		{
			base.OnElementChanged(e);
			if (Control != null)
			{
                Control.Background = Context.GetDrawable(Resource.Layout.noBorderEditText);
			}

		}
	}
}
