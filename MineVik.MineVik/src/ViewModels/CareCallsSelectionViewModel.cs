/*
 * A view model for one care call. It copies the given CareCallInfo into an editable CareCall and
 * keeps the original as the baseline for deciding whether anything needs saving. Loading runs as a
 * chain of async callbacks: phone numbers first, then the treatment-card layouts and last visit if
 * that feature is on, then the patient's nickname, then the default image. Saving sends the
 * working copy only when the notes or status differ from the baseline. Both saving and cancelling
 * raise ReturnToCareCallList with a flag that says whether the list should refresh.
 */
using MineVik.Data.CareCalls;
using MineVik.Data.Core.Ocean;
using MineVik.Data.Images;
using MineVik.Data.Patients;
using MineVik.Data.TreatmentCard;
using MineVik.DataModel.CareCalls;
using MineVik.DataModel.Core.CareCalls;
using MineVik.MobileShared;
using MineVik.MobileShared.Interfaces;
using MineVik.MobileShared.Models;
using MineVik.DataModel.Core;
using MineVik.DataModel.Core.TreatmentCard;
using MineVik.Utility;

using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;
using System.IO;
using System.Text.RegularExpressions;
using System.Linq;
using MineVik.DataModel.Core.Patients;
using MineVik.DataModel.Core.Entities;

namespace MineVik.MineVik.ViewModels
{
	public class CareCallsSelectionViewModel : BaseViewModel
	{
		private string _PatientName;

		private string _PhoneName;

		private string _PhoneNumber;

		private string _PhoneType;

		private CareCallInfo _LoadedCareCall;

		private CareCall _CareCall;

		private ObservableCollection<Grouping<string,CareCallPhoneNumber>> _PhoneNumbers;

		private byte[]           _DefaultImage;
		private ImageSource      _DefaultImageSource;
		IPhoneService phone_service;

		List<ITreatmentCardEntry> _LastVisits = new List<ITreatmentCardEntry>();
		private List<ITreatmentCardLayout> _Layouts;
		ITreatmentCardEntry _LastVisit;
		private bool _show_save_and_close_call;

		private bool _tx_card_visible;
		private bool _last_visit_visible;

		public event EventHandler<ContentEventArgs> ReturnToCareCallList;
		public event EventHandler<ContentEventArgs> AddRows;

		/// <summary>
		/// The baseline must be loaded before LoadPhoneNumbers runs, because that call reads
		/// _CareCall.RecID. IsContentBusy is set to false again only in EntityLoaded, at the end of
		/// the load chain.
		/// </summary>
		public CareCallsSelectionViewModel( CareCallInfo careCall )
		{
			IsContentBusy = true;
			ContentIndicatorMessage = global::MineVik.MineVik.Resources.Strings.ai_loading;
			LoadFromCareCallInfo( careCall );
			LoadPhoneNumbers();
			// IndexName is split on commas, and only exactly two parts are reordered: "Doe,Jane"
			// becomes "Jane Doe". Any other shape leaves PatientName unset until EntityLoaded.
			var name = _LoadedCareCall.IndexName.Split(',');

			if (name.Length == 2)
			{
				PatientName = name[1] + " " + name[0];
			}

			phone_service = DependencyService.Get<IPhoneService>();
			
			PhoneNumbers = new ObservableCollection<Grouping<string, CareCallPhoneNumber>>();

			// The dialled and texted number is the configured call prefix followed by the selected
			// PhoneNumber.
			CallCommand = new Command(() => phone_service.DialNumber(Program.GetPhoneCallPrefixSetting() + PhoneNumber));
			SMSCommand = new Command(() => phone_service.SendSMS(Program.GetPhoneCallPrefixSetting() + PhoneNumber, string.Empty));
			NumberSelectedCommand = new Command<CareCallPhoneNumber>( (parameter) => {
				PhoneName = parameter.PhoneEntityIndexName;
				PhoneNumber = parameter.PhoneNumber;
				PhoneType = parameter.PhoneType;
			});

			// A true parameter marks the call closed before saving. A false parameter leaves the
			// status as it is and never reopens the call.
			SaveCommand = new Command<bool>(( close ) => {
				if( close && !this.Closed )
				{
					this.Closed = true;
				}
				SaveCareCall();
			});

			// The baseline is reloaded into the working copy, which throws away any edited notes
			// or status before returning without a refresh.
			CancelCommand = new Command(() => {
				LoadFromCareCallInfo( _LoadedCareCall );
				OnReturnToCareCallList( false );
			});

			_tx_card_visible = false;
			_last_visit_visible = false;

			TXCardVisible = Program.FeatureSupported(enumAppFeature.TreatmentCard);
			LastVisitVisible = Program.FeatureSupported(enumAppFeature.LastVisit);
		}

