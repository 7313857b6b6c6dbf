/*
 * Shows an aquarium card that lets the user pick a patient and then shows that patient's profile
 * summary with clear and edit tools. SetupLayout builds a search bar and a patient panel whose
 * visibility bindings swap on IsPatientSet, so only one shows at a time. Taps on the search bar or
 * the clear button push a patient search page, and a selection there loads the patient into the
 * view model and pops back. OnBindingContextChanged swaps the incoming AquariumPageItem for its
 * VM, so every binding and handler runs against that shared view model.
 */
using MineVik.DataModel;
using MineVik.DataModel.Settings;
using MineVik.MobileShared;
using MineVik.MobileShared.Popups;
using MineVik.MobileShared.Views;
using MineVik.DataModel.Core;
using MineVik.MineVik.Resources;
using MineVik.MineVik.ViewModels;
using Xamarin.Forms;
using ImageButton = MineVik.MobileShared.Views.ImageButton;

namespace MineVik.MineVik
{
    public class AquariumPatientCard: ContentView
    {
        BaseSearchBar patient_search;
        /// <summary>
        /// Assigned only in OnBindingContextChanged, so the tap and click handlers that use it rely
        /// on a binding context having been set before the user interacts.
        /// </summary>
        AquariumViewModel view_model;
        ProfileMugshotView vwProfileMugshot;
        /// <summary>
        /// Set from outside this class; the clear button's confirmation popup is shown through it,
        /// separate from the local StackLayout of the same name in SetupLayout.
        /// </summary>
        public PopupWrapper pop_layout { get; set; }

        public AquariumPatientCard()
        {
            this.SetupLayout();
        }

        public async void ShowPatientSearch(){

            var search_vm = new PatientSearchViewModel();
            // When the user picks a result, the patient is loaded by the entity's ID and the
            // search page is popped, returning to this card.
            search_vm.ItemSelected += (s2, e2) =>
            {
                var entity = (RecentEntity)e2.Content;
                this.view_model.LoadPatient(entity.ID);
                this.Navigation.PopAsync();
            };

            var new_patients_page =  await BaseContentPage.BuildPage<SearchPatientsPage>(search_vm);
            new_patients_page.SearchBarColor = Color.FromHex(Colors.aquarium_primary);
            await this.Navigation.PushAsyncSingle(new_patients_page);
        }

        private void SetupLayout(){

            Label lblPatientHeader = new Label()
            {
                Text = Strings.q_header_patient,
                FontSize = 18,
                FontAttributes = FontAttributes.Bold
            };

            vwProfileMugshot = new ProfileMugshotView()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Spacing = 10,
            };
            vwProfileMugshot.MugshotTapped += (sender, e) =>
            {
                // With a stack such as [Root, PatientProfilePage, this page] the count is 3 and
                // index 1 is the profile page, so it pops back to it rather than pushing a second
                // profile page.
                if (this.Navigation.NavigationStack.Count >= 3 && this.Navigation.NavigationStack[this.Navigation.NavigationStack.Count - 2].GetType() == typeof(PatientProfilePage))
                {
                    this.Navigation.PopAsync();
                }
                else
                {
                    var ents = new System.Collections.Generic.List<EntityListItem>();
                    ents.Add(new EntityListItem()
                    {
                        ID = this.view_model.Patient.ID,
                        Name = this.view_model.Patient.Name
                    });
                    // A one-item list with index 0 opens the profile of the current patient alone.
                    ProfileNavigator.NavigateToEntity(this.Navigation, ents, 0, DataModel.Core.enumEntityType.Patient);
                }
            };

