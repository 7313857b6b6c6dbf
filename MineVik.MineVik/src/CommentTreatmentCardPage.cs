/*
 * Builds a modal page where the user picks a value for each lookup field of a treatment card and
 * writes a comment, with all data going through the TreatmentCardViewModel it is given. The
 * constructor makes that view model the binding context and subscribes to its
 * ReturnToTreatmentCard event, and OnExit removes that subscription. Each lookup field gets a
 * label and a dropdown button that opens a radio-button popup. A pick there updates the button
 * caption and runs LookUpItemSelectedCommand with the field and the value. Save blocks an empty
 * comment with a toast and otherwise runs SaveCommentCommand. Cancel, the hardware back button and
 * the view model's return event each pop the modal and raise Closed.
 */
using System;
using MineVik.MineVik.ViewModels;
using Xamarin.Forms;
using MineVik.MobileShared.Views;
using MineVik.MobileShared;
using MineVik.DataModel.Core.TreatmentCard;

namespace MineVik.MineVik
{
    public class CommentTreatmentCardPage: BaseContentPage
    {
        /// <summary>
        /// Raised right after this page starts popping itself off the modal stack, so the opener
        /// can react without awaiting the pop.
        /// </summary>
        public event EventHandler<EventArgs> Closed;

        TreatmentCardViewModel vm;

        public CommentTreatmentCardPage(TreatmentCardViewModel view_model)
        {
            Title = MineVik.Resources.Strings.title_treatment_comment;
            vm = view_model;
            BindingContext = vm;
            // The event keeps a delegate to this page, so the view model can call back into it
            // until OnExit removes the handler.
            vm.ReturnToTreatmentCard += OnReturnToTreatmentCard;
            SetupLayout();
        }

        public override void OnExit()
        {
            base.OnExit();
            vm.ReturnToTreatmentCard -= OnReturnToTreatmentCard;
        }

        private void OnReturnToTreatmentCard(object sender, EventArgs arg)
        {
            // Pops only when some modal page is on the stack; with an empty or null stack the
            // event is ignored and Closed is not raised either.
            if (Navigation.ModalStack != null && Navigation.ModalStack.Count > 0){
                Navigation.PopModalAsync();
                OnClosed();
                
            }
        }

