/*
 * Hosts a content view in a RelativeLayout and shows transient toast views above it at a chosen
 * position. Every ShowToast overload funnels into the one taking x and y constraints, which
 * removes any previous toast, stores the new view and its constraints in fields, and calls
 * ShowLayout. ShowLayout then, on the main thread, adds the toast, fades it in, waits the stored
 * duration and fades it out. The faded toast stays in the layout until the next DismissLayout.
 */
namespace MineVik.MineVik
{
    #region Usings

    using System;
    using System.Threading.Tasks;

    using Xamarin.Forms;

    #endregion

    public class ToastWrapper : ContentView
    {
        #region Fields

        public enum Position
        {
            Top,

            Mid,

            Bot
        }

        /// <summary>
        /// Durations in milliseconds meant for the length argument. DEFAULT_LENGTH has the same
        /// value as LENGTH_SHORT.
        /// </summary>
        public static readonly int LENGTH_SHORT = 2000;

        public static readonly int LENGTH_LONG = 4000;

        /// <summary>
        /// Constraints of the current toast, kept in fields because ShowLayout reads them later
        /// inside a main-thread callback.
        /// </summary>
        private Constraint x_constraint;

        private Constraint y_constraint;

        private Constraint width_constraint;

        private Constraint height_constraint;

        private const int DEFAULT_LENGTH = 2000;

        private View _content;

        private View _toast;

        private readonly RelativeLayout _layout;

        /// <summary>
        /// How long the toast stays fully visible before it fades out. The overload taking only a
        /// position resets it to DEFAULT_LENGTH.
        /// </summary>
        private int show_milli_secs;

        /// <summary>
        /// Duration of the fade-out, set to 1000 in the constructor. TopPadding and BottomPadding
        /// offset Top and Bot toasts and default to 0.
        /// </summary>
        public int FadeMillisecs { get; set; }

        public int TopPadding { get; set; }

        /// <summary>True while a toast is showing (added and not yet faded out).</summary>
        public bool IsToastActive
        {
            // Opacity drops to 0 after the fade-out, so this turns false then even though the view
            // is still a child of the layout.
            get { return _toast != null && _toast.Opacity > 0; }
        }

        public int BottomPadding { get; set; }
        
        #endregion

        public View Content
        {
            get
            {
                return _content;
            }
            set
            {
                // Remove previous contentView
                if (_content != null)
                {
                    _layout.Children.Remove(_content);
                }

                // Add new view to Relative layout
                _content = value;
                // The size constraints read this wrapper's own Width and Height rather than the
                // parent argument, so the content fills the wrapper.
                _layout.Children.Add(_content, Constraint.Constant(0), Constraint.Constant(0), Constraint.RelativeToParent((p) => { return Width; }), Constraint.RelativeToParent((p) => { return Height; }));
                // Re-laout contentpage
                _layout.UpdateConstraints(_content);
            }
        }

        public ToastWrapper()
        {
            // Set Base View
            base.Content = _layout = new RelativeLayout();
            show_milli_secs = DEFAULT_LENGTH;
            FadeMillisecs = 1000;
        }

        public void ShowToast(View toastView, Position pos)
        {
            try
            {
                // Resets the duration because this overload takes none, so a length left by an
                // earlier call is not reused.
                show_milli_secs = DEFAULT_LENGTH;
                if (toastView != null)
                {
                    if (pos == Position.Top)
                    {
                        // X centers the toast: a parent 400 wide and a toast 200 wide give (400 -
                        // 200) / 2 = 100. Top pins y to TopPadding.
                        ShowToast(toastView, Constraint.RelativeToParent((p) => { return (p.Width - toastView.Width) / 2; }), Constraint.Constant(TopPadding), null, null);
                    }
                    else if (pos == Position.Mid)
                    {
                        ShowToast(toastView, Constraint.RelativeToParent((p) => { return (p.Width - toastView.Width) / 2; }), Constraint.RelativeToParent((p) => { return (p.Height - toastView.Height) / 2; }), null, null);
                    }
                    else
                    {
                        // Bot places the toast above the bottom edge: a parent 800 high, a toast
                        // 60 high and BottomPadding 20 give 800 - 60 - 20 = 720.
                        ShowToast(toastView, Constraint.RelativeToParent((p) => { return (p.Width - toastView.Width) / 2; }), Constraint.RelativeToParent((p) => { return p.Height - toastView.Height - BottomPadding; }), null, null);
                    }
                }
            }
            catch (Exception ex)
            {
                Utility.ExceptionHandler.HandleException(ex);
            }
        }

