/*
 * Customizes the native Android text field behind a BaseEntry. When the element is attached,
 * OnElementChanged applies the hint color, the padding, select-on-focus, the input-type flags, the
 * clipboard blocking, the IME action and an editor-action handler. The element is kept in
 * base_entry so that OnElementPropertyChanged and the editor-action handler can reach it later.
 * SetReturnType is called both at attach time and whenever ReturnType changes, which keeps the
 * keyboard action in step with the element.
 */
using System.ComponentModel;
using Android.Content;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using MineVik.MobileShared.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace MineVik.MobileShared.Droid.Renderers

{
    public class BaseEntryRenderer : EntryRenderer
    {
        BaseEntry base_entry;
        protected override void OnElementChanged (ElementChangedEventArgs<Entry> e)
        {
            // The hard cast means any element that is not a BaseEntry throws here. A null Element
            // stays null, and the block below is then skipped.
            base_entry = (BaseEntry) Element;
            base.OnElementChanged (e);
            if (Control != null && base_entry != null) {
                Control.SetHintTextColor (base_entry.PlaceholderTextColor.ToAndroid ());
                // A padding of -1 on any side means "not set", so the native padding is left alone
                // unless all four sides are real values. Values are passed to Android as pixels,
                // truncated to int.
                if (base_entry.Padding.Left != -1 && base_entry.Padding.Top != -1 && base_entry.Padding.Right != -1 && base_entry.Padding.Bottom != -1) {
                    Control.SetPadding ((int) base_entry.Padding.Left, (int) base_entry.Padding.Top, (int) base_entry.Padding.Right, (int) base_entry.Padding.Bottom);
                }
                if (base_entry.SelectAll)
                    Control.SetSelectAllOnFocus (true);

                // Each flag is OR-ed into the existing InputType bits, so earlier flags are kept.
                // Suggestions are always turned off.
                Control.InputType |= InputTypes.TextFlagNoSuggestions;

                // DisableClipboard and AutoCapitalization are read from the type, not from the
                // instance, so they affect every BaseEntry rendered.
                if (BaseEntry.DisableClipboard) {
                    Control.LongClickable = false;
                    Control.CustomSelectionActionModeCallback = new NonCopyPasteCustomSelectionActionModeCallback ();
                }
                if (BaseEntry.AutoCapitalization)
                    Control.InputType |= InputTypes.ClassText | InputTypes.TextFlagCapWords;
                else
						Control.InputType |= InputTypes.ClassText;
				SetReturnType(base_entry);

				// Raises Completed for every keyboard action. Focus is kept only for Next, so the
				// keyboard can move to the following field.
				Control.EditorAction += (object sender, TextView.EditorActionEventArgs args) => {
					if (base_entry.ReturnType != ReturnType.Next)
						base_entry.Unfocus ();
					base_entry.InvokeCompleted ();
				};
			}
		}

		protected override void OnElementPropertyChanged (object sender, PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged (sender, e);

			// Only a ReturnType change needs the IME options rebuilt. Other property changes are
			// handled by the base renderer.
			if (e.PropertyName == Entry.ReturnTypeProperty.PropertyName) {
				SetReturnType(base_entry);
			}
		}

		/// <summary>
		/// Maps the Forms return type to the Android IME action and its key label. Any value not
		/// listed, including Done and Default, falls back to Done.
		/// </summary>
		private void SetReturnType (BaseEntry entry)
		{
			switch (entry.ReturnType) {
			case ReturnType.Go:
				Control.ImeOptions = ImeAction.Go;
				Control.SetImeActionLabel ("Go", ImeAction.Go);
				break;
			case ReturnType.Next:
				Control.ImeOptions = ImeAction.Next;
				Control.SetImeActionLabel ("Next", ImeAction.Next);
				break;
			case ReturnType.Send:
				Control.ImeOptions = ImeAction.Send;
				Control.SetImeActionLabel ("Send", ImeAction.Send);
				break;
			case ReturnType.Search:
				Control.ImeOptions = ImeAction.Search;
				Control.SetImeActionLabel ("Search", ImeAction.Search);
				break;
			default:
				Control.ImeOptions = ImeAction.Done;
				Control.SetImeActionLabel ("Done", ImeAction.Done);
				break;
			}
		}

		void OnEditorAction (object sender, TextView.EditorActionEventArgs args)
		{
			if (base_entry.ReturnType != ReturnType.Next)
				base_entry.Unfocus ();
			base_entry.InvokeCompleted ();
		}
	}

	/// <summary>
	/// Returning false from OnCreateActionMode stops the selection action mode from starting, so no
	/// cut, copy or paste menu appears. The other callbacks do nothing.
	/// </summary>
	public class NonCopyPasteCustomSelectionActionModeCallback : Android.Views.ActionMode.Callback2
	{
		public override bool OnActionItemClicked (ActionMode mode, IMenuItem item)
		{
			return false;
		}

		public override bool OnCreateActionMode (ActionMode mode, IMenu menu)
		{
			return false;
		}

		public override bool OnPrepareActionMode (ActionMode mode, IMenu menu)
		{
			return false;
		}

		public override void OnDestroyActionMode (ActionMode mode)
		{
			return;
		}
	}
}
