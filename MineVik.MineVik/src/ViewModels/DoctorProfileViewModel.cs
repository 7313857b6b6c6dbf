using System;
using System.Threading.Tasks;

namespace MineVik.MineVik.ViewModels
{
    using Xamarin.Forms;
    using System.ComponentModel;
    using System.Collections.Generic;
    using global::MineVik.DataModel;
    using global::MineVik.DataModel.Core;
    using global::MineVik.DataModel.Doctors;
    using global::MineVik.Data.Core.Ocean;
    using global::MineVik.Data.Doctors;
    using global::MineVik.DataModel.Core.Doctors;
    using System.Linq;
    using global::MineVik.MobileShared.Models;
    using global::MineVik.DataModel.Entities;
    using global::MineVik.Utility;
    using global::MineVik.Data.Ocean;
    using System.Text.RegularExpressions;
    /// <summary>
    /// The View Model to Work with Doctor Profile View.
    /// </summary>
    public class DoctorProfileViewModel : BaseProfileViewModel
    {
        #region Private Variables
        private Doctor _doctor;
        private List<IStatisticItem> _statistic_items;
        private string start_last_months, start_all_time, payments, charges, unbilled_contracts, unbilled_benefits, patient_total_due, insurance_total_due, unstarted_treatment;

        private string practice_name, spouse_name, doctor_notes;
        private bool _statistic_license, _documents_license, _more_doctor_info, _show_practice_name, _show_spouse_name, _show_doctor_notes;
        private bool doc_prof_enhance;
        #endregion

        #region Public Accessors

        /// <summary>
        /// Determing if user has doctor history and other notes for corresponding doctor
        /// </summary>
        public bool DocProfileEnhancements
        {
            get { return doc_prof_enhance; }
            protected set
            {
                if (doc_prof_enhance != value)
                {
                    doc_prof_enhance = value;
                    OnPropertyChanged("DocProfileEnhancements");
                }
            }
        }
        /// <summary>
        /// Checks if the feature is accessible
        /// </summary>
        public bool StatisticLicense
        {
            get { return _statistic_license; }
            protected set
            {
                if (_statistic_license != value)
                {
                    _statistic_license = value;
                    OnPropertyChanged("StatisticLicense");
                }
            }
        }

        /// <summary>
        /// Checks if the feature is accessible
        /// </summary>
        public bool DocumentsLicense
        {
            get { return _documents_license; }
            protected set
            {
                if (_documents_license != value)
                {
                    _documents_license = value;
                    OnPropertyChanged("DocumentsLicense");
                }
            }
        }

        /// <summary>
        /// Get Start Last 12 Months of the Doctor
        /// </summary>
        public string StartLastMonths
        {
            get { return start_last_months; }
            protected set
            {
                if (start_last_months != value)
                {
                    start_last_months = value;
                    OnPropertyChanged("StartLastMonths");
                }
            }
        }

        /// <summary>
        /// Get Start All Time of the Doctor
        /// </summary>
        public string StartAllTime
        {
            get { return start_all_time; }
            protected set
            {
                if (start_all_time != value)
                {
                    start_all_time = value;
                    OnPropertyChanged("StartAllTime");
                }
            }
        }

        /// <summary>
        /// Get Payments of the Doctor
        /// </summary>
        public string Payments
        {
            get { return payments; }
            protected set
            {
                if (payments != value)
                {
                    payments = value;
                    OnPropertyChanged("Payments");
                }
            }
        }

        /// <summary>
        /// Get Charges of the Doctor
        /// </summary>
        public string Charges
        {
            get { return charges; }
            protected set
            {
                if (charges != value)
                {
                    charges = value;
                    OnPropertyChanged("Charges");
                }
            }
        }

        /// <summary>
        /// Get Unbilled Contracts of the Doctor
        /// </summary>
        public string UnbilledContracts
        {
            get { return unbilled_contracts; }
            protected set
            {
                if (unbilled_contracts != value)
                {
                    unbilled_contracts = value;
                    OnPropertyChanged("UnbilledContracts");
                }
            }
        }

        /// <summary>
        /// Get Unbilled Benefits of the Doctor
        /// </summary>
        public string UnbilledBenefits
        {
            get { return unbilled_benefits; }
            protected set
            {
                if (unbilled_benefits != value)
                {
                    unbilled_benefits = value;
                    OnPropertyChanged("UnbilledBenefits");
                }
            }
        }

        /// <summary>
        /// Get Patient Total Due of the Doctor
        /// </summary>
        public string PatientTotal
        {
            get { return patient_total_due; }
            protected set
            {
                if (patient_total_due != value)
                {
                    patient_total_due = value;
                    OnPropertyChanged("PatientTotal");
                }
            }
        }