        public void ShowToast(View toastView, int length = DEFAULT_LENGTH, Position pos = Position.Mid)
        {
            try
            {
                show_milli_secs = length;
                // A null toastView is ignored, as in the overload above, and never reaches the
                // constraint overload.
                if (toastView != null)
                {
                    if (pos == Position.Top)
                    {
                        ShowToast(toastView, Constraint.RelativeToParent((p) => { return (p.Width - toastView.Width) / 2; }), Constraint.Constant(TopPadding), null, null);
                    }
                    else if (pos == Position.Mid)
                    {
                        ShowToast(toastView, Constraint.RelativeToParent((p) => { return (p.Width - toastView.Width) / 2; }), Constraint.RelativeToParent((p) => { return (p.Height - toastView.Height) / 2; }), null, null);
                    }
                    else
                    {
                        ShowToast(toastView, Constraint.RelativeToParent((p) => { return (p.Width - toastView.Width) / 2; }), Constraint.RelativeToParent((p) => { return p.Height - toastView.Height - BottomPadding; }), null, null);
                    }
                }
            }
            catch (Exception ex)
            {
                Utility.ExceptionHandler.HandleException(ex);
            }
        }

        public void ShowToast(View toastView, int length, Constraint xConstraint, Constraint yConstraint, Constraint widthConstraint = null, Constraint heightConstraint = null)
        {
            try
            {
                show_milli_secs = length;
                ShowToast(toastView, xConstraint, yConstraint, widthConstraint, heightConstraint);
            }
            catch (Exception ex)
            {
                Utility.ExceptionHandler.HandleException(ex);
            }
        }

        public void ShowToast(View toastView, Constraint xConstraint, Constraint yConstraint, Constraint widthConstraint = null, Constraint heightConstraint = null)
        {
            try
            {
                // Removes the previous toast first, so only one toast is shown at a time.
                DismissLayout();
                _toast = toastView;
                // Starts invisible so ShowLayout can fade it in. InputTransparent lets taps pass
                // through the toast to the content below.
                _toast.Opacity = 0.0;
                _toast.InputTransparent = true;
                x_constraint = xConstraint;
                y_constraint = yConstraint;
                // Null width and height constraints let the toast size itself.
                width_constraint = widthConstraint;
                height_constraint = heightConstraint;
                ShowLayout();
            }
            catch (Exception ex)
            {
                Utility.ExceptionHandler.HandleException(ex);
            }
        }

        private void ShowLayout()
        {
            try
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (_toast != null)
                    {
                        if (_layout != null)
                        {
                            // Added after the content so it draws above it, then a layout pass is
                            // forced so the stored constraints are applied right away.
                            _layout.Children.Add(_toast, x_constraint, y_constraint, width_constraint, height_constraint);
                            _layout.UpdateConstraints(_toast);
                            _layout.ForceLayout();
                            // A 75 ms fade-in, then the toast stays fully shown for
                            // show_milli_secs before fading out over FadeMillisecs.
                            await _toast.FadeTo(1.0, 75);
                            await WaitAndExecute(show_milli_secs, async () =>
                            {
                                // Checks _toast again because DismissLayout may have cleared it
                                // during the wait.
                                if (_toast != null)
                                {
                                    await _toast.FadeTo(0.0, (uint)FadeMillisecs);
                                }
                            });
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                Utility.ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// The parameter is an Action, so an async lambda passed here runs as async void. Awaiting
        /// this method covers the delay and the start of the action, not the end of the fade-out.
        /// </summary>
        private async Task WaitAndExecute(int milisec, Action actionToExecute)
        {
            try
            {
                await Task.Delay(milisec);
                actionToExecute();
            }
            catch (Exception ex)
            {
                Utility.ExceptionHandler.HandleException(ex);
            }
        }

        public void DismissLayout()
        {
            try
            {
                if (_toast != null)
                {
                    // Captures the current view so the queued removal acts on it, even though
                    // _toast is cleared right away and may be reassigned by ShowToast before the
                    // callback runs.
                    var toast = _toast;
                    Device.BeginInvokeOnMainThread(() =>
                        {
                            // Stops a running fade before the view is removed.
                            toast.CancelAnimations();
                            _layout.Children.Remove(toast);
                        });
                    // Cleared synchronously, so IsToastActive is false at once and ShowLayout's
                    // checks see no toast until a new one is set.
                    _toast = null;
                }
            }
            catch (Exception ex)
            {
                Utility.ExceptionHandler.HandleException(ex);
            }
        }
    }
}
