using System;
using Android.Content;
using Android.Widget;
using MineVik.MobileShared.Android.Renderers;
using MineVik.MobileShared.Views;
using Java.Lang;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Color = Android.Graphics.Color;

[assembly: ExportRenderer(typeof(ExpandableBaseEditor), typeof(ExpandableBaseEditorRenderer))]
namespace MineVik.MobileShared.Android.Renderers
{
    /// <summary>
    /// Makes ExpandableBaseEditor grow line by line as text wraps, up to the editor's MaxLines,
    /// with no horizontal scrolling and a transparent background. The renderer configures the
    /// native edit text and attaches a TextWatcher that resizes it after each text change.
    /// </summary>
    public class ExpandableBaseEditorRenderer : EditorRenderer
    {
        // Constructor
        public ExpandableBaseEditorRenderer(Context context) : base(context)
        {

        }

        //when element created
        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            base.OnElementChanged(e);

      

            if (Control != null && e.NewElement != null)
            {
                var editor = e.NewElement as ExpandableBaseEditor;

                //Remove Scrolling               
                Control.SetMaxLines(editor.MaxLines);
                // Turning off horizontal scrolling makes long lines wrap, which is what raises the
                // line count the watcher reacts to.
                Control.SetHorizontallyScrolling(false);

                // Extend scrollable Editor area
                Control.AddTextChangedListener(new TextWatcher(Control, editor.MaxLines));
                Control?.SetBackgroundColor(Color.Transparent);
            }
        }
    }
   
    /// <summary>
    /// Grows the native edit text to match its current line count on every change while that count
    /// stays within the limit.
    /// </summary>
    public class TextWatcher : Java.Lang.Object, global::Android.Text.ITextWatcher
	{
        private int max_lines;
        private FormsEditText editor;

		public TextWatcher(Xamarin.Forms.Platform.Android.FormsEditText control, int max)
		{
            editor = control;
            max_lines = max;
		}

		/// <summary>
		/// Empty bodies are needed only to satisfy ITextWatcher; resizing happens in OnTextChanged.
		/// </summary>
		public void AfterTextChanged(global::Android.Text.IEditable s)
		{
		}

		public void BeforeTextChanged(Java.Lang.ICharSequence s, int start, int count, int after)
		{
		}

		public void OnTextChanged(Java.Lang.ICharSequence s, int start, int before, int count)
		{
			// With a limit of 4, three wrapped lines give SetLines(3); at five lines nothing is
			// set, so the height stays at whatever was last applied, e.g. 3 if a paste jumps
			// straight from 3 to 5.
			if (editor.LineCount <= max_lines)
				editor.SetLines(editor.LineCount);
		}
	}
}
