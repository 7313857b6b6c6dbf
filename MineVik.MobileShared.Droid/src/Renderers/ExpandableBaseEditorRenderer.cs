/*
 * Makes an Android editor grow one line at a time up to a maximum. The renderer caps the edit text
 * at the element's MaxLines, turns off horizontal scrolling so text wraps, and attaches a
 * TextWatcher. After each edit, the watcher resizes the view to its current line count as long as
 * that count is within the cap.
 */
using Android.Content;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using c = MineVik.MobileShared.Views;

namespace MineVik.MobileShared.Droid.Renderers
{
    /// <summary>
    /// Extends Java.Lang.Object so Android can call it as a native text listener.
    /// </summary>
    public class TextWatcher : Java.Lang.Object, ITextWatcher
    {
        private int max_lines;
        private FormsEditText editor;

        public TextWatcher(FormsEditText control, int max)
        {
            editor = control;
            this.max_lines = max;
        }

        public void AfterTextChanged(IEditable s)
        {
        }

        public void BeforeTextChanged(Java.Lang.ICharSequence s, int start, int count, int after)
        {
        }

        public void OnTextChanged(Java.Lang.ICharSequence s, int start, int before, int count)
        {
            // With a maximum of 4, wrapping to 3 lines sets the height to 3 lines. Reaching 5
            // lines changes nothing, so the view stays at 4 lines and the extra text scrolls.
            if (editor.LineCount <= max_lines)
            {
                editor.SetLines(editor.LineCount);
            }
        }
    }

    public class ExpandableBaseEditorRenderer : EditorRenderer
    {
        public ExpandableBaseEditorRenderer(Context context)
            : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            base.OnElementChanged(e);
            if (Control != null && e.NewElement != null)
            {
                // An 'as' cast, so a plain Editor yields null here and will not have its MaxLines
                // read successfully.
                c.ExpandableBaseEditor editor = e.NewElement as c.ExpandableBaseEditor;

                Control.SetMaxLines(editor.MaxLines);
                Control.SetHorizontallyScrolling(false);
                // The watcher keeps its own copy of the maximum, so a later change to MaxLines on
                // the element does not reach it.
                Control.AddTextChangedListener(new TextWatcher(Control, editor.MaxLines));
                Control?.SetBackgroundColor(Android.Graphics.Color.Transparent);
            }
        }
    }
}
