/*
 * Builds a gray sidebar with a collapse button, a timepoint drop-down and a list of image
 * thumbnails, all wrapped in an activity indicator layout. It holds no data itself. The owner
 * wires the drop-down text, the list items and the busy state to its own BindingContext by passing
 * property names to the Set methods, and sets the collapse button's text and visibility directly.
 * Taps become the three public events, and the chosen image is carried as
 * ContentEventArgs.Content.
 */
using System;

using Xamarin.Forms;

using MineVik.DataModel.Core.Images;
using MineVik.MobileShared;
using MineVik.MobileShared.Views;

namespace MineVik.MineVik
{
    public class SideBar : ContentView
    {
        ActivityIndicatorLayout ai_layout;
        ExtendedButton pullout_btn;
        DropDownButton timepoint_drop_down;
        ListView list;

        /// <summary>
        /// Each event is raised only when it has subscribers, and the sidebar takes no action of
        /// its own on a tap.
        /// </summary>
        public event EventHandler<EventArgs> TimePointClicked;
        public event EventHandler<EventArgs> PulloutClicked;
        public event EventHandler<ContentEventArgs> ImageClicked;
        public SideBar()
        {
            BackgroundColor = Color.Gray;

            // Button to collapse sidebar
            pullout_btn = new ExtendedButton()
            {
                MinimumHeightRequest = 30,
                HeightRequest = 30,
                WidthRequest = 40,
                BorderRadius = Device.OnPlatform<int>(5, 6, 0),
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center,
                BackgroundColor = Color.FromHex(MineVik.Resources.Colors.primary),
            };

            pullout_btn.Clicked += (sender, e) =>
            {
                OnPulloutClicked();
            };

            //timepoint drop down
            timepoint_drop_down = new DropDownButton()
            {
                FontSize = 16,
                FontAttributes = FontAttributes.Bold,
                HeightRequest = 30,
                TextColor = Color.White,   
                BorderRadius = 5,
                BackgroundColor = Color.FromHex(MineVik.Resources.Colors.primary),
                HorizontalOptions = LayoutOptions.Fill
            };

            timepoint_drop_down.Clicked += (object sender, EventArgs e) =>
            {
                OnTimepointClicked();
            };
            
            // list to display images below
            list = new ListView
            {  
                Footer = "",
                BackgroundColor = Color.Transparent,
                HasUnevenRows = true,
                ItemTemplate = new DataTemplate(typeof(SideBarImageCell))
            };

            list.ItemSelected += (sender, e) =>
            { 
                // Clearing SelectedItem below raises ItemSelected again with null, and this check
                // ignores that second call.
                if (e.SelectedItem == null) return;
                // Resetting the selection lets the same image be tapped again, since ItemSelected
                // only fires when the selection changes. The cast requires every list item to
                // implement IPatientTimepointImage.
                var img = ((IPatientTimepointImage)e.SelectedItem); list.SelectedItem = null;
                OnImageClicked(img);
                };


            StackLayout stack = new StackLayout()
            {
                Margin = new Thickness(5, 10, 5, 0),
                Children =
                {
                    pullout_btn,
                    timepoint_drop_down,
                    list
                }
            };

            // The stack goes inside the activity indicator layout, whose IsBusy the owner binds
            // through SetAIBusyBinding.
            ai_layout = new ActivityIndicatorLayout();
            ai_layout.Content = stack;
            ai_layout.ActivityIndicatorContent = true;
            Content = ai_layout;
        }


        public void SetPulloutBtnText(string text)
        {
            pullout_btn.Text = text;
        }

        public void SetPulloutBtnVisibility(bool vis)
        {
            pullout_btn.IsVisible = vis;
        }

        /// <summary>
        /// Takes a property path that is resolved against the sidebar's inherited BindingContext; a
        /// wrong name leaves the text empty without an error.
        /// </summary>
        public void SetDropDownTextBinding(string bind)
        {
            timepoint_drop_down.SetBinding(DropDownButton.TextProperty, bind);
        }

        /// <summary>
        /// Items must implement IPatientTimepointImage and expose ThumbImage, Width and Height for
        /// SideBarImageCell to bind to.
        /// </summary>
        public void SetListSourceBinding(string bind)
        {
            list.SetBinding(ListView.ItemsSourceProperty, bind);
        }

        public void SetAIBusyBinding(string bind)
        {
            ai_layout.SetBinding(ActivityIndicatorLayout.IsBusyProperty, bind);
        }

        void OnTimepointClicked()
        {
            if (TimePointClicked != null)
                TimePointClicked(this, EventArgs.Empty);
        }

        void OnPulloutClicked()
        {
            if (PulloutClicked != null)
                PulloutClicked(this, EventArgs.Empty);
        }

        void OnImageClicked(IPatientTimepointImage image)
        {
            if (ImageClicked != null)
                ImageClicked(this, new ContentEventArgs(){ Content = image });
        }
    }
}
