/*
 * Loads the patients an entity referred out through GetDoctorReferralsOutAsync and shows them as
 * RecentEntity rows with profile thumbnails. The constructor starts the load. The callback
 * replaces ItemsSource and a parallel list of IDs and names, sets HasReferrals and NoReferrals to
 * opposite values and clears the busy indicator. OnAppearing and OnDisappearing, forwarded by the
 * page, start and cancel the thumbnail loader.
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
	public class ReferredOutViewModel:BaseViewModel
	{
		/// <summary>
		/// Both are false until the callback runs, so neither state is reported before the data
		/// arrives.
		/// </summary>
		private bool _no_refs, _has_refs;
		ObservableRangeCollection<RecentEntity> referred_out_items_source;

		/// <summary>
		/// ID and name of each referred patient, in the same order as the rows added to
		/// ItemsSource.
		/// </summary>
		public List<EntityListItem> RefEntityList {
			get;
			protected set;
		}

		public ReferredOutViewModel (string entity_id)
		{
			_prof_img_loader = new ProfileThumbnailLoader ();
			RefEntityList = new List<EntityListItem> ();
			ItemsSource = new ObservableRangeCollection<RecentEntity> ();
			SetupReferredOut (entity_id);
		}

        void SetupReferredOut(string entity_id)
        {
            IsContentBusy = true;
            ContentIndicatorMessage = Resources.Strings.ai_loading;
            global::MineVik.Data.Doctors.DataFactory.GetDoctorReferralsOutAsync(Program.GetOcean(), entity_id, LoadCallback);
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
                // Cleared on every callback. ItemsSource is replaced only when the result has at
                // least one patient, and the flags are read from ItemsSource afterwards.
                RefEntityList.Clear();

                if (ar != null && ar.Result != null && ar.Result.Count > 0)
                {
                    List<RecentEntity> items = new List<RecentEntity>();

                    foreach (IPatient patient in ar.Result)
                    {
                        // All rows are typed as patients, whatever else the result holds.
                        items.Add(new RecentEntity() { ID = patient.ID, Name = patient.Name, IndexName = patient.IndexName, EntityType = DataModel.Core.enumEntityType.etPatient });
                        RefEntityList.Add(new EntityListItem() { ID = patient.ID, Name = patient.Name });
                    }

                    ItemsSource.Clear();
                    ItemsSource.AddRange(items);
                    // Called only when there are rows. An empty result starts no thumbnail work.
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
                // Keeps the flags consistent with the rows already present. For example, with 3
                // rows HasReferrals is true and NoReferrals is false.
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
			// The loader receives the bound collection itself.
			_prof_img_loader.Run (ItemsSource);
		}

		//--- ItemsSource ---
		public ObservableRangeCollection<RecentEntity> ItemsSource {
			get { return referred_out_items_source; }
			protected set { 
				if (referred_out_items_source != value) {
					referred_out_items_source = value;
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
