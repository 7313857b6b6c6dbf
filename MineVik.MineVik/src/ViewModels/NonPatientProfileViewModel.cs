/*
 * Shows the profile of a person who is not a patient: it loads the person and their relationships
 * asynchronously, then fills the shared profile bindings and a relationship list with
 * background-loaded thumbnails. The constructor picks the current entry from the profile list and
 * calls RefreshProfile, which sets the ID and entity type, reads a per-user pull-down hint flag
 * and calls FindEntity to start both loads. The relationship callback refills the bound list on
 * the main thread. OnAppearing starts the thumbnail loader and OnDisappearing cancels it.
 * PopulateData reads the loaded person without a null check, so the person callback must have
 * stored it first.
 */
using MineVik.Utility;
using System;
using Xamarin.Forms;
using MineVik.MobileShared.Models;
using System.Collections.Generic;
using MineVik.DataModel;
using MineVik.DataModel.Core;
using MineVik.DataModel.Persons;
using MineVik.Data.Core.Ocean;
using MineVik.Data.Persons;
using MineVik.DataModel.Entities;
using MineVik.Data.Entities;
using MineVik.DataModel.Core.Entities;
using System.Linq;
using System.Threading.Tasks;
using MineVik.Data.Ocean;

namespace MineVik.MineVik.ViewModels
{
    public class NonPatientProfileViewModel : BaseProfileViewModel
    {
        #region Private variables
        /// <summary>
        /// Stays null until EntityLoadedCallback runs. It is also null when the result is not a
        /// Person, because the cast uses "as".
        /// </summary>
        private Person _non_patient;

        #endregion

        #region Public Accessors

        /// <summary>
        /// The list of relations that this NonPatient has
        /// </summary>
        public List<EntityListItem> RelsEntityList { get; protected set; }

        #endregion

        #region Public Accessors

        private ObservableRangeCollection<Relationship> items_source;

        /// <summary>
        /// The relationship rows bound to the view. The constructor creates the collection once and
        /// later loads clear and refill that same instance, so the change notice fires only when a
        /// different instance is assigned.
        /// </summary>
        public ObservableRangeCollection<Relationship> ItemsSource
        {
            get { return items_source; }
            protected set
            {
                if (items_source != value)
                {
                    items_source = value;
                    OnPropertyChanged("ItemsSource");
                }
            }
        }

        #endregion

        /// <summary>
        /// Shared by OnAppearing, PopulateData and OnDisappearing: Run is given ItemsSource and
        /// Cancel stops it when the page goes away.
        /// </summary>
        private ProfileThumbnailLoader _prof_img_loader = new ProfileThumbnailLoader();
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="list">List with profiles</param>
        /// <param name="index">current index</param>
        public NonPatientProfileViewModel(List<EntityListItem> list, int index)
        {
            ProfileList = list;
            ListIndex = index;
            // Must be set before RefreshProfile, which reads Name and ID from it. An index outside
            // the list throws here.
            _current_profile = ProfileList[ListIndex];
            // Both collections are created before RefreshProfile, because FindEntity starts the
            // relationship load, whose callback clears RelsEntityList and fills ItemsSource.
            RelsEntityList = new List<EntityListItem>();
            ItemsSource = new ObservableRangeCollection<Relationship>();

            //pass current profile to initialize master part of the profile 
            RefreshProfile();
        }
        /// <summary>
        /// Action that occurs for entity, manages predefined actions
        /// </summary>
        public override void FindEntity()
        {
            IsContentBusy = true;
            ContentIndicatorMessage = Resources.Strings.ai_loading;

            // A single space clears the values left by a previously shown profile while the new
            // one loads.
            ProfileMugshot.Birthday =
            ProfileMugshot.Age =
            Email =
            Address = " ";

            // The person load and the relationship load start back to back and run independently,
            // so their callbacks may arrive in either order.
            global::MineVik.Data.Persons.DataFactory.GetPersonAsync(Program.GetOcean(), EntityID, EntityLoadedCallback);
            global::MineVik.Data.Entities.DataFactory.GetEntityRelationshipsAsync(Program.GetOcean(), EntityID, enumEntityType.Person, LoadRelationshipsCallback);


            base.FindEntity();
        }

