/*
 * Builds the screen for working one care call, and wires it to a CareCallsSelectionViewModel made
 * from the CareCallInfo passed in. The constructor builds the whole layout first and only then
 * assigns the view model as BindingContext, so every string-path binding resolves at that point.
 * Each click and tap handler casts BindingContext back to the view model when it fires, and then
 * runs one of the view model's commands or navigates to another page. The page's
 * ReturnToCareCallList event passes on the view model's event of the same name, carrying a bool as
 * its content.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using MineVik.MineVik.ViewModels;
using MineVik.MobileShared;
using ImageCircle.Forms.Plugin.Abstractions;
using MineVik.MineVik.Resources;
using MineVik.DataModel;
using MineVik.MobileShared.Views;
using MineVik.DataModel.CareCalls;
using CheckBox = MineVik.MobileShared.Views.CheckBox;

namespace MineVik.MineVik
{
    /// <summary>
    /// One page per care call; all of its controls are created once, in SetupLayout, and are never
    /// rebuilt.
    /// </summary>
    public class CareCallsSelectionPage : BaseContentPage
    {
        /// <summary>
        /// Created once in the constructor with the same view model instance, and shown again on
        /// every Last Visit tap instead of being rebuilt each time.
        /// </summary>
        private LastVisitPopup _LastVistPopup;

        /// <summary>
        /// Raised with ContentEventArgs whose Content is a boxed bool that says whether the care
        /// call list should be refreshed.
        /// </summary>
        public event EventHandler<ContentEventArgs> ReturnToCareCallList;

        /// <summary>
        /// SetupLayout must run before BindingContext is set, because the handlers it attaches read
        /// the view model from BindingContext when they fire.
        /// </summary>
        public CareCallsSelectionPage (CareCallInfo ccinfo)
        {
            Title = Strings.title_carecall_call;
            SetupLayout ();
            CareCallsSelectionViewModel viewModel = new CareCallsSelectionViewModel (ccinfo);

            // The popup gets the view model object directly, not through a binding, so it shares
            // state with this page's controls.
            this._LastVistPopup = new LastVisitPopup (viewModel);

            // e.Content has to hold a boxed bool; the unboxing cast throws InvalidCastException
            // for null or for any other type.
            viewModel.ReturnToCareCallList += (sender, e) => 
            {
                OnReturnToCareCallList ((bool) e.Content);
            };

            BindingContext = viewModel;
            SetupToast ();
        }

        void SetupLayout ()
        {

            // Tapping the patient photo opens that patient's profile: a one-item list holds the
            // patient's ID and name, and index 0 picks that item.
            var tapToGoToProfile = new TapGestureRecognizer ();
            tapToGoToProfile.Tapped += (s, e) => {
                CareCallsSelectionViewModel vm = (CareCallsSelectionViewModel)BindingContext;
                List<EntityListItem> entityItems = new List<EntityListItem> ();
                entityItems.Add (new EntityListItem {
                    ID = vm.PatientID,
                    Name = vm.PatientName
                });

                ProfileNavigator.NavigateToEntity (Navigation, entityItems, 0, DataModel.Core.enumEntityType.Patient);
            };


            var photo = new CircleImage {
                BorderColor = Color.FromHex (Colors.prof_image_border_color),
                BorderThickness = 1,
                HeightRequest = 96,
                WidthRequest = 96,
                Aspect = Aspect.AspectFill,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            }; 

            // Binding paths are plain strings that are looked up on the view model; a name that
            // doesn't match leaves the control empty and throws no exception.
            photo.SetBinding (Image.SourceProperty, "ImageSource");
            photo.GestureRecognizers.Add (tapToGoToProfile);

            var lblName = new Label {
                FontSize = 18,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            lblName.SetBinding (Label.TextProperty, "PatientName");

            Label lblCaption = new Label {
                Text= Strings.label_date,
                FontSize = 14,
                TextColor = Color.Gray,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };

            Label lblCloseCallCaption = new Label {
                Text = Strings.label_closed,
                FontSize = 14,
                TextColor = Color.Gray,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };

            var lblDate = new Label {
                FontSize = 14,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            lblDate.SetBinding (Label.TextProperty, "Date");

            // Checkbox for the call's Closed state, sitting next to the closed caption in
            // closeCallLayout.
            CheckBox cbClosed = new CheckBox {
                WidthRequest = 15,
                HeightRequest = 15,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            // TwoWay, so ticking the box writes straight back to the view model's Closed property,
            // with no button needed.
            cbClosed.SetBinding (CheckBox.IsSelectedProperty, "Closed", BindingMode.TwoWay);

            StackLayout dateLayout = new StackLayout {
                Spacing = 45,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = {
                    lblCaption,
                    lblDate
                }
            };

            StackLayout closeCallLayout = new StackLayout {
                Spacing = 20,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = {
                    lblCloseCallCaption,
                    cbClosed
                }
            };

            StackLayout rightSide = new StackLayout {
                Spacing = 10,
                Padding = new Thickness (0, 10, 0 ,0),
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = {
                    lblName,
                    dateLayout,
                    closeCallLayout
                }
            };

            // Photo on the left and name, date and closed row stacked on the right; the 10 top
            // padding plus the 96 photo fits within the card's fixed 120 height.
            StackLayout header = new StackLayout {
                Spacing = 15,
                Padding = new Thickness (0, 10, 0, 0),
                HorizontalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal,
                Children = {
                    photo,
                    rightSide
                }
            };

            StackLayout headerContainer = new StackLayout {
                Children = {
                    header
                }
            };

            // CornerRadius 0 and a fixed HeightRequest keep the header the same size whatever text
            // the bindings supply.
            var headerCard = new Card {
                CornerRadius = 0,
                HeightRequest = 120,
                Content = headerContainer
            };
               
            var btnTreatmentCard = new ExtendedButton {
                Text = Strings.btn_treament_card,
                WidthRequest = 80,
                CornerRadius = 5,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.FromHex (Colors.primary),
                TextColor = Color.White
            };

            // Opens TreatmentCardPage for the current patient, passing the ID and name read from
            // the view model at click time.
            btnTreatmentCard.Clicked += (object sender, EventArgs e) => {
                CareCallsSelectionViewModel vm = (CareCallsSelectionViewModel) BindingContext;
                NavigateToPage (Navigation, typeof(TreatmentCardPage), vm.PatientID, vm.PatientName);
            };

            // The button appears only while the view model's TXCardVisible is true; the Last Visit
            // button below works the same way with LastVisitVisible.
            btnTreatmentCard.SetBinding (Button.IsVisibleProperty, "TXCardVisible");

            var btnLastVisit = new ExtendedButton {
                Text = Strings.btn_last_visit,
                WidthRequest = 95,
                CornerRadius = 5,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.FromHex (Colors.primary),
                TextColor = Color.White
            };

            btnLastVisit.Clicked += (object sender, EventArgs e) => {
                PopupLayout.ShowPopup (_LastVistPopup);
            };

            btnLastVisit.SetBinding (Button.IsVisibleProperty, "LastVisitVisible");

            var options = new StackLayout {
                Spacing = 10,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
                HeightRequest = 30,
                Children = {
                    btnTreatmentCard,
                    btnLastVisit
                }
            };

            // The three phone labels show the number that is currently selected, bound to
            // PhoneName, PhoneNumber and PhoneType.
            var phoneName = new Label {
                FontSize = 18, 
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            phoneName.SetBinding (Label.TextProperty, "PhoneName");
            var phoneNumber = new Label {
                FontSize = 18,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            phoneNumber.SetBinding (Label.TextProperty, "PhoneNumber");
            var phoneType = new Label {
                FontSize = 18,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            phoneType.SetBinding (Label.TextProperty, "PhoneType");

            var phoneDetailsStackItem = new StackLayout {
                VerticalOptions =  LayoutOptions.Center,
                Children = {
                    phoneName,
                    phoneNumber,
                    phoneType
                }
            };

            var callButton = new CallButton {
                Margin = new Thickness (0, 15, 0, 0),
                WidthRequest = 50,
                HeightRequest = 50
            };
            // One group of numbers dials its first number straight away. With any other count a
            // chooser popup is shown, and the call starts only after a number is picked.
            callButton.GestureRecognizers.Add (new TapGestureRecognizer {
                Command = new Command (() => {
                    CareCallsSelectionViewModel vm = (CareCallsSelectionViewModel) BindingContext;
                    if (vm.PhoneNumbers.Count == 1)
                    {
                        // The number reaches the view model only through NumberSelectedCommand,
                        // and CallCommand itself receives null, so the two commands must run in
                        // this order.
                        vm.NumberSelectedCommand.Execute (vm.PhoneNumbers[0][0]);
                        vm.CallCommand.Execute (null);
                    }
                    else 
                    {
                        // A new chooser popup is made on each tap, bound to the same view model so
                        // it can list PhoneNumbers.
                        var popup = new ChoosePhoneNumberPopup ();
                        popup.BindingContext = vm;
                        popup.ItemSelected += (s, args) => 
                        {
                            // args.Content must be a CareCallPhoneNumber; the popup is dismissed
                            // before the call starts, so the dialer doesn't open behind it.
                            vm.NumberSelectedCommand.Execute ((CareCallPhoneNumber) args.Content);
                            PopupLayout.DismissLayout ();
                            vm.CallCommand.Execute (null);
                        };
                        // Passes PopupLayout size changes on to the popup before it is shown.
                        PopupLayout.SizeChanged += popup.PageSizeChanged;
                        PopupLayout.ShowPopup (popup);
                    }
                })
            });

            var smsButton = new SmsButton {
                Margin = new Thickness (0, 15, 0, 0),
                WidthRequest = 50,
                HeightRequest = 50
            };
            smsButton.GestureRecognizers.Add (new TapGestureRecognizer {
                Command = new Command (() => {
                    CareCallsSelectionViewModel vm = (CareCallsSelectionViewModel) BindingContext;
                    // SMS never offers a chooser: it always selects the first number of the first
                    // group, so at least one group holding one number is needed, or the indexer
                    // throws.
                    vm.NumberSelectedCommand.Execute (vm.PhoneNumbers[0][0]);
                    vm.SMSCommand.Execute (null);
                })
            });

            var actionsStackItem = new StackLayout {
                Spacing = 20,
                HorizontalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal,
                Children = {
                    phoneDetailsStackItem,
                    callButton,
                    smsButton
                }
            };


            // Free-text note for the call, the same text that the timestamp button appends to.
            var txtNote = new BorderedEditor {
                FontSize = 14, 
                TextColor = Color.Black,
                HeightRequest = 100,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // TwoWay, so what the user types and the text the timestamp button adds both reach the
            // view model's Notes property.
            txtNote.SetBinding (Editor.TextProperty, "Notes", BindingMode.TwoWay);

            var lblNotes = new Label {
                Text = Strings.label_notes,
                TextColor = Color.Black,
                FontSize = 18,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalTextAlignment = TextAlignment.End
            };

            var btnTimestamp = new ExtendedButton {
                Text = Strings.btn_add_timestamp,
                WidthRequest = 200,
                HeightRequest = 30,
                BorderRadius = Device.OnPlatform (5, 6, 0),
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.FromHex (Colors.primary),
                TextColor = Color.White
            };

            btnTimestamp.Clicked += (sender, e) => {
                // A blank or whitespace-only note gets no separator; otherwise two newlines leave
                // an empty line between entries.
                if (!String.IsNullOrWhiteSpace (txtNote.Text))
                    txtNote.Text += "\n\n";
                
                // For example "Called back" becomes "Called back", an empty line, then the short
                // date, a space, a time such as "3:05 PM" and a colon. The date comes from
                // Program.DateNow in the app locale's short date pattern, while the time comes
                // from DateTime.Now in the fixed "h:mm tt" form.
                txtNote.Text += Program.DateNow.ToString (App.Locale.DateTimeFormat.ShortDatePattern) + " " 
                    + DateTime.Now.ToString ("h:mm tt") + ":\n";
                
                // Focus goes back to the editor, so the user can type right after the new
                // timestamp.
                txtNote.Focus ();
            };

            var noteCaptionAndButton = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                Children = {
                    lblNotes,
                    btnTimestamp
                }
            };

            var saveAndCloseButton = new ExtendedButton {
                Text = Strings.btn_save_close_call,
                WidthRequest = 130,
                FontSize = 14,
                FontAttributes = FontAttributes.Bold,
                BorderRadius = Device.OnPlatform (5, 6, 0),
                BackgroundColor = Color.FromHex (Colors.primary),
                TextColor = Color.White
            };

            // Shown only while the view model's ShowSaveAndCloseCall is true; the plain Save and
            // Cancel buttons are always visible.
            saveAndCloseButton.SetBinding (Button.IsVisibleProperty, "ShowSaveAndCloseCall");

            saveAndCloseButton.Clicked += (sender, e) => {
                CareCallsSelectionViewModel vm = (CareCallsSelectionViewModel) BindingContext;
                // Passes true to SaveCommand; the plain Save button passes false, and that bool is
                // the only difference between the two handlers.
                vm.SaveCommand.Execute (true);
            };
            var cancelButton = new ExtendedButton {
                Text = Strings.btn_cancel,
                WidthRequest = 70,
                FontAttributes = FontAttributes.Bold,
                BorderRadius = Device.OnPlatform (5, 6, 0),
                BackgroundColor = Color.FromHex (Colors.primary),
                TextColor = Color.White
            };

            cancelButton.Clicked += (sender, e) => {
                CareCallsSelectionViewModel vm = (CareCallsSelectionViewModel) BindingContext;
                // Cancel passes no argument; whatever happens next, such as leaving the page, is
                // left to the view model's command.
                vm.CancelCommand.Execute (null);
            };

            var saveButton = new ExtendedButton {
                Text = Strings.btn_save ,
                WidthRequest = 70,
                FontAttributes = FontAttributes.Bold,
                BorderRadius = Device.OnPlatform (5, 6, 0),
                BackgroundColor = Color.FromHex (Colors.primary),
                TextColor = Color.White
            };

            saveButton.Clicked += (sender, e) => {
                CareCallsSelectionViewModel vm = (CareCallsSelectionViewModel) BindingContext;
                vm.SaveCommand.Execute (false);
            };

            var buttons = new StackLayout {
                Spacing = 10,
                HeightRequest = 30,
                HorizontalOptions = LayoutOptions.End,
                Orientation = StackOrientation.Horizontal,
                Children = {
                    saveAndCloseButton,
                    saveButton,
                    cancelButton
                }
            };
               
            // Order of the children sets the top-to-bottom order on screen: header, option
            // buttons, phone actions, notes caption, editor, save buttons.
            var content = new StackLayout {
                Children = {
                    headerCard,
                    options,
                    actionsStackItem,
                    noteCaptionAndButton,
                    txtNote,
                    buttons
                },
                Padding =  new Thickness (10, 10, 10, 10)
            };

            // The content sits in a ScrollView so the fixed-height header, the editor and the
            // buttons stay reachable on short screens; that ScrollView goes inside
            // ActivityIndicator, which then becomes the page content.
            ActivityIndicator.Content = new ScrollView { 
                Content = content
            };
            Content = ActivityIndicator;
        }

        void OnReturnToCareCallList (bool refreshList)
        {
            // The null check skips raising the event when no one has subscribed; refreshList is
            // boxed into Content for the listener to unbox.
            if (ReturnToCareCallList != null)
                ReturnToCareCallList (this, new ContentEventArgs {
                    Content = refreshList
                });
        }
    }
}