        /// <summary>
        /// Get Insurance Total Due of the Doctor
        /// </summary>
        public string InsuranceTotal
        {
            get { return insurance_total_due; }
            protected set
            {
                if (insurance_total_due != value)
                {
                    insurance_total_due = value;
                    OnPropertyChanged("InsuranceTotal");
                }
            }
        }

        /// <summary>
        /// Get Unstarted Treatment of the Doctor
        /// </summary>
        public string UnstartedTreatment
        {
            get { return unstarted_treatment; }
            protected set
            {
                if (unstarted_treatment != value)
                {
                    unstarted_treatment = value;
                    OnPropertyChanged("UnstartedTreatment");
                }
            }
        }

        /// <summary>
        /// Gets whether to show the section with more information about the doctor
        /// </summary>
        public bool ShowMoreDoctorInfo
        {
            get { return _more_doctor_info; }
            protected set
            {
                if (_more_doctor_info != value)
                {
                    _more_doctor_info = value;
                    OnPropertyChanged("ShowMoreDoctorInfo");
                }
            }
        }

        #region Doctor Enhanced Profile
        /// <summary>
        /// Gets the Practice name from the Doctor
        /// </summary>
        public string PracticeName
        {
            get { return practice_name; }
            protected set
            {
                if (practice_name != value)
                {
                    practice_name = value;
                    OnPropertyChanged("PracticeName");
                }
            }
        }
        /// <summary>
        /// Gets the Spouse Name of the Doctor
        /// </summary>
        public string SpouseName
        {
            get { return spouse_name; }
            protected set
            {
                if (spouse_name != value)
                {
                    spouse_name = value;
                    OnPropertyChanged("SpouseName");
                }
            }
        }

        /// <summary>
        /// Gets the Doctor's Notes
        /// </summary>
        public string Notes
        {
            get { return doctor_notes; }
            protected set
            {
                if (doctor_notes != value)
                {
                    doctor_notes = value;
                    OnPropertyChanged("Notes");
                }
            }
        }
        /// <summary>
        /// Gets or sets whether to show Practice Name or not
        /// </summary>
        public bool ShowPracticeName
        {
            get { return _show_practice_name; }
            protected set
            {
                if (_show_practice_name != value)
                {
                    _show_practice_name = value;
                    OnPropertyChanged("ShowPracticeName");
                }
            }
        }
        /// <summary>
        /// Gets or sets whether to show Spouse Name or not
        /// </summary>
        public bool ShowSpouseName
        {
            get { return _show_spouse_name; }
            protected set
            {
                if (_show_spouse_name != value)
                {
                    _show_spouse_name = value;
                    OnPropertyChanged("ShowSpouseName");
                }
            }
        }
        /// <summary>
        /// Gets or sets whether to show Notes about the doctor or not
        /// </summary>
        public bool ShowDoctorNotes
        {
            get { return _show_doctor_notes; }
            protected set
            {
                if (_show_doctor_notes != value)
                {
                    _show_doctor_notes = value;
                    OnPropertyChanged("ShowDoctorNotes");
                }
            }
        }

        #endregion

        #endregion
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="list">List with profiles</param>
        /// <param name="index">current index</param>
        public DoctorProfileViewModel(List<EntityListItem> list, int index)
        {
            ProfileList = list;
            ListIndex = index;

            // _current_profile must be taken from the list before RefreshProfile runs, because
            // RefreshProfile reads its name and ID.
            _current_profile = ProfileList[ListIndex];

            //pass current profile to initialize master'ish part of the profile 
            RefreshProfile();

            // The license flags are set after RefreshProfile, so they are still at their defaults
            // while the first load is being started.
            StatisticLicense = Program.FeatureSupported(enumAppFeature.Financials);
            DocumentsLicense = Program.FeatureSupported(enumAppFeature.DMBase);
            DocProfileEnhancements = Program.FeatureSupported(enumAppFeature.DoctorHistoryContactsExtraInfo);
        }
        /// <summary>
        /// Updates infomation for the UI
        /// </summary>
        protected override void RefreshProfile()
        {
            base.RefreshProfile();

            ProfileMugshot.Name = _current_profile.Name;
            EntityID = _current_profile.ID;
            EntityType = enumEntityType.Doctors;

            var fc = Program.GetOceanCache();
            // The key joins "ShowPullDown", the entity type name and the last authenticated user.
            // The hint is therefore remembered per user for all doctor profiles together, not per
            // doctor.
            ShowedPullDown = fc.GetEncryptedTempData<bool>(global::MineVik.Data.Core.FileCache.CacheScope.Server, "ShowPullDown" + enumEntityType.Doctors.ToString() + Program.GetActiveServer().LastUserAuthenticated);
            FindEntity();
            OnProfileRefreshed();
        }

