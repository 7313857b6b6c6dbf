/*
 * Android renderer for the shared BaseEditor: on each element change it clears the native edit
 * text's background and applies clipboard and capitalization behaviour read from static settings
 * on the BaseEditor type, not from the element instance.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.Runtime;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using c = MineVik.MobileShared.Views;

namespace MineVik.MobileShared.Droid.Renderers
{
    public class BaseEditorRenderer : EditorRenderer
    {
        private c.BaseEditor base_editor;

        public BaseEditorRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Editor> e)
        {
            base.OnElementChanged(e);
            // A direct cast, so an element that is not a BaseEditor throws here; a null Element on
            // detach stays null.
            base_editor = (c.BaseEditor)Element;
            if(Control != null)
            {
                Control.Background = null;
                if(c.BaseEditor.DisableClipboard)
                {
                    Control.LongClickable = false;
                    // Long-click is turned off and text selection uses the custom callback instead
                    // of the default one, so neither path shows the standard selection menu.
                    Control.CustomSelectionActionModeCallback = new NonCopyPasteCustomSelectionActionModeCallback();
                }
                if (c.BaseEditor.AutoCapitalization)
                {
                    // This assignment replaces every existing input type flag, while the else
                    // branch keeps them and only adds the no-suggestions flag.
                    Control.InputType = Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextFlagCapSentences;
                }
                else
                {
                    Control.InputType = Control.InputType | Android.Text.InputTypes.TextFlagNoSuggestions;
                }
            }
        }
    }
}
