/*
 * Registers a renderer for every Xamarin.Forms Editor that keeps the base EditorRenderer behavior;
 * ExpandableBorderedEditorRenderer builds on it and adds its own padding.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using MineVik.MobileShared.Android.Renderers;
using MineVik.MobileShared.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Editor), typeof(BorderedEditorRenderer))]
namespace MineVik.MobileShared.Android.Renderers
{
    public class BorderedEditorRenderer : EditorRenderer
    {
        // Constructor
        public BorderedEditorRenderer(Context context) : base(context)
        {

        }

        // When Element created
        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            // Subclasses call this before touching Control, because the base call is where
            // EditorRenderer creates the native edit text.
            base.OnElementChanged(e);

        }
    }
}
