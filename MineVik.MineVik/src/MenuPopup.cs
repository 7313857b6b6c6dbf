/*
 * Shows a card holding a vertical list of tappable text options. The constructor fixes the card
 * width and creates the stack, and AddOption appends one labelled row per call. Tapping a row runs
 * its action and then raises OptionSelected. PageSizeChanged and SetSize both re-run
 * AdjustDimensions, which sets the card margin from App.PageWidth and App.PageHeight.
 */
using MineVik.MobileShared.Views;
using System;
using MineVik.MobileShared;
using Xamarin.Forms;


namespace MineVik.MineVik
{
    public class MenuPopup : Card
    {
        public event EventHandler<EventArgs>OptionSelected;
        double _width;
        double _height;
        double width_request;
        public MenuPopup()
        {
            WidthRequest = 250;
            AdjustDimensions();
            // Zero spacing lets the option rows sit flush against each other, with 5 units of
            // padding above the first row and below the last.
            layout = new StackLayout
            {
                Spacing = 0,
                Margin = new Thickness(0, 5, 0, 5)
            };
            Content = layout;
        }

        StackLayout layout;
        public void AddOption(string name,Action action)
        {
            StackLayout option = new StackLayout
            {
                Children =
                {
                    new Label
                    {
                        Text = name,
                        FontSize = 18,
                        Margin = new Thickness(15, 7, 15, 7),
                        TextColor = Color.Black
                    }
                }
            };
            option.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => {

                    // A null action is skipped, but OptionSelected is still raised.
                    if (action != null)
                    {
                        action();
                    }
                    OnOptionSelected();
                })
            });
            // Rows appear in the order AddOption is called.
            layout.Children.Add(option);

        }
        public void PageSizeChanged(object sender, EventArgs e)
        {
            // The sender must be a MenuPopup, or this cast throws.
            MenuPopup s = (MenuPopup)sender;

            // The margin is recomputed only when the size differs from the last one seen. Both
            // fields start at 0, so the first non-zero size always triggers it.
            if (_width != s.Width || _height != s.Height)
            {
                _width = s.Width;
                _height = s.Height;
                AdjustDimensions();
            }
        }

        /// <summary>Fits the card to the current page before it is shown.</summary>
        public void SetSize()
        {
            AdjustDimensions();
        }

        public void AdjustDimensions()
        {
            if (App.PageWidth > App.PageHeight) //landscape
            {
                Margin = new Thickness(0, 10, 10, 0);
            }
            else {
                Margin = new Thickness(0, 10, 10, 0);
            }
        }

        void OnOptionSelected()
        {
            // With no subscribers, the event is null and selecting an option raises nothing.
            if (OptionSelected != null)
            {
                OptionSelected(this, EventArgs.Empty);
            }
        }
    }
}
