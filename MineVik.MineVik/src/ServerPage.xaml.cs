/*
 * Builds a code-only form for adding or editing one server: a name, a connection type toggle,
 * either a direct address and port or an enrollment number with a QR scan, and test, clear-cache,
 * reactivate, delete, okay and cancel buttons. A ServerViewModel made from the constructor's
 * server is the BindingContext. Controls bind to its properties by name, and the button handlers
 * check the entry texts before they run its commands. View model events are passed on as the
 * page's Saved and Edited events, or lead to navigation and toasts. Cancel visibility also decides
 * whether the hardware back button is allowed to leave the page.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MineVik.MobileShared.Interfaces;
using MineVik.MobileShared;
using MineVik.MineVik.ViewModels;
using MineVik.DataModel.Settings;
using MineVik.MobileShared.Converters;
using MineVik.MobileShared.Popups;
using MineVik.MobileShared.Views;

namespace MineVik.MineVik
{
    public partial class ServerPage : BaseContentPage
    {
        /// <summary>
        /// Subscribers receive, inside ContentEventArgs, whatever object the view model reports in
        /// its own Saved event.
        /// </summary>
        public event EventHandler<ContentEventArgs> Saved;

        public event EventHandler<EventArgs> Edited;

        /// <summary>
        /// This is raised only on the delete path where DeleteCurrentServer returns false; the
        /// other path opens the start page instead.
        /// </summary>
        public event EventHandler<EventArgs> Deleted;

        /// <summary>
        /// This is raised only by the cancel button through OnCancel; leaving by the hardware back
        /// button does not raise it.
        /// </summary>
        public event EventHandler<EventArgs> Cancelled;

        /// <summary>
        /// This control is held in a field, unlike the others, because DisableCancel and
        /// OnBackButtonPressed use it after layout. The constructor always calls SetupLayout, so it
        /// is assigned before either can run on a built page.
        /// </summary>
        ExtendedButton cancel_btn;

        /// <summary>
        /// The view model is the page's BindingContext, and the handlers also call its commands and
        /// methods directly.
        /// </summary>
        ServerViewModel vm;

        /// <summary>
        /// Chaining with null gives the add-server title and an empty view model.
        /// </summary>
        public ServerPage() : this(null) { }

        public ServerPage(Server server)
        {
            // A null server selects the add title; any other value selects the edit title. The
            // same argument, null included, is passed to the view model.
            if(server == null){
                Title = MineVik.Resources.Strings.title_add_server;
            }
            else{
                Title = MineVik.Resources.Strings.title_edit_server;
            }

            vm = new ServerViewModel(server);
            // The view model's events are turned into this page's events here, so a page
            // subscriber hears about edits and saves without knowing the view model.
            vm.Edited += (s, args) => OnEdited();
            vm.Saved += (s, args) => OnSaved(args.Content);
            // The handler is sent to the main thread because it builds and pushes a page. The
            // activation page has cancel disabled, so the user can only leave it by activating,
            // and a completed activation logs out the whole app.
            vm.DeactivatedSuccess += delegate { 
                Device.BeginInvokeOnMainThread(async () => 
                { 
                    ActivationPage page = await BaseContentPage.BuildPage<ActivationPage>();
                    page.DisableCancel(true);
                    page.Activated += (sdr, arg) => {App.Current.Logout();};
                    await Navigation.PushModalAsync(page);
                });
            };

            // On failure a fixed text toast is shown centred on the page, on the main thread
            // because it touches the UI.
            vm.DeactivatedFailure += delegate { 
                Device.BeginInvokeOnMainThread(() => {
                        TextToast toast = new TextToast("Deactivate Failed");
                        // As a worked example, with a page 400 wide and 700 high and a toast 160
                        // by 50, x is (400-160)/2 = 120. y is (700-50)/2 = 325 on iOS, and 345 on
                        // Android, where OnPlatform adds 20.
                        ToastLayout.ShowToast(toast,
                            Constraint.RelativeToParent(p => { return (this.Width-toast.Width)/2; }),
                            Constraint.RelativeToParent(p => { return (this.Height-toast.Height)/2+(Device.OnPlatform<int>(0,20,0));}));
                });
            };

            // Setting the BindingContext here lets every binding created in SetupLayout resolve
            // against vm once the content tree is attached.
            BindingContext = vm;

            SetupToast();

            SetupLayout();
        }

        /// <summary>
        /// The layout is built entirely in code. Each SetBinding names a view model property by
        /// string, so a renamed property breaks its binding without any compile error.
        /// </summary>
        void SetupLayout()
        {
            Label server_name_header = new Label()
            { 
                Text = MineVik.Resources.Strings.entry_header_server_name,
                FontSize = 18,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            BorderedEntry server_name_entry = new BorderedEntry(){Placeholder = MineVik.Resources.Strings.lbl_name};

            // Only on Android tablets are entries given an explicit height of 30. The address and
            // port entries repeat this check; the enrollment entry does not.
            if(Device.RuntimePlatform == Device.Android && Device.Idiom == TargetIdiom.Tablet)
            {
                server_name_entry.HeightRequest = 30;
            }

            // With TwoWay, typing writes to ServerName, and changes to ServerName made by the view
            // model show up in the entry.
            server_name_entry.SetBinding(Entry.TextProperty,"ServerName",BindingMode.TwoWay);

            Image help_btn = new Image(){  WidthRequest = 24,
                                           HeightRequest = 24, 
                                           Source = "ic_help.png",
                                           HorizontalOptions = LayoutOptions.End,
                                         };

            // Tapping the help icon opens HamburgerHelpPage modally through the base page helper.
            help_btn.GestureRecognizers.Add(new TapGestureRecognizer(){ Command = new Command(() => {NavigateModalToPage(typeof(HamburgerHelpPage));})});

            StackLayout server_name_header_help = new StackLayout(){ Orientation = StackOrientation.Horizontal,
                                                                     Children = { server_name_header,
                                                                                  help_btn
                                                                                },
                                                                   };

            StackLayout server_settings = new StackLayout(){Spacing = 5,Children = {server_name_header_help,server_name_entry}};

            Label connection_type_header = new Label()
            { 
                Text = MineVik.Resources.Strings.entry_header_connection_type,
                FontSize = 18,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // This image acts as the connection-type toggle. Its starting Source is replaced as
            // soon as the binding on ConnectionTypeImage applies.
            Image test_switch = new Image()
            {
                Source = "cloud_selected.png",
                WidthRequest = 150,
                HeightRequest = 40,
                HorizontalOptions = LayoutOptions.End,
            };

            test_switch.SetBinding(Image.SourceProperty,"ConnectionTypeImage");
            // Visibility comes from CloudOnly through NegateBooleanConverter. cloud_label binds
            // CloudOnly directly, so the two controls follow the same flag in opposite ways.
            test_switch.SetBinding(VisualElement.IsVisibleProperty, new Binding("CloudOnly", BindingMode.OneWay, new NegateBooleanConverter()));
            // A tap runs SwitchConnectionCommand with a null parameter; the view model decides the
            // new type and the image that goes with it.
            test_switch.GestureRecognizers.Add(new TapGestureRecognizer(){Command = new Command(() => { vm.SwitchConnectionCommand.Execute(null); })});

            Label cloud_label = new Label(){ 
                Text = "Cloud",
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
            };

            cloud_label.SetBinding(VisualElement.IsVisibleProperty,"CloudOnly");

            StackLayout connection_type_layout = new StackLayout(){Spacing=5,Orientation = StackOrientation.Horizontal,Children = {connection_type_header,test_switch,cloud_label}};

            Label server_address_header = new Label()
            { 
                Text = MineVik.Resources.Strings.entry_header_server_address,
                FontSize = 18,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
            };

            BorderedEntry server_address_entry = new BorderedEntry(){HorizontalOptions = LayoutOptions.FillAndExpand,
                                                                      Placeholder = "", 
                                                                    };

            if(Device.RuntimePlatform == Device.Android && Device.Idiom == TargetIdiom.Tablet)
            {
                server_address_entry.HeightRequest = 30;
            }

            // The address is bound TwoWay, like the name, but it has no validator attached.
            server_address_entry.SetBinding(Entry.TextProperty,"ServerAddress",BindingMode.TwoWay);
            StackLayout server_address = new StackLayout(){Spacing=5,HorizontalOptions=LayoutOptions.FillAndExpand,Children = {server_address_header,server_address_entry}};

            Label server_port_header = new Label()
            { 
                Text = MineVik.Resources.Strings.entry_header_server_port,
                FontSize = 18,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center,
            };

            // 8080 is only a placeholder hint, not a default. An empty port still fails the checks
            // in the test and okay handlers.
            BorderedEntry server_port_entry = new BorderedEntry(){WidthRequest = 60, 
                                                                  Placeholder = "8080",
                                                                  Keyboard = Keyboard.Numeric,
                                                                 };

            if(Device.RuntimePlatform == Device.Android && Device.Idiom == TargetIdiom.Tablet)
            {
                server_port_entry.HeightRequest = 30;
            }

            server_port_entry.SetBinding(Entry.TextProperty,"ServerPort",BindingMode.TwoWay);

            // The port accepts only positive digits, and at most 5 characters. For example, 8080
            // and 65535 both fit.
            server_port_entry.Behaviors.Add(new PosNumOnlyValidatorBehavior());
            server_port_entry.Behaviors.Add(new CharLimitValidatorBehavior(5));
            StackLayout server_port = new StackLayout(){ Spacing=5, HorizontalOptions=LayoutOptions.End, Children = {server_port_header,server_port_entry}};

            StackLayout direct_server = new StackLayout(){Spacing=10,Orientation = StackOrientation.Horizontal, Children = {server_address,server_port}};
            // Only the direct address and port row follows ServerOptionsVisible. The test and okay
            // handlers branch on the same flag, so they check only the fields the user can see.
            direct_server.SetBinding(VisualElement.IsVisibleProperty,"ServerOptionsVisible");

            Label enrollment_num_header = new Label()
            { 
                Text = MineVik.Resources.Strings.entry_header_enrollment_num,
                FontSize = 18,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
            };

            BorderedEntry enrollment_num_entry = new BorderedEntry(){HorizontalOptions = LayoutOptions.FillAndExpand,
                                                    Placeholder = "", 
                                                };

            // The QR scan below writes into EnrollmentNum, so through this TwoWay binding a
            // scanned value shows up in the entry.
            enrollment_num_entry.SetBinding(Entry.TextProperty,"EnrollmentNum",BindingMode.TwoWay);

            StackLayout enrollment_num = new StackLayout(){Spacing = 5,
                                                           HorizontalOptions = LayoutOptions.FillAndExpand,
                                                           Children = {enrollment_num_header, 
                                                                       enrollment_num_entry},
                                                         };


            Image qrcode_image = new Image(){Source = "qrcode.png", 
                                             WidthRequest = 55,
                                             HeightRequest = 55, 
                                             VerticalOptions = LayoutOptions.EndAndExpand 
                                            };

            // Scanning starts only when the camera permission check returns true; otherwise the
            // tap does nothing.
            qrcode_image.GestureRecognizers.Add(new TapGestureRecognizer(){ Command = new Command(async () => 
            {
                if(await App.Current.CheckCameraPermission() == true)
                {
                    // Task.Run with a lambda that returns a task unwraps it, so results is the
                    // scanned string. The call starts on a pool thread, and the assignment after
                    // the await goes back through the bound property.
                    string results = await Task.Run(() => 
                        {return DependencyService.Get<IQrCodeScanningService>().ScanAsync(false,-1);});
                    vm.EnrollmentNum = results;
                }
            })});

            // The second column is a fixed 55 units, the same as the QR image's width. The first
            // column takes the rest of the width for the enrollment entry.
            Grid azure_grid = new Grid()
            { 
                RowDefinitions =
                {
                    new RowDefinition(){ Height = new GridLength(1, GridUnitType.Star) },
                },
                ColumnDefinitions = 
                {
                    new ColumnDefinition(){ Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition(){ Width = new GridLength(55, GridUnitType.Absolute) },
                },
                ColumnSpacing=5
            };

            azure_grid.Children.Add(enrollment_num,0,0);
            azure_grid.Children.Add(qrcode_image,1,0);
            // The enrollment row has its own flag, EnrollmentOptionsVisible. It is separate from
            // ServerOptionsVisible, which the handlers use to choose their branch.
            azure_grid.SetBinding(VisualElement.IsVisibleProperty,"EnrollmentOptionsVisible");

            ExtendedButton test_button = new ExtendedButton()
            { Text = MineVik.Resources.Strings.btn_test,
                HeightRequest = 20, 
                WidthRequest = 90,
                BorderRadius = Device.OnPlatform<int>(5,6,0), 
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.FromHex(MineVik.Resources.Colors.primary) 
            };
            // Testing needs the connection fields only, not the name. The name entry still loses
            // focus, so no entry keeps focus while the test runs.
            test_button.Clicked += (sender, e) => {
                server_name_entry.Unfocus();

                if (vm.ServerOptionsVisible)
                {
                    server_port_entry.Unfocus();
                    server_address_entry.Unfocus();
                    // The check reads the entry Text directly, not the view model. For example,
                    // address "host" with port "" fails, shows the direct-entries toast, and
                    // returns without running TestCommand.
                    if(String.IsNullOrEmpty(server_port_entry.Text) || String.IsNullOrEmpty(server_address_entry.Text))
                    {
                            TextToast toast = new TextToast(MineVik.Resources.Strings.tm_direct_req_entries);
                            ToastLayout.ShowToast(toast,
                                Constraint.RelativeToParent(p => { return (this.Width-toast.Width)/2; }),
                                Constraint.RelativeToParent(p => { return (this.Height-toast.Height)/2 + (Device.OnPlatform<int>(0,20,0));}));
                        return;
                    }
                    // The Clicked EventArgs are passed through as the command parameter.
                    vm.TestCommand.Execute(e);
                }
                else
                {
                    enrollment_num_entry.Unfocus();
                    // In enrollment mode, an empty or null enrollment number stops the test with
                    // its own toast.
                    if(String.IsNullOrEmpty(enrollment_num_entry.Text))
                    {
                            TextToast toast = new TextToast(MineVik.Resources.Strings.tm_azure_req_enroll_entry);
                            ToastLayout.ShowToast(toast,
                                Constraint.RelativeToParent(p => { return (this.Width-toast.Width)/2; }),
                                Constraint.RelativeToParent(p => { return (this.Height-toast.Height)/2 + (Device.OnPlatform<int>(0,20,0));}));
                                return;
                    }
                    vm.TestCommand.Execute(e);
                }
            };

            ExtendedButton clear_button = new ExtendedButton()
            { Text = MineVik.Resources.Strings.btn_clear_cache,
                HeightRequest = 30, 
                WidthRequest = 110,
                BorderRadius = Device.OnPlatform<int>(5,6,0), 
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.FromHex(MineVik.Resources.Colors.primary) 
            };
            // Clearing the cache asks for confirmation first. The command runs before the popup is
            // dismissed, and cancelling only dismisses the popup.
            clear_button.Clicked +=  (sender, e) => 
            {
                ConfirmPopup popup = new ConfirmPopup()
                    { Title = MineVik.Resources.Strings.confirm, 
                        Message = MineVik.Resources.Strings.msg_clear_cache,
                    };
                popup.Confirmed += (s, args) => 
                {
                    vm.ClearCacheCommand.Execute(e);
                    PopupLayout.DismissLayout();
                };

                popup.Cancelled += (s, args) => 
                {
                    PopupLayout.DismissLayout(); 
                };
                PopupLayout.ShowPopup(popup); 
            };
            StackLayout stacklayout = new StackLayout(){HorizontalOptions = LayoutOptions.Center, Spacing = 20, Orientation = StackOrientation.Horizontal,Children = {test_button, clear_button}};

            Label activation_num_header = new Label()
            { 
                Text = MineVik.Resources.Strings.entry_header_activation_num,
                FontSize = 18,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Fill,
            };

            Label activation_key_label = new Label()
            { 
                FontSize = 18,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            // The activation key is shown read-only through a default-mode binding; no control on
            // this page edits it.
            activation_key_label.SetBinding(Label.TextProperty,"ActivationKey");

            StackLayout activation_num = new StackLayout(){Spacing = 20, Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand,Children = {activation_num_header,activation_key_label}};

            ExtendedButton reactivate_button = new ExtendedButton()
            { Text = "Reactivate",
                HeightRequest = 30, 
                WidthRequest = 80,
                BorderRadius = Device.OnPlatform<int>(5,6,0), 
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.Center,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.FromHex(MineVik.Resources.Colors.primary) 
            };
            reactivate_button.SetBinding(VisualElement.IsVisibleProperty,"ReactivateVisible");


            // Unlike clear cache, this handler dismisses the popup before calling
            // ReactivateServer, a method called directly rather than through a command.
            reactivate_button.Clicked +=  (sender, e) => 
            { 
                ConfirmPopup popup = new ConfirmPopup()
                    { Title = MineVik.Resources.Strings.confirm,
                        Message = "Are you sure you want to reactivate this server?",
                    };
                popup.Confirmed += (s, args) => 
                {
                    PopupLayout.DismissLayout();
                    vm.ReactivateServer();
                };

                popup.Cancelled += (s, args) => 
                {
                    PopupLayout.DismissLayout(); 
                };
                PopupLayout.ShowPopup(popup); 
            };

            ExtendedButton delete_button = new ExtendedButton()
            { Text = MineVik.Resources.Strings.btn_delete,
                HeightRequest = 30, 
                WidthRequest = 80,
                BorderRadius = Device.OnPlatform<int>(5,6,0), 
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.FromHex(MineVik.Resources.Colors.primary) 
            };
            delete_button.SetBinding(VisualElement.IsVisibleProperty,"DeleteVisible");
            delete_button.Clicked +=  (sender, e) => 
            { 
                // The confirmation text comes from vm.ConfirmDeleteMessage, so the view model
                // chooses the wording for the current server.
                ConfirmPopup popup = new ConfirmPopup()
                    { Title = MineVik.Resources.Strings.confirm,
                        Message = vm.ConfirmDeleteMessage,
                    };
                popup.Confirmed += (s, args) => 
                {
                    // Both branches run DeleteCommand. When DeleteCurrentServer returns true, the
                    // app goes to its start page, and the popup is neither dismissed nor Deleted
                    // raised here. When it returns false, the popup is dismissed and Deleted is
                    // raised for the page's owner.
                    if(vm.DeleteCurrentServer() == true)
                    {
                        vm.DeleteCommand.Execute(e);
                        App.Current.ShowStartPage();
                    }
                    else
                    {
                        vm.DeleteCommand.Execute(e);
                        PopupLayout.DismissLayout();
                        OnDeleted();
                    }
                };

                popup.Cancelled += (s, args) => 
                {
                    PopupLayout.DismissLayout(); 
                };
                PopupLayout.ShowPopup(popup); 
            };

            ExtendedButton okay_button = new ExtendedButton()
            { Text = MineVik.Resources.Strings.btn_okay,
                HeightRequest = 30, 
                WidthRequest = 80,
                BorderRadius = Device.OnPlatform<int>(5,6,0), 
                TextColor = Color.White, 
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.FromHex(MineVik.Resources.Colors.primary) 
            };
            // Saving is stricter than testing, because the server name is required too. For
            // example, in direct mode name "" with address "host" and port "80" shows the
            // all-entries toast and does not save.
            okay_button.Clicked += (sender, e) => { 

            server_name_entry.Unfocus();

                if(vm.ServerOptionsVisible)
                {
                    server_port_entry.Unfocus();
                    server_address_entry.Unfocus();
                    if(String.IsNullOrEmpty(server_name_entry.Text) || String.IsNullOrEmpty(server_port_entry.Text) || String.IsNullOrEmpty(server_address_entry.Text))
                    {
                            TextToast toast = new TextToast(MineVik.Resources.Strings.tm_direct_req_all_entries);
                            ToastLayout.ShowToast(toast,
                                Constraint.RelativeToParent(p => { return (this.Width-toast.Width)/2; }),
                                Constraint.RelativeToParent(p => { return (this.Height-toast.Height)/2 + (Device.OnPlatform<int>(0,20,0));}));
                        return;
                    }
                    // Page subscribers get the Saved event only if the view model raises its own
                    // Saved after this command.
                    vm.SaveCommand.Execute(e);
                }
                else
                {
                    enrollment_num_entry.Unfocus();
                    if(String.IsNullOrEmpty(server_name_entry.Text) || String.IsNullOrEmpty(enrollment_num_entry.Text))
                    {
                            TextToast toast = new TextToast(MineVik.Resources.Strings.tm_azure_req_all_entries);
                            ToastLayout.ShowToast(toast,
                                Constraint.RelativeToParent(p => { return (this.Width-toast.Width)/2; }),
                                Constraint.RelativeToParent(p => { return (this.Height-toast.Height)/2 + (Device.OnPlatform<int>(0,20,0));}));
                        return;
                    }
                              
                    // Enrollment mode saves with only the name and enrollment number filled; the
                    // address and port are not checked on this branch.
                    vm.SaveCommand.Execute(e);
                }
            };

            cancel_btn = new ExtendedButton() { Text = MineVik.Resources.Strings.btn_cancel,
                HeightRequest = 30, 
                WidthRequest = 80,
                BorderRadius = Device.OnPlatform<int>(5,6,0),  
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.FromHex(MineVik.Resources.Colors.primary) 
            };
            cancel_btn.Clicked += (sender, e) => 
            {
                // Cancelling only raises Cancelled; closing the page is left to whoever
                // subscribes.
                OnCancel();
            };

            // The action row aligns to the right in order delete, okay, cancel. Delete hides
            // itself when DeleteVisible is false.
            StackLayout fab_stackl = new StackLayout(){Padding = new Thickness(0,30,0,0),Spacing = 15, Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.EndAndExpand,Children = {delete_button,okay_button,cancel_btn}};

            // These sections are stacked top to bottom inside the card. Each section with a
            // visibility binding collapses out of the stack when it is hidden.
            StackLayout main_stackl = new StackLayout(){Padding = new Thickness(20),Spacing = 15, Children = {server_settings,connection_type_layout, direct_server, azure_grid, stacklayout, activation_num,reactivate_button, fab_stackl}};

            Card card = new Card(){ CornerRadius = 0, IsClippedToBounds = true, Content = main_stackl };

            // OnPlatform gives a top padding of 25 on iOS, 5 on Android and 0 elsewhere; the other
            // sides are fixed.
            StackLayout master_layout = new StackLayout(){Padding = new Thickness(10,Device.OnPlatform<int>(25,5,0),10,30),Children = {card}};

            // A ScrollView wraps the card so the whole form can still be reached when it is taller
            // than the page.
            Content = new ScrollView{ Content = master_layout };
        }

        /// <summary>
        /// Passing true hides cancel, and through OnBackButtonPressed it also stops the hardware
        /// back button from leaving the page.
        /// </summary>
        public void DisableCancel(bool dis)
        {
            cancel_btn.IsVisible = !dis;
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled. While cancel is hidden the page
            // stays open, and no Cancelled event is raised.
            if (!cancel_btn.IsVisible) return true;
            return base.OnBackButtonPressed();
        }

        protected virtual void OnSaved(object server)
        { 
            // The null check skips raising when there are no subscribers; the same pattern is used
            // for Edited, Cancelled and Deleted.
            if(Saved != null)
                Saved(this, new ContentEventArgs { Content = server });
        }

        protected virtual void OnEdited()
        {
            if(Edited != null)
                Edited(this, EventArgs.Empty);
        }

        protected virtual void OnCancel()
        {
            if(Cancelled != null)
                Cancelled(this, EventArgs.Empty);
        }

        protected virtual void OnDeleted()
        {
            if(Deleted != null)
                Deleted(this, EventArgs.Empty);
        }
    }
}