        /// <summary>
        /// Executes some actions when the UI is ready
        /// </summary>
        public override void FindEntity()
        {
            IsContentBusy = true;
            ContentIndicatorMessage = Resources.Strings.ai_loading;

            // Every bound field is set to a single space before loading, so values from the
            // previously shown profile don't stay on screen while the new data arrives.
            ProfileMugshot.Birthday =
           ProfileMugshot.Age =
           Email =
           Address =
           StartLastMonths =
           StartAllTime =
           Payments =
           Charges =
           UnbilledContracts =
           UnbilledBenefits =
           PatientTotal =
           InsuranceTotal =
           UnstartedTreatment =" ";

            // Loading is a chain: the doctor arrives first, then the statistics are requested, and
            // only then is PopulateData run.
            DataFactory.GetDoctorAsync(Program.GetOcean(), EntityID, EntityLoaded);

            base.FindEntity();
        }

        #region Callback Methods
        private void EntityLoaded(IOceanAsyncResult<IDoctor> ar)
        {
            try
            {
                // The "as" cast gives null if the result isn't a Doctor. PopulateData then skips
                // everything and the busy indicator stays on.
                _doctor = ar.Result as Doctor;

                // Statistics are requested only after the doctor has arrived, so both are
                // available when PopulateData runs.
                DataFactory.GetDoctorStatisticsAsync(Program.GetOcean(), EntityID, LoadCallback);
            }
            catch (Exception e)
            {
                Utility.ExceptionHandler.HandleException(e, true);
            }
        }

        private void LoadCallback(IOceanAsyncResult<List<IStatisticItem>> ar)
        {
            try
            {
                //Storing the resulting data
                if (ar != null && ar.Result != null)
                {
                    // The new statistics list replaces the earlier one.
                    _statistic_items = ar.Result;
                }
                else
                {
                    _statistic_items = null;
                }

                // PopulateData is called from the data callback, not the UI thread.
                PopulateData(); //ok to show now
            }
            catch (Exception e)
            {
                Utility.ExceptionHandler.HandleException(e, true);
            }
        }
        #endregion

