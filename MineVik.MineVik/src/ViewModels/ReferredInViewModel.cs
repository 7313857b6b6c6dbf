/*
 * Loads the patients referred in for an entity through an asynchronous doctors data call and shows
 * them as RecentEntity rows with profile thumbnails. The constructor starts the load. The callback
 * replaces ItemsSource and a parallel list of IDs and names, then sets HasReferrals and
 * NoReferrals to opposite values and clears the busy indicator. The page's OnAppearing and
 * OnDisappearing start and cancel the thumbnail loader.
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
using MineVik.Data;

namespace MineVik.MineVik.ViewModels
{
	public class ReferredInViewModel:BaseViewModel
	{
		/// <summary>
		/// Both stay false until the callback sets them.
		/// </summary>
		private bool _no_refs, _has_refs;
		ObservableRangeCollection<RecentEntity> items_source;

		public List<EntityListItem> RefEntityList {
			get;
			protected set;
		}

		public ReferredInViewModel (string entity_id)
		{
			_prof_img_loader = new ProfileThumbnailLoader ();
			RefEntityList = new List<EntityListItem> ();
			ItemsSource = new ObservableRangeCollection<RecentEntity> ();
			SetupReferredIn (entity_id);
		}

        void SetupReferredIn(string entity_id)
        {
            IsContentBusy = true;
            ContentIndicatorMessage = Resources.Strings.ai_loading;
            global::MineVik.Data.Doctors.DataFactory.GetDoctorReferralsInAsync(Program.GetOcean(), entity_id, LoadCallback);
        }

        public void OnAppearing ()
		{
			RefreshProfileImages ();
		}

		public void OnDisappearing ()
		{
			_prof_img_loader.Cancel ();
		}

        void LoadCallback(global::MineVik.Data.Core.Ocean.IOceanAsyncResult<List<IPatient>> ar)
        {
            try
            {
                // A null or empty result clears RefEntityList but leaves ItemsSource untouched.
                // The flags below are derived from ItemsSource, not from the result.
                RefEntityList.Clear();

                if (ar != null && ar.Result != null && ar.Result.Count > 0)
                {
                    List<RecentEntity> items = new List<RecentEntity>();

                    foreach (IPatient patient in ar.Result)
                    {
                        // Every referral row is typed as a patient entity.
                        items.Add(new RecentEntity() { ID = patient.ID, Name = patient.Name, IndexName = patient.IndexName, EntityType = DataModel.Core.enumEntityType.etPatient });
                        RefEntityList.Add(new EntityListItem() { ID = patient.ID, Name = patient.Name });
                    }

                    ItemsSource.Clear();
                    ItemsSource.AddRange(items);
                    // Thumbnails start only when rows were loaded. OnAppearing starts them again
                    // later.
                    RefreshProfileImages();
                }

                if (ItemsSource.Count > 0)
                {
                    HasReferrals = true;
                    NoReferrals = false;
                }
                else
                {
                    HasReferrals = false;
                    NoReferrals = true;
                }
                // After an exception the catch block clears the busy indicator instead.
                IsContentBusy = false;
            }
            catch (Exception ex)
            {
                // The flags follow whatever ItemsSource holds at the failure. For example, 0 rows
                // gives HasReferrals false and NoReferrals true.
                HasReferrals = ItemsSource.Count > 0;
                NoReferrals = !HasReferrals;
                IsContentBusy = false;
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
		public ObservableRangeCollection<RecentEntity> ItemsSource {
			get { return items_source; }
			protected set { 
				if (items_source != value) {
					items_source = value;
					OnPropertyChanged ("ItemsSource");
				}
			}
		}

		//--- NoReferrals ---
		public bool NoReferrals {
			get { return _no_refs; }
			protected set { 
				if (_no_refs != value) {
					_no_refs = value;
					OnPropertyChanged ("NoReferrals");
				}
			}
		}

		//--- HasReferrals ---
		public bool HasReferrals {
			get { return _has_refs; }
			protected set { 
				if (_has_refs != value) {
					_has_refs = value;
					OnPropertyChanged ("HasReferrals");
				}
			}
		}        
	}
}
