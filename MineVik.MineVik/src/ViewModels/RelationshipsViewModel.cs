/*
 * Loads the relationships of an entity of a given type and shows the Relationship objects
 * themselves as rows, with profile thumbnails. The constructor starts the asynchronous load. The
 * callback fills empty descriptions with localized type names, rebuilds ItemsSource and a parallel
 * list of IDs and names, sets HasRelationships and NoRelationships, and clears the busy indicator.
 * OnAppearing and OnDisappearing start and cancel the thumbnail loader.
 */
using System;
using Xamarin.Forms;
using System.Collections.Generic;
using MineVik.Utility;
using MineVik.Data.Core.Ocean;
using MineVik.Data.Core;
using MineVik.DataModel.Core.Patients;
using MineVik.DataModel.Core.Schedule;
using MineVik.DataModel.Schedule;
using MineVik.DataModel;
using MineVik.DataModel.Financial;
using MineVik.DataModel.Core.Financial;
using MineVik.MobileShared.Models;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using MineVik.DataModel.Entities;
using MineVik.DataModel.Settings;
using MineVik.DataModel.Core.Entities;
using Newtonsoft.Json;
using System.Net.Http;
using MineVik.DataModel.Core;

namespace MineVik.MineVik.ViewModels
{
	public class RelationshipsViewModel:BaseViewModel
	{
		/// <summary>
		/// Both are false until a successful callback sets them to opposite values.
		/// </summary>
		private bool _no_rels, _has_rels;
		ObservableRangeCollection<Relationship> items_source;

		/// <summary>
		/// ID and name of each relationship, in the same order as ItemsSource.
		/// </summary>
		public List<EntityListItem> RelsEntityList {
		get;
			protected set;
		}

		public RelationshipsViewModel (string entity_id, enumEntityType type)
		{
			_prof_img_loader = new ProfileThumbnailLoader ();
			RelsEntityList = new List<EntityListItem> ();
			ItemsSource = new ObservableRangeCollection<Relationship>();
			SetupRelationships (entity_id, type);

		}

		public void OnAppearing ()
		{
			RefreshProfileImages ();
		}

		public void OnDisappearing ()
		{
			_prof_img_loader.Cancel ();
		}

        void SetupRelationships (string entity_id, enumEntityType type)
        {
            IsContentBusy = true;
            ContentIndicatorMessage = Resources.Strings.ai_loading;
            // The caller's entity type is passed straight through, so the same view model can show
            // relationships for different kinds of entity.
            global::MineVik.Data.Entities.DataFactory.GetEntityRelationshipsAsync(Program.GetOcean(), entity_id, type, LoadRelationshipsCallback);
        }

        void LoadRelationshipsCallback(global::MineVik.Data.Core.Ocean.IOceanAsyncResult<List<IRelationship>> ar)
        {
            try
            {
                RelsEntityList.Clear();

                // A null or empty result skips the rebuild, leaving ItemsSource as it was. The
                // flags below then reflect those existing rows.
                if (ar != null && ar.Result != null && ar.Result.Count > 0)
                {
                    List<Relationship> items = new List<Relationship>();

                    // The foreach casts each IRelationship to Relationship. A different
                    // implementation throws InvalidCastException, which ends the loop and goes to
                    // the catch before ItemsSource is touched.
                    foreach (global::MineVik.DataModel.Entities.Relationship rels in ar.Result)
                    {

                        // Only empty descriptions are filled, with a localized name for each
                        // entity type. Types outside the switch stay empty, and non-empty
                        // descriptions are kept as delivered.
                        if (String.IsNullOrEmpty(rels.Description))
                        {

                            switch (rels.EntityType)
                            {
                                case global::MineVik.DataModel.Core.enumEntityType.etPatient:
                                    rels.Description = Resources.Strings.et_patient;
                                    break;
                                case global::MineVik.DataModel.Core.enumEntityType.etBillingParty:
                                    rels.Description = Resources.Strings.et_billing_party;
                                    break;
                                case global::MineVik.DataModel.Core.enumEntityType.etDoctor:
                                    rels.Description = Resources.Strings.et_doctor;
                                    break;
                                case global::MineVik.DataModel.Core.enumEntityType.etEmployee:
                                    rels.Description = Resources.Strings.et_employee;
                                    break;
                                case global::MineVik.DataModel.Core.enumEntityType.etPerson:
                                    rels.Description = Resources.Strings.et_person;
                                    break;
                                default:
                                    break;
                            }
                        }

                        RelsEntityList.Add(new EntityListItem() { ID = rels.EntityID, Name = rels.Name });
                        // The relationship objects themselves, with descriptions changed above,
                        // become the rows.
                        items.Add(rels);
                    }

                    ItemsSource.Clear();
                    ItemsSource.AddRange(items);
                    RefreshProfileImages();
                }

                // For example, 4 rows gives HasRelationships true and NoRelationships false, and 0
                // rows gives the reverse.
                if (ItemsSource.Count > 0)
                {
                    HasRelationships = true;
                    NoRelationships = false;
                }
                else
                {
                    HasRelationships = false;
                    NoRelationships = true;
                }
                // Reached only without an exception. The catch leaves the busy indicator on and
                // both flags as they were.
                IsContentBusy = false;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
        }

        //--- Profile image stuff ---
        ProfileThumbnailLoader _prof_img_loader;

        void RefreshProfileImages()
        {
            // Passes the observable collection itself, not a copy.
            _prof_img_loader.Run (ItemsSource);
        }

        //--- ItemsSource ---
        public ObservableRangeCollection<Relationship> ItemsSource {
            get { return items_source; }
            protected set { 
                if (items_source != value) {
                    items_source = value;
                    OnPropertyChanged ("ItemsSource");
                }
            }
        }

        //--- NoRelationships ---
        public bool NoRelationships {
            get { return _no_rels; }
            protected set { 
                if (_no_rels != value) {
                    _no_rels = value;
                    OnPropertyChanged ("NoRelationships");
                }
            }
        }

        //--- HasRelationships ---
        public bool HasRelationships {
            get { return _has_rels; }
            protected set { 
                if (_has_rels != value) {
                    _has_rels = value;
                    OnPropertyChanged ("HasRelationships");
                }
            }
        }        
	}
}