        /// <summary>
        /// Updates Data for the UI View
        /// </summary>
        protected override void PopulateData()
        {
            // Both the doctor and the statistics are required. Without either, nothing is
            // populated and IsContentBusy stays true.
            if (_doctor != null && _statistic_items != null)
            {
                //Assigning values to the visual bindings
                if (!NullHelpers.IsNullDate(_doctor.BirthDate))
                {
                    ProfileMugshot.Birthday = _doctor.BirthDate.ToString(App.Locale.DateTimeFormat.ShortDatePattern);
                    ProfileMugshot.Age = ProfileMugshotViewModel.CalculateAge(_doctor.BirthDate, DateTime.Today);
                }

                if (!NullHelpers.IsNullString(_doctor.Called))
                {
                    // IndexName is split on a comma as "Last,First". For example "Smith, John"
                    // with Called "Jack" gives " John (Jack) Smith", keeping the space that
                    // followed the comma. Without a comma the name is left as it is.
                    var splitname = _doctor.IndexName.Split(',');
                    if (splitname.Length > 1)
                        ProfileMugshot.Name = splitname[1] + " (" + _doctor.Called + ") " + splitname[0];
                }


                Email = _doctor.DefaultEmail;
                // The address is built as two lines, for example "1 Main St\nSpringfield, IL
                // 62701".
                Address = _doctor.Address.Street + "\n" + _doctor.Address.City + ", " + _doctor.Address.State + " " + _doctor.Address.PostalCode;

                // The drawer address entry is shown only when EmptyAddress says the address has
                // content.
                ShowAddressInDrawer = ! EmptyAddress(_doctor.Address);

                // Email entry is dimmed to half opacity and disabled when there is no address to
                // write to.
                if (!NullHelpers.IsNullString(Email))
                {
                    EmailOpacity = 1.0;
                    ShowEmailInDrawer = EmailEnabled = true;
                }
                else
                {
                    EmailOpacity = .5;
                    ShowEmailInDrawer = EmailEnabled = false;
                }

                // Binding the data from List<IStatisticItem> to the Text Model
                StartLastMonths = _statistic_items.FirstOrDefault(item => item.Description == "TX Starts Last 12 Months").Value.ToString("C"); ;
                // Each figure is found by its exact Description text, so renaming a statistic on
                // the data side changes the lookup. "C" formats with the current culture's
                // currency, for example 1234.5 gives "$1,234.50" under en-US.
                StartAllTime = _statistic_items.FirstOrDefault(item => item.Description == "TX Starts All Time").Value.ToString("C");
                Payments = _statistic_items.FirstOrDefault(item => item.Description == "Payments").Value.ToString("C");
                Charges = _statistic_items.FirstOrDefault(item => item.Description == "Charges").Value.ToString("C");
                UnbilledContracts = _statistic_items.FirstOrDefault(item => item.Description == "Unbilled Contracts").Value.ToString("C");
                UnbilledBenefits = _statistic_items.FirstOrDefault(item => item.Description == "Unbilled Benefits").Value.ToString("C");
                PatientTotal = _statistic_items.FirstOrDefault(item => item.Description == "Patient Total Due").Value.ToString("C");
                InsuranceTotal = _statistic_items.FirstOrDefault(item => item.Description == "Ins Total Due").Value.ToString("C");
                UnstartedTreatment = _statistic_items.FirstOrDefault(item => item.Description == "Unstarted Treatments").Value.ToString("C");


                // The show flags follow this load. A field that is empty on this load hides
                // its section.
                if (!NullHelpers.IsNullString(_doctor.PracticeName))
                {
                    PracticeName = _doctor.PracticeName;
                    ShowPracticeName = true;
                }
                else
                {
                    PracticeName = null;
                    ShowPracticeName = false;
                }
                // The website must pass the validity pattern before a scheme is added to it.
                if (!NullHelpers.IsNullString(_doctor.Website) && CheckUrlValidity(_doctor.Website))
                {

                    Website = CheckUrl(_doctor.Website);
                    ShowWebsiteInDrawer = true;
                }
                else
                {
                    Website = null;
                    ShowWebsiteInDrawer = false;
                }
                if (!NullHelpers.IsNullString(_doctor.Spouse))
                {
                    SpouseName = _doctor.Spouse;
                    ShowSpouseName = true;
                }
                else
                {
                    SpouseName = null;
                    ShowSpouseName = false;
                }
                if (!NullHelpers.IsNullString(_doctor.Notes))
                {
                    Notes = _doctor.Notes;
                    ShowDoctorNotes = true;
                }
                else
                {
                    Notes = null;
                    ShowDoctorNotes = false;
                }

                // The extra-info section is visible when at least one of practice, spouse or notes
                // has content.
                ShowMoreDoctorInfo = ShowPracticeName || ShowSpouseName || ShowDoctorNotes;

                // Phone numbers are handed to the view once the content is ready.
                OnAddNumbers(_numbers);

                IsContentBusy = false;

                // The pull-down hint is shown only until the flag has been stored for this user.
                if (!@ShowedPullDown)
                {
                    this.OnAutoPullDown();
                    // This runs off the UI thread. The panel stays down for one second, then is
                    // pulled back up, and only then is the flag persisted. Leaving the page within
                    // that second means the hint is shown again next time.
                    Task.Run(async () =>
                    {
                        await Task.Delay(1000);
                        OnAutoPullUp();
                        var fc = Program.GetOceanCache();
                        fc.SetEncryptedTempData<bool>(global::MineVik.Data.Core.FileCache.CacheScope.Server, "ShowPullDown" + enumEntityType.Doctors.ToString() + Program.GetActiveServer().LastUserAuthenticated, true);

                    });
                }
            }
        }

        #region Abstract Method overrides
        /// <summary>
        /// Gets the doctor
        /// </summary>
        /// <returns></returns>
        protected override global::MineVik.DataModel.Core.Entities.IEntity GetEntity()
        {
            return _doctor;
        }

        /// <summary>
        /// Gets the entityType
        /// </summary>
        /// <returns></returns>
        protected override DataModel.Core.enumEntityType GetEntityType()
        {
            return enumEntityType.Doctors;
        }

        /// <summary>
        /// Shows the Image for the EntityType Doctor
        /// </summary>
        /// <returns></returns>
        protected override ImageSource GetDefaultImagePlaceHolder()
        {
            return ImageSource.FromFile("profile_default.png");
        }
        #endregion

        // Check and format URL for Doctor and Non Patient Profile
        private string CheckUrl(string url)
        {           
           // if input does not begin with http:// or https://, add http://
            Regex www = new Regex("^(http|https)://", RegexOptions.IgnoreCase);
            if (0 == www.Matches(url).Count)
                url = "http://" + url;

            return url;
        }
        
        //Check URL Validity for Doctor and Non Patient Profile
        private bool CheckUrlValidity(string url)
        {  
            // Null or empty input is never a valid URL.
            if (NullHelpers.IsNullString(url))
            {
                return false;
            }
            else
            {
                // The scheme is optional, but the host needs at least one dot followed by more
                // characters. "example.com/a" matches; "localhost" does not.
                Regex rx = new Regex(@"^(?:http(s)?:\/\/)?[\w.-]+(?:\.[\w\.-]+)+[\w\-\._~:/?#[\]@!\$&'\(\)\*\+,;=.]+$", RegexOptions.IgnoreCase);
                if (rx.Matches(url).Count > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            } 
        }
    }
}