            ImageButton clearButton = new ImageButton
            {
                Image = "clear.png",
                HeightRequest = 35,
                ImageDimension = 25,
                CornerRadius = 0,
                Padding = 0,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.StartAndExpand,
                ButtonColor = Color.Transparent,
            };
            clearButton.Clicked += (sender, e) =>
            {
                // In edit-shared mode, clearing first asks about the shared presentations; only a
                // confirm calls SetSharedPresentations, while both answers close the popup, clear
                // the patient and reopen the search.
                if (view_model.IsInEditSharedMode)
                {
                    var confirm_popup = new YesNoPopup();
                    confirm_popup.SetMessage(Strings.confirm_aquarium_save_patient_share);

                    confirm_popup.SelectionConfirmed += (s, args) =>
                    {
                        this.view_model.SetSharedPresentations(); 
                        this.pop_layout.EnableBackgroundGesture = true;
                        this.pop_layout.DismissLayout();
                        this.view_model.ClearPatient();
                        this.ShowPatientSearch();
                    };
                    confirm_popup.SelectionCancelled += (s, args) =>
                    {
                        this.pop_layout.EnableBackgroundGesture = true;
                        this.pop_layout.DismissLayout();
                        this.view_model.ClearPatient();
                        this.ShowPatientSearch();
                    };

                    // The background gesture is turned off while the popup is open and turned back
                    // on in both answer handlers before the popup is dismissed.
                    Device.BeginInvokeOnMainThread(() => 
                    { 
                        this.pop_layout.EnableBackgroundGesture = false;
                        this.pop_layout.ShowPopup(confirm_popup);
                    });
                }
                else
                {
                    // Outside edit-shared mode the patient is cleared and the search reopens at
                    // once, with no prompt.
                    this.view_model.ClearPatient();
                    this.ShowPatientSearch();
                }
            };

            var editButton = new ImageButton
            {
                Image = "ic_mode_edit.png",
                HeightRequest = 35,
                ImageDimension = 25,
                CornerRadius = 0,
                Padding = 0,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.EndAndExpand,
                ButtonColor = Color.Transparent,
            };

            // Resolves against the view model once OnBindingContextChanged has replaced the
            // binding context.
            editButton.SetBinding(Xamarin.Forms.View.IsVisibleProperty, "ShowEditSharedIcon");

            editButton.Clicked += (sender, e) =>
            {
                // Switching this flag is all the edit button does; the clear button reads it to
                // decide whether to prompt.
                this.view_model.IsInEditSharedMode = true;
            };
            StackLayout tools = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.End
            }; 
            tools.Children.Add(clearButton);
            tools.Children.Add(editButton);


            StackLayout slContent = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
            };

            slContent.Children.Add(vwProfileMugshot);
            slContent.Children.Add(tools);


            StackLayout patient_data = new StackLayout()
            {
                Children =
                {
                    slContent
                }
            };
            patient_data.SetBinding (StackLayout.IsVisibleProperty, "IsPatientSet");


            this.patient_search = new BaseSearchBar()
            {
                Placeholder = Strings.ph_search_patients,
                GlassType = GlassType.Shine
            };

            // TwoWay keeps the search text and the view model's PatientName in step in both
            // directions.
            this.patient_search.SetBinding(BaseSearchBar.TextProperty, "PatientName", BindingMode.TwoWay);
            // The inverse converter shows the search bar only while no patient is set, the mirror
            // of patient_data's binding.
            this.patient_search.SetBinding(StackLayout.IsVisibleProperty, 
                    new Binding("IsPatientSet" , BindingMode.OneWay, 
                        new InverseBooleanConverter(),
                        true
                    )
            );


            // Focusing the search bar opens the full search page instead of searching in place.
            this.patient_search.Focused += (s, e) =>
            {
                this.ShowPatientSearch();
            };

            this.patient_search.Cleared += (sender, e) =>
            {
                this.view_model.ClearPatient();
            };

            StackLayout pop_layout = new StackLayout();
            // Device.OnPlatform picks the bottom padding per platform: 10 on iOS, 15 on Android, 0
            // on Windows Phone.
            pop_layout.Padding = new Thickness(15, 10, 15, Device.OnPlatform<int>(10, 15, 0));
            pop_layout.Spacing = 0;
            pop_layout.Children.Add(this.patient_search);
            pop_layout.Children.Add(patient_data);

            ContentView card_content = new Card()
            {
                CornerRadius = 0,
                Content = pop_layout
            };

            this.Content = card_content;
        }

        protected override void OnBindingContextChanged ()
        {
            base.OnBindingContextChanged ();
            // Assigning the view model below raises this method again; at that point
            // BindingContext equals view_model, so the check stops the change from repeating.
            if (this.BindingContext != null && this.BindingContext != this.view_model) {
                this.view_model = (this.BindingContext as AquariumPageItem).VM;
                this.BindingContext = this.view_model;
            }
        }
    }
}
