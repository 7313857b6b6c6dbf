/*
 * Android editor renderer that, on first attachment, removes the native background and zeroes
 * margins and padding on both the renderer and its edit text. It also writes a console line
 * whenever the view gains accessibility focus.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Views;
using Android.Views.Accessibility;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using System;

namespace MineVik.MobileShared.Droid.Renderers
{
    public class BorderlessEditorRenderer : EditorRenderer
    {
        public BorderlessEditorRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            base.OnElementChanged(e);
            // OldElement is null only on the first attachment, so this styling runs once and not
            // again when the element is swapped.
            if(e.OldElement == null)
            {
                Control.Background = null;
                // The new params are built from the control's existing ones, so width and height
                // are kept and only the margins are reset.
                ViewGroup.MarginLayoutParams marginLayoutParams = new ViewGroup.MarginLayoutParams(Control.LayoutParameters);
                marginLayoutParams.SetMargins(0, 0, 0, 0);
                // The same params object is given to both the renderer and the control, so both
                // sit flush with no margin.
                this.LayoutParameters = marginLayoutParams;
                Control.LayoutParameters = marginLayoutParams;
                Control.SetPadding(0, 0, 0, 0);
                this.SetPadding(0, 0, 0, 0);
            }
        }

        public override void OnPopulateAccessibilityEvent(AccessibilityEvent e)
        {
            base.OnPopulateAccessibilityEvent(e);
            // Only accessibility-focus events are logged; all other event types pass through
            // unchanged.
            if (e.EventType == EventTypes.ViewAccessibilityFocused)
                System.Console.WriteLine("I am in focus");
        }
    }
}
