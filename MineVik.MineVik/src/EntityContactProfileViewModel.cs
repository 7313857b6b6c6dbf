/*
 * Loads one contact's profile for display through a chain of asynchronous calls. RefreshProfile,
 * which the constructor also calls, takes the current item from ProfileList and calls FindEntity.
 * FindEntity requests the contact record, and its callback builds a Person, sets the notes and
 * contact type on the main thread, and then requests the relationships. The relationships callback
 * fills RelsEntityList and swaps the results into ItemsSource. PopulateData turns the loaded
 * Person into the displayed birthday, age, name, email and address.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

using MineVik.MobileShared.Models;
using MineVik.DataModel.Entities;

using MineVik.DataModel;
using System.Threading.Tasks;
using MineVik.Data;
using MineVik.Data.Core.Ocean;
using MineVik.Utility;
using MineVik.MineVik.ViewModels;
using MineVik.DataModel.Core;
using static MineVik.Data.Core.FileCache;
using MineVik.DataModel.Persons;

namespace MineVik.MineVik
{
	public class EntityContactProfileViewModel : BaseProfileViewModel
	{
		ObservableRangeCollection<ContactItem> items_source2;
		ObservableRangeCollection<Relationship> items_source;
		Person _entity_contact;
		bool _has_notes;
		string _notes;
		string _entity_contact_type;
		ProfileThumbnailLoader _prof_img_loader;

		public List<EntityListItem> RelsEntityList { get; protected set; }

		/// <summary>
		/// index must be a valid position in list, or the indexer throws. ItemsSource is created
		/// before RefreshProfile so that the relationships callback always has a collection to
		/// fill.
		/// </summary>
		public EntityContactProfileViewModel (List<EntityListItem> list, int index)
		{
			_prof_img_loader = new ProfileThumbnailLoader ();
			ProfileList = list;
			ListIndex = index;
			_current_profile = ProfileList[ListIndex];
			RelsEntityList = new List<EntityListItem> ();
			ItemsSource = new ObservableRangeCollection<Relationship>();

			RefreshProfile ();
		}

		public override void FindEntity()
		{
			IsContentBusy = true;
			ContentIndicatorMessage = Resources.Strings.ai_loading;
			ProfileMugshot.Birthday = " ";
			ProfileMugshot.Age = " ";
			Email = " ";
			Address = " ";
			var ocean = Program.GetOcean ();
			Data.Doctors.DataFactory.GetDoctorContactInfoAsync (ocean, EntityID, enumEntityType.Contact, EntityLoadedCallback, null);
			base.FindEntity ();
		}
			
		void EntityLoadedCallback(IOceanAsyncResult<DataModel.Entities.Contact> result)
		{
			try
			{
				// The properties set here drive bindings, so the work is posted to the main
				// thread. Exceptions thrown inside the posted lambda happen later and aren't
				// caught by this try.
				Device.BeginInvokeOnMainThread(() =>
				{
					if (result != null && result.Result != null)
					{
						DataModel.Entities.Contact entity = result.Result;

						_entity_contact = new Person
						{
							ID = entity.EntityContactId, Name = entity.Name, IndexName = entity.IndexName, Called = entity.Called,
							Address = new Address { Street=entity.Address, City=entity.City, State = entity.State, PostalCode= entity.PostalCode, Country = entity.Country }, 
							BirthDate = entity.BirthDate, Gender = entity.Gender, OtherID = ""
						};

						Notes = entity.Notes;
						if(String.IsNullOrEmpty(Notes))
							HasNotes = false;
						else
							HasNotes = true;

						EntityContactType = entity.EntityContactTypeDescription;
					}
				});
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex);
			}

			// The relationships request is sent even when result is null. It may also start before
			// the posted lambda has built the Person.
			Data.Entities.DataFactory.GetEntityRelationshipsAsync(Program.GetOcean(), EntityID, enumEntityType.Contact, LoadRelationshipsCallback);
		}


		void LoadRelationshipsCallback(IOceanAsyncResult<List<DataModel.Core.Entities.IRelationship>> ar)
		{
			try
			{
				// RelsEntityList is cleared even when the result is null. In that case ItemsSource
				// keeps its previous rows.
				RelsEntityList.Clear();

				if (ar != null && ar.Result != null)
				{
					List<Relationship> ris = new List<Relationship>();

					foreach (var rel in ar.Result)
					{
						// Only empty descriptions are filled, each with the localized name of its
						// entity type. Types outside these six cases keep the empty text.
						if (string.IsNullOrEmpty (rel.Description)) {
							switch (rel.EntityType) {
							case enumEntityType.Patient:
								rel.Description = Resources.Strings.et_patient;
								break;

							case enumEntityType.BillingParty:
								rel.Description = Resources.Strings.et_billing_party;
								break;

							case enumEntityType.Doctor:
								rel.Description = Resources.Strings.et_doctor;
								break;

							case enumEntityType.Employee:
								rel.Description = Resources.Strings.et_employee;
								break;

							case enumEntityType.Person:
								rel.Description = Resources.Strings.et_person;
								break;

							case enumEntityType.Contact:
								rel.Description = Resources.Strings.et_contact;
								break;
							}
						}

						RelsEntityList.Add(new EntityListItem
						{
							ID = rel.EntityID,
							Name = rel.Name
						});
						// Each item must be a Relationship. Otherwise the cast throws, the handler
						// receives the exception and ItemsSource isn't updated.
						ris.Add((Relationship)rel);
					}

					Device.BeginInvokeOnMainThread(() =>
					{
						ItemsSource.Clear();
						ItemsSource.AddRange(ris);
					});
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex);
			}
		}

		protected override void RefreshProfile()
		{
			base.RefreshProfile ();

			ProfileMugshot.Name = _current_profile.Name;
			EntityID = _current_profile.ID;
			EntityType = enumEntityType.Contact;
			var ocfcache = Program.GetOceanCache ();
			// The cache key joins the entity type and the last authenticated user. For a user
			// named abc the key is ShowPullDownContactabc, so each user has one flag for contacts.
			ShowedPullDown = ocfcache.GetEncryptedTempData<bool> (CacheScope.User, "ShowPullDown" + enumEntityType.Contact.ToString () + Program.GetActiveServer ().LastUserAuthenticated);
			FindEntity ();

			OnProfileRefreshed ();
		}
			
		public void OnDisappearing()
		{
			_prof_img_loader.Cancel();
		}

		protected override DataModel.Core.Entities.IEntity GetEntity()
		{
			return (_entity_contact);
		}

		protected override enumEntityType GetEntityType()
		{
			return enumEntityType.Contact;
		}

		protected override ImageSource GetDefaultImagePlaceHolder()
		{
			return ImageSource.FromFile("profile_default.png");
		}

		void RefreshProfileImages()
		{
			_prof_img_loader.Run(ItemsSource);
		}

		protected override void PopulateData()
		{
			// Birthday and Age keep their blank placeholders when BirthDate equals 1899-12-30 or
			// DateTime.MinValue.
			if (DateTime.Compare( _entity_contact.BirthDate, new DateTime( 1899,12,30 ) ) != 0 &&
				DateTime.Compare(_entity_contact.BirthDate, DateTime.MinValue) != 0) {
				ProfileMugshot.Birthday = _entity_contact.BirthDate.ToString( App.Locale.DateTimeFormat.ShortDatePattern );
				ProfileMugshot.Age = ProfileMugshotViewModel.CalculateAge (_entity_contact.BirthDate, DateTime.Today);
			}

			// With IndexName Smith,John and Called Jack, the name becomes John (Jack) Smith. Any
			// space after the comma is kept as it is.
			if(! String.IsNullOrWhiteSpace(_entity_contact.Called) && _entity_contact.Called !=String.Empty)
			{
				// Expects IndexName as "Last,First"; with no comma the displayed name is left as
				// it is.
				var part = _entity_contact.IndexName.Split (',');
				if (part.Length > 1)
					ProfileMugshot.Name = part [1] + " (" + _entity_contact.Called + ") " + part [0];
			}

			if(_emails.Count >0)
			{
				Email = _emails [0].Address;
			}

			// Puts Street on the first line and City, State PostalCode on the second, and joins
			// them even when the parts are empty.
			Address = _entity_contact.Address.Street + "\n" + _entity_contact.Address.City + ", "+_entity_contact.Address.State + " " + _entity_contact.Address.PostalCode;

			// A blank email sets the email control to half opacity, disables it and hides it in
			// the drawer.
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

			ShowAddressInDrawer = !EmptyAddress (_entity_contact.Address);

			OnAddNumbers(_numbers);
			RefreshProfileImages();
			IsContentBusy = false;

			// The first time a user sees a contact profile, the header is pulled down. One second
			// later it is pulled up on a thread-pool thread, and then the flag is stored.
			if (!ShowedPullDown) {
				OnAutoPullDown ();
				//async delay to pull up 
				Task.Run (async() => {
					await Task.Delay (1000);
					OnAutoPullUp ();
					var ocfcache = Program.GetOceanCache ();
					ocfcache.SetEncryptedTempData<bool> (CacheScope.User, "ShowPullDown" + enumEntityType.Contact.ToString () + Program.GetActiveServer().LastUserAuthenticated, true); // sets the file to never ask for this profile type again
				});
			}
		}

		/// <summary>
		/// Each setter below raises PropertyChanged only when the value changes.
		/// </summary>
		public bool HasNotes {
			get{ return _has_notes; }
			protected set{
				if (_has_notes != value) {
					_has_notes = value;
					OnPropertyChanged ("HasNotes");
				}
			}
		}

		public string Notes {
			get { return _notes; }
			protected set {
				if (_notes != value) {
					_notes = value;
					OnPropertyChanged ("Notes");
				}
			}
		}

		public string EntityContactType {
			get{ return _entity_contact_type; }
			protected set {
				if (_entity_contact_type != value) {
					_entity_contact_type = value;
					OnPropertyChanged ("EntityContactType");
				}
			}
		}

		public ObservableRangeCollection<Relationship> ItemsSource {
			get { return items_source; }
			protected set {
				if (items_source != value) {
					items_source = value;
					OnPropertyChanged ("ItemsSource");
				}
			}
		}
	}
}