		public ICommand CallCommand
		{
			get;
			protected set;
		}

		public ICommand SMSCommand
		{
			get;
			protected set;
		}

		public ICommand NumberSelectedCommand
		{
			get;
			protected set;
		}

		public ICommand SaveCommand
		{
			get;
			protected set;
		}

		public ICommand CancelCommand
		{
			get;
			protected set;
		}


		public string PatientName
		{
			get
			{
				return _PatientName;
			}
			set
			{
				if( _PatientName != value )
				{
					_PatientName = value;
					OnPropertyChanged( "PatientName" );
				}
			}
		}

		public string PatientID
		{
			get
			{
				return _LoadedCareCall.RecID;
			}
		}

		/// <summary>
		/// Closed is true only for Inactive. The setter acts only on a real Active↔Inactive change,
		/// so any other status stays untouched. Each change recomputes ShowSaveAndCloseCall.
		/// </summary>
		public bool Closed
		{
			get
			{
				return this._CareCall.CareCallStatus == eCareCallStatus.Inactive;
			}
			set
			{
				if( this._CareCall.CareCallStatus == eCareCallStatus.Inactive && !value )
				{
					this._CareCall.CareCallStatus = eCareCallStatus.Active;
					this.ShowSaveAndCloseCall = !this.Closed;
					OnPropertyChanged( "Closed" );
				}
				else if( this._CareCall.CareCallStatus == eCareCallStatus.Active && value )
				{
					this._CareCall.CareCallStatus = eCareCallStatus.Inactive;
					this.ShowSaveAndCloseCall = !this.Closed;
					OnPropertyChanged( "Closed" );
				}
			}
		}

		public string Date
		{
			get
			{
				// The date is formatted with the current culture's short date pattern.
				return string.Format( "{0:d}", _CareCall.CareCallDate );
			}
		}

		public eCareCallStatus CareCallStatus
		{
			get
			{
				return this._CareCall.CareCallStatus;
			}
		}

		public string Notes
		{
			get
			{
				return this._CareCall.Notes;
			}
			set
			{
				if( _CareCall.Notes != value )
				{
					_CareCall.Notes = value;
					OnPropertyChanged( "Notes" );
				}			
			}
		}

		public bool TXCardVisible
		{
			get
			{
				return _tx_card_visible;
			}
			protected set
			{
				if (_tx_card_visible != value)
				{
					_tx_card_visible = value;
					OnPropertyChanged("TXCardVisible");
				}
			}
		}

		public bool LastVisitVisible
		{
			get
			{
				return _last_visit_visible;
			}
			protected set
			{
				if (_last_visit_visible != value)
				{
					_last_visit_visible = value;
					OnPropertyChanged("LastVisitVisible");
				}
			}
		}

		/// <summary>
		/// Replaces the baseline and builds a fresh working copy from it. Cancel and a successful
		/// save both call this to resynchronise.
		/// </summary>
		public void LoadFromCareCallInfo( CareCallInfo carecall )
		{
			_LoadedCareCall = carecall;
			// Used in comparison to original CareCallInfo, to determine if something is worth saving
			_CareCall = new CareCall();
			_CareCall.ID = _LoadedCareCall.ID;
			_CareCall.CareCallDate = _LoadedCareCall.CareCallDate;
			_CareCall.CareCallTypeID = _LoadedCareCall.CareCallTypeID;
			_CareCall.RecID = _LoadedCareCall.RecID;
			_CareCall.DateCareCallStatusChanged = _LoadedCareCall.DateCareCallStatusChanged;
			_CareCall.EnteredByEmpID = _LoadedCareCall.EnteredByEmpID;

			// These two fields are stamped with the current time and the signed-in employee on
			// every load, and SaveCareCall does not compare them.
			_CareCall.DateUpdated = Program.DateNow;
			_CareCall.UpdatedByEmpID = global::MineVik.Data.Security.DataFactory.AuthenticatedEmpID;

			// The copy's status is set only through the Closed setter, so it can only move between
			// Active and Inactive.
			Closed = _LoadedCareCall.CareCallStatus == eCareCallStatus.Inactive;
			ShowSaveAndCloseCall = !this.Closed;
			Notes = _LoadedCareCall.Notes;

		}

