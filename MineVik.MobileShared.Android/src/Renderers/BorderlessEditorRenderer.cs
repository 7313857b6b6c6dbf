/*
 * Registers a renderer for CustomEditor that strips the native editor's background, margins and
 * padding on first attachment, and writes a console line when accessibility focus lands on it.
 */
using System;
using Android.Content;
using Android.Views.Accessibility;
using MineVik.MobileShared.Android.Renderers;
using MineVik.MobileShared.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(CustomEditor), typeof(BorderlessEditorRenderer))]
namespace MineVik.MobileShared.Android.Renderers
{
	public class BorderlessEditorRenderer : EditorRenderer
	{
        public BorderlessEditorRenderer(Context context) : base(context)
		{

		}

        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
		{
			base.OnElementChanged(e);
			
			// Only runs on first attachment, so the layout changes are not reapplied when the
			// element is swapped.
			if (e.OldElement == null)
			{
				Control.Background = null;                
				// Copies the control's current layout parameters into margin-aware ones so the
				// margins can be zeroed.
				var lc = new global::Android.Views.ViewGroup.MarginLayoutParams(Control.LayoutParameters);
				lc.SetMargins(0, 0, 0, 0);
				// The same parameters object is given to both the renderer and the native control,
				// so both end up with zero margins.
				this.LayoutParameters = lc;
				Control.LayoutParameters = lc;
				Control.SetPadding(0, 0, 0, 0);
                // Zeroes the renderer's own padding as well as the control's, so no inset is left
                // around the text.
                SetPadding(0, 0, 0, 0); 
			}
            
		}

		public override void OnPopulateAccessibilityEvent(AccessibilityEvent e)
		{
			base.OnPopulateAccessibilityEvent(e);
			// Only the accessibility-focus event type triggers the console message; all other
			// events just get the base population.
			if (e.EventType == EventTypes.ViewAccessibilityFocused)
			{
				System.Console.WriteLine("I am in focus");
			}
		}
	}
}