        /// <summary>
        /// Updates infomation for the UI
        /// </summary>
        protected override void RefreshProfile()
        {
            base.RefreshProfile();

            ProfileMugshot.Name = _current_profile.Name;
            EntityID = _current_profile.ID;
            EntityType = enumEntityType.Person;
            var fc = Program.GetOceanCache();
            // The key joins "ShowPullDown", the NonPatient type name and the last authenticated
            // user, stored in server scope, so the hint is shown once per user per server.
            // PopulateData writes true under the same key.
            ShowedPullDown = fc.GetEncryptedTempData<bool>(global::MineVik.Data.Core.FileCache.CacheScope.Server, "ShowPullDown" + enumEntityType.NonPatient.ToString() + Program.GetActiveServer().LastUserAuthenticated);
            FindEntity();
            OnProfileRefreshed();
        }

        #region Methods for the page lifecycle

        /// <summary>
        /// references when the page appears
        /// </summary>
        public void OnAppearing()
        {
            // Restarts thumbnail loading for the current relationship rows each time the page is
            // shown.
            RefreshProfileImages();
        }

        /// <summary>
        /// references when the page disappears
        /// </summary>
        public void OnDisappearing()
        {
            // Stops any thumbnail loading still running when the page is hidden.
            _prof_img_loader.Cancel();
        }

        #endregion

        #region   Abstract Methods overrides

        /// <summary>
        /// Shows the Image Depending the EntityType, in this case it is NonPatient
        /// </summary>
        /// <returns></returns>
        protected override ImageSource GetDefaultImagePlaceHolder()
        {
            return ImageSource.FromFile("profile_default.png");
        }

        /// <summary>
        /// Gets the Entity
        /// </summary>
        /// <returns></returns>
        protected override DataModel.Core.Entities.IEntity GetEntity()
        {
            return _non_patient;
        }

        /// <summary>
        /// Gets the EntityType
        /// </summary>
        /// <returns></returns>
        protected override DataModel.Core.enumEntityType GetEntityType()
        {
            return enumEntityType.Person;
        }

        #endregion
        #region Callback Methods
        private void EntityLoadedCallback(IOceanAsyncResult<global::MineVik.DataModel.Core.Persons.IPerson> ar)
        {
            try
            {
                _non_patient = ar.Result as Person;
            }
            catch (Exception e)
            {
                Utility.ExceptionHandler.HandleException(e, true);
            }
        }

