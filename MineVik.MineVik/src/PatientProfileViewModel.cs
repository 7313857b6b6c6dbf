/*
 * Backs the patient profile screen: it takes the current entry of the profile list, loads that
 * patient asynchronously, and exposes the patient's details, status colors, specialty tabs and
 * feature-license flags as properties that raise change notifications. RefreshProfile sets the
 * entity ID and calls FindEntity, which blanks the displayed fields and starts the load. With the
 * MultiSpecialty feature, specialties are fetched first; GetPatientSpecialtiesCallback builds the
 * tabs and requests the patient for the first specialty, then EntityLoaded2 stores the patient and
 * calls PopulateData. Without that feature, GetPatientAsync hands the patient to EntityLoaded,
 * which only stores it. LoadPatInfoBySpecialty repeats the per-specialty load when another tab is
 * chosen.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Xamarin.Forms;

using MineVik.Data.Ocean;
using MineVik.Data.Patients;
using MineVik.DataModel;
using MineVik.DataModel.Core;
using MineVik.DataModel.Patients;
using MineVik.MineVik.ViewModels;
using MineVik.MobileShared.Views;
using MineVik.Utility;
using MineVik.DataModel.Settings;
using Tab = MineVik.MobileShared.Views.Tab;

namespace MineVik.MineVik
{
	/// <summary>
	/// This is the ViewModel for the Patient Profile Page
	/// </summary>
	public class PatientProfileViewModel : BaseProfileViewModel
	{
		/// <summary>
		/// The last loaded patient. It is replaced by each load callback and returned by GetEntity
		/// and Patient.
		/// </summary>
		private Patient _patient;

		private string patient_id;
		private string status;
		private string start_date;
		private string treatment_months;
		private string deband_date;
		private string recall;
		private string recall_type;
		private string location;
		private string provider;
		private string pat_sp_selection;
		private bool _appointment_license;
		private bool _balance_summary_license;
		private bool _treatment_card_license;
		private bool _documents_license;
		private bool _dm_fields_license;
		private bool _squestionnaire_license;
		private bool _aquarium_share_license;
		private bool _comments_license; 
		private bool multi_spec_visible;
		private bool show_deband_date;
		private Color stat_back_color;
		private Color stat_fore_color;
		private Color spec_back_color;
		private Color spec_fore_color;
		private List<string> pages_arr;
		private string st_id;
		private List<Tab> pat_sp_source;
		/// <summary>
		/// Specialties in the order the result delivered them. Tab positions passed to
		/// LoadPatInfoBySpecialty index into this list.
		/// </summary>
		protected List<PatientSpecialty> _PatientSpecialties;
		public string IndexName { get; private set; }
		public string PatOtherId { get; private set; }

		public PatientProfileViewModel(List<EntityListItem> list, int index)
		{
			ProfileList = list;
			ListIndex = index;

			// ListIndex must be a valid index into list. RefreshProfile then starts loading that
			// entry, and the license flags are set only after that load has been requested.
			_current_profile = ProfileList[ListIndex];
			RefreshProfile();

			// DocumentsLicense is on with either DMBase or DIDocumentOrganizer. Every other flag
			// follows a single feature, and AppointmentLicense and DMFieldsLicense both follow
			// DMBase.
			AppointmentLicense = Program.FeatureSupported(enumAppFeature.DMBase);
			BalanceSummaryLicense = Program.FeatureSupported(enumAppFeature.Financials);
			TreatmentCardLicense = Program.FeatureSupported(enumAppFeature.TreatmentCard);
			DocumentsLicense = Program.FeatureSupported(enumAppFeature.DMBase) || Program.FeatureSupported(enumAppFeature.DIDocumentOrganizer);
			DMFieldsLicense = Program.FeatureSupported(enumAppFeature.DMBase);
			SQuestionnaireLicense = Program.FeatureSupported(enumAppFeature.SuperQuestionnaire);
			AquariumShareLicense = Program.FeatureSupported(enumAppFeature.AquariumShare);
			CommentsLicense = Program.FeatureSupported(enumAppFeature.PatientComments);
		}

		public override void FindEntity()
		{
			IsContentBusy = true;
			ContentIndicatorMessage = Resources.Strings.ai_loading;

			//reset fields so there's no stale data
			ProfileMugshot.Birthday = " ";
			ProfileMugshot.Age = " ";
			ProfileMugshot.Id = " ";
			ProfileMugshot.ShowId = false;
			Email = " ";
			Address = " ";

			PatientID = " ";
			Status = " ";
			StartDate = " ";
			TreatmentMonths = " ";
			DebandDate = " ";
			Recall = " ";
			RecallType = " ";
			Location = " ";
			Provider = " ";
			// Status colors go back to the same defaults that PopulateData uses when the patient's
			// own colors do not apply.
			StatusBackColor = Color.Transparent;
			StatusForeColor = Color.Black;

			if (Program.FeatureSupported (enumAppFeature.MultiSpecialty)) 
			{
				DataFactory.GetPatientSpecialtiesByPatIdAsync (Program.GetOcean (), EntityID, GetPatientSpecialtiesCallback);
			} 
			else
			{
				DataFactory.GetPatientAsync(Program.GetOcean(), EntityID, EntityLoaded);
			}
			base.FindEntity();
		}

		protected override void RefreshProfile()
		{
			// The base refresh runs first. Then the name, ID and type are taken from
			// _current_profile, so FindEntity loads the right patient.
			base.RefreshProfile();
			ProfileMugshot.Name = _current_profile.Name;
			EntityID = _current_profile.ID;
			EntityType = enumEntityType.Patient;

			var cache = Program.GetOceanCache();

			// The cache key joins "ShowPullDown", the entity type name and the active server's
			// last authenticated user, so the flag is kept per user. PopulateData writes the same
			// key, and the two must stay identical.
			ShowedPullDown = cache.GetEncryptedTempData<bool>(Data.Core.FileCache.CacheScope.Server, "ShowPullDown" + EntityType.ToString () + Program.GetActiveServer().LastUserAuthenticated);
		
			// OnProfileRefreshed is raised once the load has been requested in FindEntity.
			FindEntity();
			OnProfileRefreshed();
		}

		protected override DataModel.Core.Entities.IEntity GetEntity()
		{
			return _patient;
		}

		protected override enumEntityType GetEntityType()
		{
			return enumEntityType.Patient;
		}

		protected override ImageSource GetDefaultImagePlaceHolder()
		{
			return ImageSource.FromFile("profile_default.png");
		}

		protected void GetPatientSpecialtiesCallback(Data.Core.Ocean.IOceanAsyncResult<List<PatientSpecialty>> result)
		{
			try
			{
				// A null or empty specialty list leaves the tabs unchanged and requests no
				// patient.
				if (result.Result != null && result.Result.Count > 0) 
				{
					_PatientSpecialties = result.Result;
					List<PatientSpecialty> pSpecList = result.Result;

					List<Tab> list = new List<Tab>();

					foreach (PatientSpecialty ps in pSpecList) 
					{
						// One tab per specialty, titled by its code and colored from its
						// BackColor, in the same order as _PatientSpecialties.
						Tab tab = new Tab 
						{
							Title = ps.SpecialtyCode,
							Color = Utilities.ToColor (ps.BackColor)
						};

						list.Add (tab);
					}

					PatSpSource = list;
					// The first specialty is selected at first. The tab strip is shown only when
					// there are two or more specialties.
					SpecialtyId = pSpecList [0].specialtyID;
					MultiSpecVisible = pSpecList.Count > 1;
					
					DataFactory.GetPatientByStIdAsync(Program.GetOcean(), EntityID, SpecialtyId, EntityLoaded2);
				}
			}
			catch (Exception ex) 
			{
				ExceptionHandler.HandleException (ex, true);
			}
		}

		private void EntityLoaded(Data.Core.Ocean.IOceanAsyncResult<DataModel.Core.Patients.IPatient> ar)
		{
			try
			{
				// The as-cast stores null when the result is not a Patient.
				_patient = ar.Result as Patient;
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, true);
				return;
			}
		}

		private void EntityLoaded2(Data.Core.Ocean.IOceanAsyncResult<Patient> ar)
		{
			try
			{
				// Stores the specialty-specific patient and refreshes every displayed field from
				// it.
				_patient = ar.Result;
				PopulateData();
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, true);
				return;
			}
		}

		protected override void PopulateData()
		{
			// Without a loaded patient nothing changes, so the blank values set by FindEntity
			// stay.
			if (_patient == null)
			{
				return;
			}

			// Birthday and age are filled only for a real birth date. Otherwise they keep their
			// blank value.
			if (!NullHelpers.IsNullDate(_patient.BirthDate))
			{
				ProfileMugshot.Birthday = _patient.BirthDate.ToString(App.Locale.DateTimeFormat.ShortDatePattern);
				ProfileMugshot.Age = ProfileMugshotViewModel.CalculateAge(_patient.BirthDate, DateTime.Today);
			}

			var gender = _patient.Gender;

			// M or F appends a space and the localized male or female label to the age text. Any
			// other gender code adds nothing.
			if (gender == "M" || gender == "F")
			{
				ProfileMugshot.Age += " " + (gender == "M" ? Resources.Strings.lbl_male : Resources.Strings.lbl_female);
			}

			//check if called name is present/set
			if (!NullHelpers.IsNullString(_patient.Called))
			{
				// Expects IndexName in the form "Last,First". With "Smith,Ann" and Called "Annie",
				// the name becomes "Ann (Annie) Smith". Without a comma the name is left as it is.
				var indexList = _patient.IndexName.Split(new char[] { ',' });

				if (indexList.Length > 1)
					ProfileMugshot.Name = indexList[1] + " (" + _patient.Called + ") " + indexList[0];
			}
				
			PatOtherId = _patient.OtherID;
			ProfileMugshot.Id = PatOtherId;
			// RefreshProfile sets EntityType to Patient, so in practice the ID shows whenever
			// OtherID is not a null string.
			ProfileMugshot.ShowId = EntityType == enumEntityType.Patient && !NullHelpers.IsNullString(ProfileMugshot.Id);

			IndexName = _patient.IndexName;
			Email = _patient.DefaultEmail;
			// Builds a two-line address, for example "12 Main St\nSpringfield, IL 62701".
			Address = _patient.Address.Street + "\n" + _patient.Address.City + ", " + _patient.Address.State + " " + _patient.Address.PostalCode;

			// An email counts as present only if it has a non-whitespace character. Otherwise the
			// email action is dimmed to half opacity and disabled.
			if (!string.IsNullOrWhiteSpace(Email))
			{
				EmailOpacity = 1;
				ShowEmailInDrawer = EmailEnabled = true;
			}
			else
			{
				EmailOpacity = 0.5;
				ShowEmailInDrawer = EmailEnabled = false;
			}

			ShowAddressInDrawer = !EmptyAddress(_patient.Address);

			Status = _patient.StatusDescription;
			StartDate = _patient.StatusStartDate.DateToString(App.Locale.DateTimeFormat.ShortDatePattern);
			// Shows the formatted estimated completion date followed by the month count; 24
			// treatment months append " (24 mos)".
			TreatmentMonths = _patient.EstimatedCompletionDate.DateToString(App.Locale.DateTimeFormat.ShortDatePattern) + " (" + _patient.TreatmentMonths.ToString() + " mos)";
			DebandDate = _patient.DebandDate.DateToString(App.Locale.DateTimeFormat.ShortDatePattern);
			Recall = _patient.RecallDate.DateToString(App.Locale.DateTimeFormat.ShortDatePattern);
			RecallType = _patient.RecallApptTypeCode;
			Location = _patient.ProviderLocName;
			Provider = _patient.ProviderName;
			// The deband date shows only when it has text and either no specialty is selected or
			// the specialty ID parses to 1. int.Parse needs a numeric SpecialtyId whenever one is
			// set.
			ShowDebandDate = !NullHelpers.IsNullString(DebandDate) && ((SpecialtyId == null) || (int.Parse(SpecialtyId) == 1));

			// The patient's status colors are used only outside an Ocean server session. When the
			// back and fore colors are equal they fall back to black on transparent, since text in
			// its own background color could not be read.
			if (!Program.GetOcean().IsOceanServerSession()) 
			{
				if (_patient.StatusBackColor.Equals (_patient.StatusForeColor) == true) 
				{
					StatusBackColor = Color.Transparent;
					StatusForeColor = Color.Black;
				} 
				else 
				{
					StatusBackColor = Utilities.ToColor (_patient.StatusBackColor);
					StatusForeColor = Utilities.ToColor (_patient.StatusForeColor);
				}
			} 
			else
			{
				StatusBackColor = Color.Transparent;
				StatusForeColor = Color.Black;
			}
				
			OnAddNumbers(_numbers);

			IsContentBusy = false;

			// The pull-down hint runs once per user: it pulls down now, pulls back up after one
			// second on a background task, then stores true under the key that RefreshProfile
			// reads.
			if (!ShowedPullDown)
			{
				OnAutoPullDown();

				Task.Run(async () =>
				{
					await Task.Delay(1000);

					OnAutoPullUp();

					var cache = Program.GetOceanCache();

					cache.SetEncryptedTempData<bool>(Data.Core.FileCache.CacheScope.Server, "ShowPullDown" + enumEntityType.Patient.ToString () + Program.GetActiveServer().LastUserAuthenticated, true);
				});
			}
		}

		/// <summary>
		/// tab_pos must be a valid index into _PatientSpecialties, which matches the tab order
		/// built in GetPatientSpecialtiesCallback. Before specialties are loaded the call does
		/// nothing.
		/// </summary>
		public void LoadPatInfoBySpecialty(int tab_pos)
		{
			if (_PatientSpecialties != null) 
			{
				IsContentBusy = true;
				SpecialtyId = _PatientSpecialties [tab_pos].specialtyID;
				// This uses the DebandDate still shown for the previous specialty. PopulateData
				// recomputes the flag once the new patient arrives.
				ShowDebandDate = !NullHelpers.IsNullString (DebandDate) && ((SpecialtyId == null) || (int.Parse (SpecialtyId) == 1));
				DataFactory.GetPatientByStIdAsync (Program.GetOcean (), EntityID, SpecialtyId, EntityLoaded2);
			}
		}

		/// <summary>
		/// Each setter below stores the value and raises OnPropertyChanged with the property name
		/// only when the value differs. For the list properties this is a reference comparison.
		/// </summary>
		public bool CommentsLicense
		{
			get { return _comments_license; }
			protected set
			{
				if (_comments_license != value)
				{
					_comments_license = value;
					OnPropertyChanged("CommentsLicense");
				}
			}
		}

		public bool AppointmentLicense
		{
			get { return _appointment_license; }
			protected set
			{
				if (_appointment_license != value)
				{
					_appointment_license = value;
					OnPropertyChanged("AppointmentLicense");
				}
			}
		}

		public bool BalanceSummaryLicense
		{
			get { return _balance_summary_license; }
			protected set
			{
				if (_balance_summary_license != value)
				{
					_balance_summary_license = value;
					OnPropertyChanged("BalanceSummaryLicense");
				}
			}
		}

		public bool TreatmentCardLicense
		{
			get { return _treatment_card_license; }
			protected set
			{
				if (_treatment_card_license != value)
				{
					_treatment_card_license = value;
					OnPropertyChanged("TreatmentCardLicense");
				}
			}
		}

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

		public bool DMFieldsLicense
		{
			get { return _dm_fields_license; }
			protected set
			{
				if (_dm_fields_license != value)
				{
					_dm_fields_license = value;
					OnPropertyChanged("DMFieldsLicense");
				}
			}
		}

		public bool SQuestionnaireLicense
		{
			get { return _squestionnaire_license; }
			protected set
			{
				if (_squestionnaire_license != value)
				{
					_squestionnaire_license = value;
					OnPropertyChanged("SQuestionnaireLicense");
				}
			}
		}

		public bool AquariumShareLicense
		{
			get { return _aquarium_share_license; }
			protected set
			{
				if (_aquarium_share_license != value)
				{
					_aquarium_share_license = value;
					OnPropertyChanged("AquariumShareLicense");
				}
			}
		}

		public string PatientID
		{
			get { return patient_id; }
			protected set {
				if (patient_id != value) {
					patient_id = value;
					OnPropertyChanged ("PatientID");
				}
			}
		}

		public string Status
		{
			get { return status; }
			protected set {
				if (status != value) {
					status = value;
					OnPropertyChanged ("Status");
				}
			}
		}

		public string StartDate
		{
			get { return start_date; }
			protected set {
				if (start_date != value) {
					start_date = value;
					OnPropertyChanged ("StartDate");
				}
			}
		}

		public string TreatmentMonths
		{
			get { return treatment_months; }
			protected set {
				if (treatment_months != value) {
					treatment_months = value;
					OnPropertyChanged ("TreatmentMonths");
				}
			}
		}

		public string DebandDate
		{
			get { return deband_date; }
			protected set {
				if (deband_date != value) {
					deband_date = value;
					OnPropertyChanged ("DebandDate");
				}
			}
		}

		public string Recall
		{
			get { return recall; }
			protected set {
				if (recall != value) {
					recall = value;
					OnPropertyChanged ("Recall");
				}
			}
		}

		public string RecallType
		{
			get { return recall_type; }
			protected set {
				if (recall_type != value) {
					recall_type = value;
					OnPropertyChanged ("RecallType");
				}
			}
		}

		public string Location
		{
			get { return location; }
			protected set {
				if (location != value) {
					location = value;
					OnPropertyChanged ("Location");
				}
			}
		}

		public string Provider
		{
			get { return provider; }
			protected set {
				if (provider != value) {
					provider = value;
					OnPropertyChanged ("Provider");
				}
			}
		}

		public Color StatusBackColor
		{
			get { return stat_back_color; }
			protected set {
				if (stat_back_color != value) {
					stat_back_color = value;
					OnPropertyChanged ("StatusBackColor");
				}
			}
		}

		public Color StatusForeColor
		{
			get { return stat_fore_color; }
			protected set {
				if (stat_fore_color != value) {
					stat_fore_color = value;
					OnPropertyChanged ("StatusForeColor");
				}
			}
		}

		public Color TabBgColor
		{
			get { return spec_back_color; }
			protected set {
				if (spec_back_color != value) {
					spec_back_color = value;
					OnPropertyChanged ("TabBgColor");
				}
			}
		}

		public List<string> PagesArray
		{
			get { return pages_arr; }
			protected set {
				if (pages_arr != value) {
					pages_arr = value;
					OnPropertyChanged ("PagesArray");
				}
			}
		}

		public bool ShowDebandDate
		{
			get { return show_deband_date; }
			protected set {
				if (show_deband_date != value)
				{
					show_deband_date = value;
					OnPropertyChanged ("ShowDebandDate");
				}
			}
		}

		public bool MultiSpecVisible
		{
			get { return multi_spec_visible; }
			protected set {
				if (multi_spec_visible != value) {
					multi_spec_visible = value;
					OnPropertyChanged ("MultiSpecVisible");
				}
			}
		}

		public List<Tab> PatSpSource
		{
			get { return pat_sp_source; }
			protected set {
				if (pat_sp_source != value) {
					pat_sp_source = value;
					OnPropertyChanged ("PatSpSource");
				}
			}
		}

		public string PatSpecialtySelection
		{
			get { return pat_sp_selection; }
			protected set {
				if (pat_sp_selection != value) {
					pat_sp_selection = value;
					OnPropertyChanged ("PatSpecialtySelection");
				}
			}
		}

		public string SpecialtyId
		{
			get { return st_id; }
			protected set {
				if (st_id != value) {
					st_id = value;
					OnPropertyChanged ("SpecialtyId");
				}
			}
		}

		/// <summary>
		/// Read-only access to the last loaded patient. It stays null until a load callback has
		/// stored one.
		/// </summary>
		public Patient Patient
		{
			get
			{
				return _patient;
			}
		}
	}
}