		/// <summary>
		/// If neither notes nor status changed, nothing is sent and the list is left without a
		/// refresh.
		/// </summary>
		void SaveCareCall()
		{
			if( this.Notes != _LoadedCareCall.Notes || ( this._CareCall.CareCallStatus != _LoadedCareCall.CareCallStatus ) )
			{
				PageIndicatorMessage = global::MineVik.MineVik.Resources.Strings.ai_saving_care_call;
				IsPageBusy = true;

				if( _CareCall.CareCallStatus != _LoadedCareCall.CareCallStatus )
				{
					// The status-change date is stamped only when the status actually differs from
					// the baseline.
					_CareCall.DateCareCallStatusChanged = Program.DateNow;
				}

				global::MineVik.Data.CareCalls.DataFactory.SetCareCallAsync( Program.GetOcean(), _CareCall, SaveCareCallCallback );
			}
			else
			{
				OnReturnToCareCallList( false );
			}
		}

		void SaveCareCallCallback( IOceanAsyncResult<CareCallInfo> ar )
		{
			// The result is handled on the main thread because bound properties and events are
			// changed from here.
			Device.BeginInvokeOnMainThread( (  ) => 
			{
				IsPageBusy = false;
				if( !ar.Cancel && ar.Result != null )
				{
					// Only a saved note goes onto the listed call, so a failed save leaves the
					// baseline for a retry or cancel.
					_LoadedCareCall.Notes = Notes;
					// The status is compared before LoadFromCareCallInfo replaces the baseline.
					// For example, an Active call saved as Inactive asks the list to refresh,
					// while a notes-only save does not.
					if( ar.Result.CareCallStatus != _LoadedCareCall.CareCallStatus )
					{
						OnReturnToCareCallList( true );
					}
					else
					{
						OnReturnToCareCallList( false );
					}

					// The baseline is reset from the saved result, so a later save compares
					// against the stored values.
					LoadFromCareCallInfo( ar.Result );

				}
				else if( !ar.Cancel )
				{
					this.OnToastMessage( global::MineVik.MineVik.Resources.Strings.cc_save_error );
				}
			} );
		}

		/// <summary>
		/// Only a non-empty result replaces _Layouts, and the first layout's ID is used to ask for
		/// the most recent entries.
		/// </summary>
		void LoadLayoutsCallback(IOceanAsyncResult<List<ITreatmentCardLayout>> ar)
		{
			try
			{
				if (ar != null && ar.Result != null && ar.Result.Count > 0)
				{
					_Layouts = ar.Result;
				}

				// With no layout loaded there is no last visit to ask for: the entries callback is
				// handed no result and goes on to the patient.
				if (_Layouts != null)
				{
					global::MineVik.Data.TreatmentCard.DataFactory.GetMostRecentTreatmentCardEntriesAsync(Program.GetOcean(), _LoadedCareCall.RecID, _Layouts[0].ID, LoadRecentEntriesCallback, "V");
				}
				else
				{
					LoadRecentEntriesCallback(null);
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, true);
			}
		}

		/// <summary>
		/// Entries are appended to _LastVisits, which is never cleared, and the first entry is
		/// treated as the last visit. Whether or not a visit is found, the chain then moves on to
		/// load the patient.
		/// </summary>
		void LoadRecentEntriesCallback(IOceanAsyncResult<List<ITreatmentCardEntry>> ar)
		{
			try
			{
				List<ITreatmentCardEntry> entries = null;

				if (ar != null)
				{
					entries = ar.Result;
				}

				if (entries != null && entries.Count > 0)
				{
					this._LastVisits.AddRange(entries);
				}

				if (_LastVisits.Count > 0)
				{
					_LastVisit = this._LastVisits[0];

					// The visit's own layout is looked up by ID so that each field's code can be
					// found through its FieldID.
					ITreatmentCardLayout layout = _Layouts.Find(x => x.ID == _LastVisit.LayoutID);

					var list = new List<Tuple<string, string>>();
					foreach (var field in _LastVisit.Fields)
					{
						// Empty values and values that are only a newline are skipped. Tabs,
						// carriage returns and line feeds are removed from both code and value, so
						// a code of "BP\n" becomes "BP".
						if (!string.IsNullOrEmpty(field.Value.ValueText))
						{
							if (field.Value.ValueText != "\n")
							{
								var trim = layout.Fields.Find(x => x.ID == field.Value.FieldID);
								list.Add(new Tuple<string, string>(Regex.Replace(trim.Code, @"\t|\n|\r", ""), Regex.Replace(field.Value.ValueText, @"\t|\n|\r", "")));
							}
						}
					}

					// The view receives the rows as a list of (code, value) tuples through the
					// AddRows event.
					this.OnAddRows(list);
				}
				else
				{
					// With no visit found, the last-visit section is hidden.
					this.LastVisitVisible = false;
				}

				global::MineVik.Data.Patients.DataFactory.GetPatientAsync(Program.GetOcean(), this.PatientID, EntityLoaded);
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, true);
			}
		}

