/*
 * Applies BaseEntry settings to the native EditText: placeholder colour, optional padding,
 * select-all on focus, clipboard blocking, capitalization and the keyboard action key.
 * SetReturnType maps the element's ReturnType to an IME action and label at creation, and again
 * whenever ReturnType changes. The EditorAction handler completes the entry and keeps focus only
 * for Next. NonCopyPasteCustomSelectionActionModeCallback is also used by the editor renderer to
 * suppress the text-selection menu.
 */
using Android.Content;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using MineVik.MobileShared.Android.Renderers;
using MineVik.MobileShared.Views;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Entry = MineVik.MobileShared.Views.BaseEntry;

namespace MineVik.MobileShared.Android.Renderers
{
    public class BaseEntryRenderer : EntryRenderer
    {

        Entry base_entry;

        public BaseEntryRenderer(Context context) : base(context)
        {
        }
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Entry> e)
        {
            // Direct cast: an element that is not a BaseEntry throws InvalidCastException; a null
            // element passes through and is stopped by the check below.
            base_entry = (Entry)Element;

            base.OnElementChanged(e);

            if (this.Control != null && base_entry != null)
            {
                this.Control.SetHintTextColor(base_entry.PlaceholderTextColor.ToAndroid());
                // A value of -1 on any side means the native padding is kept. For example, (8, -1,
                // 8, 4) leaves it unchanged, while (8, 4, 8, 4) applies all four sides, truncated
                // to int.
                if (base_entry.Padding.Left != -1
                    && base_entry.Padding.Top != -1
                    && base_entry.Padding.Right != -1
                    && base_entry.Padding.Bottom != -1)
                    this.Control.SetPadding((int)base_entry.Padding.Left, (int)base_entry.Padding.Top, (int)base_entry.Padding.Right, (int)base_entry.Padding.Bottom);

                if (base_entry.SelectAll)
                {
                    Control.SetSelectAllOnFocus(true);
                }

                FormsEditText editText = Control;
                // Suggestions are turned off for every entry, whatever the AutoCapitalization
                // switch below says.
                editText.InputType = editText.InputType | InputTypes.TextFlagNoSuggestions;

                if (BaseEntry.DisableClipboard)
                {
                    Control.LongClickable = false;
                    Control.CustomSelectionActionModeCallback = new NonCopyPasteCustomSelectionActionModeCallback();
                }

                if (BaseEntry.AutoCapitalization)
                {
                    FormsEditText _editText = Control;
                    _editText.InputType = _editText.InputType | InputTypes.TextFlagCapSentences;
                }
                else
                {
                    FormsEditText editText1 = Control;
                    editText1.InputType = editText1.InputType | InputTypes.TextFlagNoSuggestions;
                }

                SetReturnType(base_entry);
                // Reads base_entry when the action key is pressed, so it acts on the current
                // element. Next keeps focus, any other action unfocuses, and Completed is raised
                // in every case.
                Control.EditorAction += (sender, args) =>
                {
                    if (base_entry.ReturnType != ReturnType.Next)
                        base_entry.Unfocus();

                    base_entry.InvokeCompleted();
                };

            }
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // Keeps the keyboard action in step with ReturnType changes made after creation.
            if (e.PropertyName == Xamarin.Forms.Entry.ReturnTypeProperty.PropertyName)
                SetReturnType(base_entry);
        }


        /// <summary>
        /// Go, Next, Send and Search map to the matching ImeAction and label; anything else,
        /// including Done and Default, becomes Done.
        /// </summary>
        void SetReturnType(Entry entry)
        {
            switch (entry.ReturnType)
            {
                case ReturnType.Go:
                    Control.ImeOptions = ImeAction.Go;
                    Control.SetImeActionLabel("Go", ImeAction.Go);
                    break;
                case ReturnType.Next:
                    Control.ImeOptions = ImeAction.Next;
                    Control.SetImeActionLabel("Next", ImeAction.Next);
                    break;
                case ReturnType.Send:
                    Control.ImeOptions = ImeAction.Send;
                    Control.SetImeActionLabel("Send", ImeAction.Send);
                    break;
                case ReturnType.Search:
                    Control.ImeOptions = ImeAction.Search;
                    Control.SetImeActionLabel("Search", ImeAction.Search);
                    break;
                default:
                    Control.ImeOptions = ImeAction.Done;
                    Control.SetImeActionLabel("Done", ImeAction.Done);
                    break;
            }
        }
    }

    /// <summary>
    /// Returning false from OnCreateActionMode stops Android from starting the selection action
    /// mode, so no cut, copy or paste menu appears.
    /// </summary>
    public class NonCopyPasteCustomSelectionActionModeCallback : ActionMode.Callback2
    {
        public override bool OnActionItemClicked(ActionMode mode, IMenuItem item)
        {
            return false;
        }
        public override bool OnCreateActionMode(ActionMode mode, IMenu menu)
        {
            return false;
        }

        public override bool OnPrepareActionMode(ActionMode mode, IMenu menu)
        {
            return false;
        }

        public override void OnDestroyActionMode(ActionMode mode)
        {
        }
    }
}
