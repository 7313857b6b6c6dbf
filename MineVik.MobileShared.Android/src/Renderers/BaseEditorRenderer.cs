/*
 * Customizes an Editor's native EditText: it removes the background, can block copy and paste, and
 * sets capitalization or suggestion flags. The switches are static on BaseEditor, so they apply to
 * every editor this renderer draws.
 */
using Android.Content;
using Android.Runtime;
using MineVik.MobileShared.Android.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Text;
using Entry = MineVik.MobileShared.Views.BaseEntry;
using MineVik.MobileShared.Views;
using Android.Widget;
using Android.Views;
using System.ComponentModel;
using Android.Provider;

namespace MineVik.MobileShared.Android.Renderers
{
    public class BaseEditorRenderer : EditorRenderer
    {
        BaseEditor base_editor;

        public BaseEditorRenderer(Context context) : base(context)
        {
        }
        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            base.OnElementChanged(e);

            // Direct cast: an element that is not a BaseEditor throws InvalidCastException here.
            base_editor = (BaseEditor)Element;

            if (this.Control != null)
            {
                Control.Background = null;

                if (BaseEditor.DisableClipboard)
                {
                    Control.LongClickable = false;
                    Control.CustomSelectionActionModeCallback = new NonCopyPasteCustomSelectionActionModeCallback();
                }

                FormsEditText editText = Control;
                // With capitalization on, InputType is replaced outright by text with sentence
                // caps, which drops earlier flags; otherwise a no-suggestions flag is added to the
                // existing type.
                if (BaseEditor.AutoCapitalization) editText.InputType = InputTypes.ClassText | InputTypes.TextFlagCapSentences;
                else editText.InputType = editText.InputType | InputTypes.TextFlagNoSuggestions;
            }
        }
    }
}
