/*
 * Builds a card that shows a running spinner, a title, a "current of total" label and a cancel
 * button. The share page creates it with the number of files and calls UpdateCount on each
 * sharing-count update from its view model. The cancel button only raises Cancelled, which that
 * page forwards to the view model. The card never closes itself; the view that hosts it removes
 * it.
 */
using System;
using Xamarin.Forms;
using MineVik.MineVik.Resources;
using MineVik.MobileShared.Views;

namespace MineVik.MineVik
{
    /// <summary>
    /// Progress card for an upload of a fixed number of files, showing "current of total" and a
    /// cancel button.
    /// </summary>
    public class UploadingDocumentsPopup : Card
    {
        #region Variables
        /// <summary>
        /// The spinner starts running here and is never stopped in this class, so it spins until
        /// the card is removed.
        /// </summary>
        ActivityIndicator ai;
        Label message, count;
        Button cancel_btn;

        /// <summary>
        /// current_count is the 1-based number of the file now uploading. total_count is fixed at
        /// construction.
        /// </summary>
        int current_count, total_count;

        #endregion

        #region Event Handlers

        /// <summary>
        /// Raising this changes no state: the card keeps showing and counting until a listener
        /// removes it.
        /// </summary>
        public event EventHandler<EventArgs> Cancelled;

        #endregion

        #region Constructors
        public UploadingDocumentsPopup(int cnt)
        {
            WidthRequest = Numbers.popup_width_size;
            // The total is stored unchecked; with cnt 0 the first label is formatted with 1 and 0.
            total_count = cnt;
            // Counting starts at 1 because the first file is already uploading when the popup
            // opens.
            current_count = 1;

            ai = new ActivityIndicator
            {
                IsRunning = true,
                Margin = new Thickness(20, 0, 0, 0),
                HorizontalOptions = LayoutOptions.Start,
                Color = Color.FromHex(Colors.primary)
            };

            message = new Label
            {
                Text = Strings.ai_uploading,
                TextColor = Color.Black,
                FontSize = 18,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            // The literal 1 matches the starting current_count, so the first UpdateCount formats
            // 2.
            count = new Label
            {
                Text = string.Format(Strings.ai_uploading_count, 1, total_count),
                TextColor = Color.Black,
                FontSize = 16,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            // OnPlatform takes the iOS, Android and Windows Phone values in that order: 30 by 70
            // on iOS, 45 by 80 on Android, 0 elsewhere.
            cancel_btn = new Button
            {
                Text = Strings.cancel,
                TextColor = Color.White,
                HeightRequest = Device.OnPlatform<int>(30, 45, 0),
                WidthRequest = Device.OnPlatform<int>(70, 80, 0),
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.FromHex(Colors.primary)
            };

            // The button stays enabled after a tap, so each further tap raises Cancelled again.
            cancel_btn.Clicked += (sender, args) => {
                OnCancelled();
            };
            

            var message_stack = new StackLayout
            {
                Margin = new Thickness(0, 0, 20, 0),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Children =
                {
                    message,
                    count
                }
            };

            var message_progress_stack = new StackLayout
            {
                Spacing = 15,
                Margin = new Thickness(0, 0, 0, 10),
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    ai,
                    message_stack
                }
            };


            var stack = new StackLayout
            {
                Spacing = 10,
                Padding = 20,
                Children =
                {
                    message_progress_stack,
                    cancel_btn
                }
            };

            Content = stack;
        }

        #endregion


        #region Misc Methods

        /// <summary>
        /// Each call moves on one file, e.g. with 3 files the label goes 1 of 3, then 2 of 3, then
        /// 3 of 3; there is no upper bound, so extra calls go past the total.
        /// </summary>
        public void UpdateCount(){
            // The prefix increment formats the new value, e.g. a count of 2 becomes 3 and the
            // label shows 3.
            count.Text = string.Format(Strings.ai_uploading_count, ++current_count, total_count);
        }

        void OnCancelled()
        {
            if (Cancelled != null)
                Cancelled(this, EventArgs.Empty);
        }


        #endregion
    }
}