		void LoadPhoneNumbers()
		{
			try
			{
				// The progress handler passed here does nothing.
				global::MineVik.Data.CareCalls.DataFactory.GetCareCallPhoneNumbersAsync( Program.GetOcean(), _CareCall.RecID, enumEntityType.Patient, PhoneNumbersLoaded, this.DownloadProgress );
			}
			catch( Exception e )
			{
				ExceptionHandler.HandleException( e, true );
			}
		}

		void PhoneNumbersLoaded( IOceanAsyncResult<List<CareCallPhoneNumber>> ar )
		{
			try
			{
				PhoneNumbers.Clear();
				// Entity codes on the result objects are relabelled in place: "bill" and "pat"
				// become Family and "doc" becomes Doctors. Any other code is kept as its own group
				// heading.
				foreach (CareCallPhoneNumber number in ar.Result)
				{
					if (number.PhoneEntityTypeCode == "bill" || number.PhoneEntityTypeCode == "pat")
					{
						number.PhoneEntityTypeCode = "Family";
					}
					else if (number.PhoneEntityTypeCode == "doc")
					{
						number.PhoneEntityTypeCode = "Doctors";
					}
				}
				// Groups are ordered Family first, then Doctors, then everything else. OrderBy is
				// stable, so the remaining groups keep the order in which they first appeared.
				var numbers = ar.Result.GroupBy(number => number.PhoneEntityTypeCode)
						.Select(numberGroup => new Grouping<string, CareCallPhoneNumber>(numberGroup.Key, numberGroup)).
						OrderBy(x => x.Key == "Family" ? 1 : (x.Key == "Doctors" ? 2 : 3));


				// The query is materialised here so that grouping and sorting run before the work
				// is handed to the main thread.
				var sorted = new List<Grouping<string, CareCallPhoneNumber>>(numbers);

				Device.BeginInvokeOnMainThread( () => 
				{
					foreach( var group in sorted )
					{
						PhoneNumbers.Add( group );
					}

					// The first number of the first group is preselected, which is a Family number
					// whenever one exists.
					if(PhoneNumbers.Count > 0)
					{
						PhoneName = PhoneNumbers[0][0].PhoneEntityName;
						PhoneNumber = PhoneNumbers[0][0].PhoneNumber;
						PhoneType = PhoneNumbers[0][0].PhoneType;
					}				
				} );

				// This feature decides whether the chain goes through the treatment-card layouts
				// or straight to the patient.
				if (Program.FeatureSupported(enumAppFeature.TreatmentCardLastVisit))
				{
					global::MineVik.Data.TreatmentCard.DataFactory.GetTreatmentCardLayoutsAsync(Program.GetOcean(), _LoadedCareCall.RecID, LoadLayoutsCallback);
				}
				else
              	{
					global::MineVik.Data.Patients.DataFactory.GetPatientAsync(Program.GetOcean(), this.PatientID, EntityLoaded);
              	}
			}
			catch( Exception e )
			{
				ExceptionHandler.HandleException( e, true );
			}
		}

		/// <summary>
		/// When the patient has a Called name, it is inserted into a two-part IndexName: "Doe,Jane"
		/// with "JJ" gives "Jane (JJ) Doe". This handler then clears the busy state and starts the
		/// image load.
		/// </summary>
		void EntityLoaded(IOceanAsyncResult<IPatient> ar)
		{
			try
			{
				IPatient patient = ar.Result;
				string indexName = patient.IndexName;

				if (!string.IsNullOrEmpty(patient.Called))
				{
					var name = indexName.Split(',');
					if (name.Length == 2)
					{
						this.PatientName = name[1] + " (" + patient.Called + ") " + name[0];
					}
				}

				this.IsContentBusy = false;
				this.LoadDefaultImage();
			}
			catch (Exception e)
			{
					ExceptionHandler.HandleException(e, true);
			}

		}

		protected void LoadDefaultImage()
		{

			// The patient's default image is requested scaled to 96 by 96.
			int      scalewidth = 96;
			int      scaleheight = 96;

			global::MineVik.Data.Images.DataFactory.GetEntityDefaultImageAsync( Program.GetOcean(), this._CareCall.RecID, enumEntityType.Patient, 
				scalewidth, scaleheight, LoadDefaultImageCallback );
		}