        private void SetupLayout()
        {
            StackLayout layout = new StackLayout();

            // One label-and-button row per lookup field, in the order LookUpItems yields them; an
            // empty list leaves only the comment section and buttons.
            foreach(ITreatmentCardField field in vm.LookUpItems)
            {
                // Each iteration has its own field and items variables, so every button's click
                // handler works on its own field.
                ITreatmentCardFieldLookupItems items = field.LookupItems;

                Label lookup_label = new Label
                {
                    Text = field.Description + ":",
                    FontSize = 16,
                    TextColor = Color.Black,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Fill,
                    FontAttributes = FontAttributes.Bold,
                };

                DropDownButton drop_btn = new DropDownButton
                {
                    Text = MineVik.Resources.Strings.btn_select,
                    FontSize = 16,
                    FontAttributes = FontAttributes.Bold,                   
                    TextColor = Color.White,
                    BackgroundColor = Color.FromHex(MineVik.Resources.Colors.primary),
                    BorderRadius = 5,
                    HeightRequest = 30
                };

                drop_btn.Clicked += (s, args) =>
                {
                    var page = new TemplateRadioButtonListPopup
                    {
                        Title = MineVik.Resources.Strings.btn_select + " " + field.Description,
                        ItemCount = items.Count,
                        OptionList = (System.Collections.IList)items,
                        OptionSelected = drop_btn.Text == MineVik.Resources.Strings.btn_select ? "" : drop_btn.Text
                    };

                    page.ItemSelected += (sr, ags) =>
                    {
                        // The chosen radio item carries the lookup item in Source, and that item's
                        // Value is what is shown and sent.
                        string value = ((ags.Content as RadioButtonItem).Source as ITreatmentCardFieldLookupItem).Value;

                        // An empty value puts the select prompt back on the button, but the empty
                        // string is still passed to the command, so the view model sees the field
                        // being cleared.
                        drop_btn.Text = value == "" ? MineVik.Resources.Strings.btn_select : value;
                        vm.LookUpItemSelectedCommand.Execute(new Tuple<ITreatmentCardField, String>(field, value));
                        PopupLayout.DismissLayout();
                    };

                    // Hooks the popup page to size changes of the shared popup layout before it is
                    // shown.
                    PopupLayout.SizeChanged += page.PageSizeChanged;
                    PopupLayout.ShowPopup(page);                    
                };               

                StackLayout item = new StackLayout
                {
                    Spacing = 5,
                    Children = { lookup_label, drop_btn }
                };

                layout.Children.Add(item);
            }

            Label comment_label = new Label
            {
                Text = MineVik.Resources.Strings.textb_header_comment,
                FontSize = 16,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.Start,
                FontAttributes = FontAttributes.Bold,
            };

            BorderedEditor comment_editor = new BorderedEditor{HeightRequest=200};
            // Two-way binding keeps the editor and the view model's CommentText in step, so the
            // typed text is in the view model when Save runs its command.
            comment_editor.SetBinding(BorderedEditor.TextProperty, "CommentText", BindingMode.TwoWay);

            StackLayout comments = new StackLayout
            {
                Spacing = 5,
                Children = {comment_label, comment_editor}
            };

            ExtendedButton save_button = new ExtendedButton
            {
                Text = MineVik.Resources.Strings.btn_save,
                HeightRequest = 30,
                WidthRequest = 90,
                BorderRadius = Device.OnPlatform(5,6,0),
                Padding = 0,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.FromHex(MineVik.Resources.Colors.primary),
            };

            save_button.Clicked += (object sender, EventArgs e) =>
            {
                // Only null or empty text is refused; whitespace-only text passes. The toast is
                // centred: on a 400-wide page a 200-wide toast gets x = (400 − 200) / 2 = 100.
                if (String.IsNullOrEmpty(comment_editor.Text)){

                    TextToast toast = new TextToast(MineVik.Resources.Strings.textb_comment_error);
                    ToastLayout.ShowToast(toast, 
                                          Constraint.RelativeToParent((RelativeLayout p) => { return (this.Width - toast.Width)/2;}), 
                                          Constraint.Constant((this.Height - toast.Height) / 2));
                    return;
                }

                // The click's EventArgs is passed on as the command parameter.
                vm.SaveCommentCommand.Execute(e);
            };

            ExtendedButton cancel_button = new ExtendedButton
            {
                Text = MineVik.Resources.Strings.btn_cancel,
                HeightRequest = 30,
                WidthRequest = 90,
                BorderRadius = Device.OnPlatform(5, 6, 0),
                Padding = 0,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.FromHex(MineVik.Resources.Colors.primary),
            };

            cancel_button.Clicked += (object sender, EventArgs e) =>
            {
                // The pop is not awaited, so Closed fires while the page is still animating out.
                Navigation.PopModalAsync();
                OnClosed();
            };

            StackLayout button_layout = new StackLayout
            {
                Padding = new Thickness(0, 30, 0, 0),
                Orientation = StackOrientation.Horizontal,
                Spacing = 20,
                HorizontalOptions= LayoutOptions.EndAndExpand,
                Children = {save_button, cancel_button }
            };

            StackLayout frame_layout = new StackLayout
            {
                Spacing = 15,
                Padding = 20,
                Children = { layout, comments, button_layout }
            };

            Card comment_card = new Card
            {
                CornerRadius = 0,
                Content = frame_layout
            };

            // Device.OnPlatform takes the iOS, Android and Windows Phone values in that order,
            // giving 25, 5 and 0 as top padding.
            StackLayout page_layout = new StackLayout
            {
                Padding = new Thickness(10, Device.OnPlatform(25, 5, 0), 10, 30),
                Children = {comment_card}
            };


            // The scroll view lets the page scroll when many lookup rows plus the 200-high editor
            // exceed the screen.
            Content = new ScrollView { Content = page_layout };
        }


        /// <summary>
        /// Returning true marks the back press as handled so the default navigation does not run as
        /// well; the page pops itself instead.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Navigation.PopModalAsync();
            OnClosed();
            return true;
        }


        private void OnClosed()
        {
            if (Closed != null)
                Closed(this, EventArgs.Empty);
        }


    }
}