        private void LoadRelationshipsCallback(IOceanAsyncResult<List<IRelationship>> ar)
        {
            try
            {
                // The list is cleared before the result is checked. A null result therefore leaves
                // RelsEntityList empty while ItemsSource keeps its earlier rows.
                this.RelsEntityList.Clear();
                if (ar != null && ar.Result != null)
                {
                    var tmp_items_source = new List<Relationship>();
                    foreach (var item in ar.Result)
                    {
                        // Only an empty description is replaced, and it is replaced with the
                        // localized name of the related entity type. Types not listed keep their
                        // empty description.
                        if (String.IsNullOrEmpty(item.Description))
                        {
                            switch (item.EntityType)
                            {
                                case enumEntityType.Patient:
                                    item.Description = Resources.Strings.et_patient;
                                    break;
                                case enumEntityType.BillingParty:
                                    item.Description = Resources.Strings.et_billing_party;
                                    break;
                                case enumEntityType.Doctors:
                                    item.Description = Resources.Strings.et_doctor;
                                    break;
                                case enumEntityType.Employee:
                                    item.Description = Resources.Strings.et_employee;
                                    break;
                                case enumEntityType.Person:
                                    item.Description = Resources.Strings.et_person;
                                    break;

                                default:
                                    break;
                            }
                        }
                        // RelsEntityList holds the ID and name of each relationship, in the same
                        // order as the rows added to ItemsSource.
                        RelsEntityList.Add(new EntityListItem { ID = item.EntityID, Name = item.Name });
                        tmp_items_source.Add((Relationship)item); //This cast works fine, do not alter this line!
                    }


                    // The rows are gathered in a temporary list first, so the bound collection
                    // changes only on the main thread, through one Clear and one AddRange.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ItemsSource.Clear();
                        ItemsSource.AddRange(tmp_items_source);
                    });

                }
            }
            catch (Exception e)
            {
                Utility.ExceptionHandler.HandleException(e, true);
            }
        }

        /// <summary>
        /// Refreshes the Profile Images for RelationShips
        /// </summary>
        private void RefreshProfileImages()
        {
            _prof_img_loader.Run(ItemsSource);

        }
        #endregion

        /// <summary>
        /// Populates the Data that has been found from DB
        /// </summary>
        protected override void PopulateData()
        {
            // The birthday and age are set only for a real date. Otherwise the placeholder space
            // set by FindEntity stays.
            if (!NullHelpers.IsNullDate(_non_patient.BirthDate))
            {
                ProfileMugshot.Birthday = _non_patient.BirthDate.ToString(App.Locale.DateTimeFormat.ShortDatePattern);
                ProfileMugshot.Age = ProfileMugshotViewModel.CalculateAge(_non_patient.BirthDate, DateTime.Today);
            }

            if (!NullHelpers.IsNullString(_non_patient.Called))
            {
                // IndexName is split as "Last,First". For example "Doe, Jane" with Called "JJ"
                // gives " Jane (JJ) Doe". Without a comma the name is left as it is.
                var splitname= _non_patient.IndexName.Split(',');
                // IndexName is read as "Last,First". For example, "Doe, Jane" with Called "JJ"
                // gives " Jane (JJ) Doe", keeping the space after the comma.
                if (splitname.Length > 1)
                    ProfileMugshot.Name = splitname[1] + " (" + _non_patient.Called + ") " + splitname[0];
            }


            Email = _non_patient.DefaultEmail;
            // Gives "Street\nCity, State PostalCode", for example "1 Main St\nSpringfield, IL
            // 62701". Empty parts still leave the separators, so drawer visibility comes from
            // EmptyAddress instead of this text.
            Address = _non_patient.Address.Street + "\n" + _non_patient.Address.City + ", " + _non_patient.Address.State + " " + _non_patient.Address.PostalCode;

            // An email that is empty or only whitespace counts as missing: the button is shown at
            // half opacity, disabled and left out of the drawer.
            if (!string.IsNullOrWhiteSpace(Email))
            {
                EmailOpacity = 1.0;
                ShowEmailInDrawer = EmailEnabled = true;
            }
            else
            {
                EmailOpacity = .5;
                ShowEmailInDrawer = EmailEnabled = false;
            }

            ShowAddressInDrawer = ! EmptyAddress(_non_patient.Address);

            OnAddNumbers(_numbers);
            // Thumbnail loading runs again once the profile data is in place.
            RefreshProfileImages();

            IsContentBusy = false;

            // When the hint has not been shown, the panel pulls down, a background task waits one
            // second, pulls it back up and stores true under the same cache key, so later visits
            // skip the hint.
            if (!@ShowedPullDown)
            {
                this.OnAutoPullDown();
                Task.Run(async () =>
                {
                    await Task.Delay(1000);
                    OnAutoPullUp();
                    var fc = Program.GetOceanCache();
                    fc.SetEncryptedTempData<bool>(global::MineVik.Data.Core.FileCache.CacheScope.Server, "ShowPullDown" + enumEntityType.NonPatient.ToString() + Program.GetActiveServer().LastUserAuthenticated, true);

                });

            }
        }
    }
}