		protected void LoadDefaultImageCallback( IOceanAsyncResult<byte[]> ar )
		{
			try
			{
				// A null, cancelled or empty result keeps the current image, so ImageSource falls
				// back to the default file.
				if( ar != null && !ar.Cancel && ar.Result != null )
				{
					DefaultImage = ar.Result;
				}
			}
			catch( Exception e )
			{
				ExceptionHandler.HandleException( e, true );
			}
		}

		/// <summary>
		/// Setting a different array clears the cached source and raises ImageSource, so bindings
		/// rebuild it on their next read.
		/// </summary>
		public byte[] DefaultImage
		{
			get
			{
				return _DefaultImage;
			}
			protected set
			{
				if( _DefaultImage != value )
				{
					_DefaultImage = value;
					_DefaultImageSource = null;
					OnPropertyChanged( "DefaultImage" );
					OnPropertyChanged("ImageSource");
				}
			}
		}

		/// <summary>
		/// The source is built lazily and cached. A stored non-empty byte array is wrapped in a
		/// stream factory that creates a new MemoryStream every time it is opened; otherwise the
		/// bundled profile file is used.
		/// </summary>
		public ImageSource ImageSource
		{
			get
			{
				if( _DefaultImageSource == null )
				{
					if( ( _DefaultImage != null ) && ( _DefaultImage.Length > 0 ) )
					{
						_DefaultImageSource = ImageSource.FromStream(()=>{return new MemoryStream(_DefaultImage);});
					}
					else
					{
						_DefaultImageSource = ImageSource.FromFile("profile_default.png");
					}
				}
				return _DefaultImageSource;
			}
		}

		/// <summary>
		/// Collections of phone numbers to call when contacting a patient
		/// </summary>
		/// <value>The phone numbers.</value>
		public ObservableCollection<Grouping<string, CareCallPhoneNumber>> PhoneNumbers
		{
			get
			{
				return _PhoneNumbers;
			}
			protected set
			{
				if( _PhoneNumbers != value )
				{
					_PhoneNumbers = value;
					OnPropertyChanged( "PhoneNumbers" );
				}
			}
		}

		/// <summary>
		/// Name of the currently selected person
		/// </summary>
		public string PhoneName
		{
			get
			{
				return _PhoneName;
			}
			protected set
			{
				if( _PhoneName != value )
				{
					_PhoneName = value;
					OnPropertyChanged( "PhoneName" );
				}
			}
		}

		/// <summary>
		/// Phone number of the currently selected person
		/// </summary>
		public string PhoneNumber
		{
			get
			{
				return _PhoneNumber;
			}
			protected set
			{
				if( _PhoneNumber != value )
				{
					_PhoneNumber = value;
					OnPropertyChanged( "PhoneNumber" );
				}
			}
		}

		/// <summary>
		/// What kind of phone number this is
		/// </summary>
		public string PhoneType
		{
			get
			{
				return _PhoneType;
			}
			protected set
			{
				if( _PhoneType != value )
				{
					_PhoneType = value;
					OnPropertyChanged( "PhoneType" );
				}
			}
		}

		void DownloadProgress(object sender, OceanProgressEventArgs e)
		{
		}

		/// <summary>
		/// The bool refresh flag is boxed into ContentEventArgs.Content. Without subscribers,
		/// nothing happens.
		/// </summary>
		private void OnReturnToCareCallList( bool refreshList )
		{
			if( ReturnToCareCallList != null )
			{
				ReturnToCareCallList( this, new ContentEventArgs() { Content = refreshList } );
			}
		}

		/// <summary>
		/// The rows travel as an untyped Content object, so the subscriber must cast it back to the
		/// tuple list.
		/// </summary>
		private void OnAddRows(object field)
		{
			if(AddRows != null)
			{
				AddRows(this, new ContentEventArgs() { Content = field});
			}
		}

		/// <summary>
		/// ShowSaveAndCloseCall is the inverse of Closed and is recomputed whenever Closed changes
		/// or a call is loaded.
		/// </summary>
		public bool ShowSaveAndCloseCall
		{
			get
			{
				return _show_save_and_close_call;
			}
			protected set
			{
				if( _show_save_and_close_call != value )
				{
					_show_save_and_close_call = value;
					OnPropertyChanged( "ShowSaveAndCloseCall" );
				}
			}
		}

	}
}
