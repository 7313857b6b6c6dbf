/*
 * Shows a page listing SMS templates from the view model's SMSTemplates, with an empty-state label
 * in place of the list whenever TemplateListVis is false. Choosing a row hands that template to
 * the view model's SelectedTemplate. The page pops itself off the modal stack when the view model
 * raises FinishedLoadingTemplate, and the cross icon in the top bar reaches the same handler
 * directly. The handler is subscribed in the constructor and removed when it runs or when the back
 * button is pressed. The finished layout is placed inside the base page's ActivityIndicator
 * container.
 */
using System;

using Xamarin.Essentials;
using Xamarin.Forms;

using MineVik.DataModel.SecureMessage;
using MineVik.MineVik.ViewModels;
using MineVik.MobileShared.Converters;
using MineVik.MobileShared.Views;


namespace MineVik.MineVik
{
    public class SecureMessageTemplatePage : BaseContentPage
    {
        #region Name Fields

        /// <summary>
        /// The constructor, the back-button override, the event handler and the row-selection
        /// lambda all use this view model.
        /// </summary>
        SecureMessageViewModel vm;

        #endregion


        public SecureMessageTemplatePage(SecureMessageViewModel view_model)
        {
            vm = view_model;
            // Setting the binding context lets the "SMSTemplates" and "TemplateListVis" bindings
            // built in SetupLayout resolve against this view model.
            BindingContext = vm;

            vm.FinishedLoadingTemplate += FinishedLoadingTemplate;

            SetupLayout();
        }

        #region Methods

        protected override bool OnBackButtonPressed()
        {
            // Removing the handler stops the view model's event from keeping a delegate to this
            // page, and stops it from popping a page that is already gone.
            vm.FinishedLoadingTemplate -= FinishedLoadingTemplate;
            return base.OnBackButtonPressed();
        }

        void FinishedLoadingTemplate(object sender, EventArgs e)
        {
            // The navigation call is moved onto the main thread because the event can be raised
            // from any thread.
            Device.BeginInvokeOnMainThread(async () =>
            {
                // The handler is unsubscribed before popping, so a later raise does not try to pop
                // this page a second time.
                vm.FinishedLoadingTemplate -= FinishedLoadingTemplate;
                await Navigation.PopModalAsync();
            });
        }

        void SetupLayout()
        {
            #region Setup Top NavBar

            View nav = BuildNavBar();

            #endregion


            #region Setup List View

            ListView Templates = new ListView()
            {
                ItemTemplate = new DataTemplate(typeof(SMSTemplateCell)),
                Footer = "",
                SeparatorColor = Color.Black,
                HasUnevenRows = true,
                IsPullToRefreshEnabled = true,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            // ListView derives from ItemsView<Cell>, which is why the items-source property is
            // taken from that type.
            Templates.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "SMSTemplates");
            Templates.SetBinding(VisualElement.IsVisibleProperty, "TemplateListVis");

            Templates.ItemSelected += (object sender, SelectedItemChangedEventArgs e)=>
            {
                // A deselection reports a null item, and it is ignored here so that
                // SelectedTemplate only ever receives a real template.
                if (e.SelectedItem == null)
                    return;

                // This cast expects every item in SMSTemplates to be an SMSTemplate, and any other
                // type throws here.
                SMSTemplate sms_temp = (SMSTemplate)e.SelectedItem;
                vm.SelectedTemplate(sms_temp);
            };

            #endregion


            #region Setup Empty Label

            Label EmptyLabel = new Label()
            {
                Text = MineVik.Resources.Strings.lbl_empty,
                TextColor = Color.Black.MultiplyAlpha(0.35),
                FontSize = 24,
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            // The negated binding makes the label and the list mutually exclusive. For example,
            // TemplateListVis false hides the list and shows the label.
            EmptyLabel.SetBinding(Label.IsVisibleProperty, new Binding("TemplateListVis", converter: new NegateBooleanConverter()));

            #endregion


            StackLayout MainStack = new StackLayout
            {
                Spacing = 0,
                Children =
                {
                    nav,
                    Templates,
                    EmptyLabel
                }
            };


            AbsoluteLayout nav_layout = new AbsoluteLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // With all flags proportional, the bounds 0, 0, 1, 1 make the stack fill the whole
            // absolute layout.
            nav_layout.Children.Add(MainStack, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);


            // The page content is the indicator wrapper rather than the layout itself, so the base
            // page's loading overlay sits around the whole screen.
            ActivityIndicator.Content = nav_layout;
            Content = ActivityIndicator;

        }

        View BuildNavBar()
        {
            AbsoluteLayout nav_layout = new AbsoluteLayout
            {
                HeightRequest = 55,
                MinimumHeightRequest = 55,
                BackgroundColor = Color.FromHex(MineVik.Resources.Colors.primary),

                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill
            };


            #region Setup X Marker

            CrossIcon marker = new CrossIcon
            {
                IconColor = Color.White,
                LineWidth = 3.0,
                LineHeight = 28.0,

                Margin = new Thickness(20, 0, 0, 0),
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            //Outter
            ContentView marker_layout = new ContentView
            {
                HeightRequest = 55,
                WidthRequest = 55,
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.EndAndExpand,

                Content = marker
            };
            marker_layout.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    // Passing nulls reuses the event handler, so closing with the cross also
                    // unsubscribes before popping.
                    FinishedLoadingTemplate(null, null);
                })
            });

            #endregion


            Label Title = new Label()
            {
                Text = MineVik.Resources.Strings.title_select_template,
                TextColor = Color.White,
                FontSize = 24,
                Margin = new Thickness(65, 0, 0, 0),
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };


            #region Add To Layout

            // The title covers the whole bar. Its 65 left margin keeps the text clear of the
            // 55-wide touch area that holds the cross.
            nav_layout.Children.Add(Title, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            // Width 55 is absolute while position and height are proportional, so the wrapper holding
            // the marker spans the full bar height at the left edge and receives the touches.
            nav_layout.Children.Add(marker_layout, new Rectangle(0, 0, 55, 1), AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.HeightProportional);

            #endregion

            return nav_layout;
        }


        #endregion
    }
}
