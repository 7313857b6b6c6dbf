/*
 * Loads four groups of people and organisations linked to one entity through a chain of
 * asynchronous requests, where each callback starts the next: professionals, then referred by,
 * then we referred, then referred to us. Each callback fills an ID-and-name list and a list of
 * display items tagged with its group type. The final callback rebuilds the grouped ItemsSource on
 * the main thread and starts the thumbnail loaders. The four thumbnail loaders also run when the
 * view appears and are cancelled when it disappears. An exception in a callback before it issues
 * its request ends the chain, so the groups after it are never loaded.
 */
using Xamarin.Forms;
using System.Collections.Generic;
using Grouping = MineVik.MobileShared.Models.Grouping<string,MineVik.MineVik.Models.PatientReferralItem>;
using MineVik.Data.Patients;
using MineVik.MobileShared.Models;
using MineVik.DataModel;
using MineVik.DataModel.Patients;
using MineVik.DataModel.Core.Patients;
using MineVik.Utility;
using MineVik.Data.Core.Ocean;
using MineVik.MineVik.Models;
using MineVik.MineVik.Resources;

namespace MineVik.MineVik.ViewModels
{
    /// <summary>
    /// View Model to display a profiles and referrals list
    /// </summary>
    public class ProfessionalsAndReferralsViewModel : BaseViewModel
    {
        /// <summary>
        /// Entity whose professionals and referrals are fetched; set once in the constructor and
        /// passed to all four requests.
        /// </summary>
        private string EntityID;
        /// <summary>
        /// Display items for the four groups, each null until its callback receives a non-null
        /// result.
        /// </summary>
        List<PatientReferralItem> profs_list, ref_by_list, we_ref_list, ref_us_list;
        ObservableRangeCollection<Grouping> items_source;

        /// <summary>
        /// ID and name pairs for the same entities, rebuilt from scratch in each callback, so a
        /// group left empty by a null result also means an empty list here.
        /// </summary>
        public List<EntityListItem> ProfEntityList { get; protected set; }
        public List<EntityListItem> RefByEntityList { get; protected set; }
        public List<EntityListItem> WeRefEntityList { get; protected set; }
        public List<EntityListItem> RefUsEntityList { get; protected set; }

        /// <summary>
        /// One loader per group, so each group's thumbnails can be started and cancelled on their
        /// own.
        /// </summary>
        private ProfileThumbnailLoader _prof_thumb_loader = new ProfileThumbnailLoader();
        private ProfileThumbnailLoader _weref_thumb_loader = new ProfileThumbnailLoader();
        private ProfileThumbnailLoader _refby_thumb_loader = new ProfileThumbnailLoader();
        private ProfileThumbnailLoader _refto_thumb_loader = new ProfileThumbnailLoader();

        /// <summary>
        /// Initializes a new instance of the ViewModel
        /// </summary>
        public ProfessionalsAndReferralsViewModel(string entity_id)
            : base()
        {
            // Assigned through the property setter, which raises a change notification for
            // ItemsSource.
            ItemsSource = new ObservableRangeCollection<Grouping>();
            ProfEntityList = new List<EntityListItem>();
            RefByEntityList = new List<EntityListItem>();
            WeRefEntityList = new List<EntityListItem>();
            RefUsEntityList = new List<EntityListItem>();

            EntityID = entity_id;
            // Stays true until AllContentLoaded runs after the fourth callback; an exception
            // earlier in the chain leaves it set.
            IsContentBusy = true;
            ContentIndicatorMessage = Strings.ai_loading;
            // Loading starts as soon as the view model is built, before OnAppearing is called.
            SetupProfsAndRefs();
        }

        public System.Windows.Input.ICommand ExitCommand { get; protected set; }

        /// <summary>
        /// Setup profs and refs
        /// </summary>
        private void SetupProfsAndRefs()
        {
            // First request in the chain; its result arrives in LoadProfessionalsCallback.
            DataFactory.GetPatientProfessionalsAsync(Program.GetOcean(), EntityID, new OceanAsyncCallback<List<IPatientReferral>>(LoadProfessionalsCallback));
        }

		/// <summary>
		/// Called when its time to show the screen to the user
		/// </summary>
		public void OnAppearing()
        {
            // Restarts thumbnail loading each time the view is shown, using whatever lists have
            // loaded by then.
            RefreshProfileImages();
        }

		/// <summary>
		/// Called when its about to be hidden from the user
		/// </summary>
		public void OnDisappearing()
        {
            _prof_thumb_loader.Cancel();
            _weref_thumb_loader.Cancel();
            _refby_thumb_loader.Cancel();
            _refto_thumb_loader.Cancel();
        }

        /// <summary>
        /// All content loaded, rebuild the items collection
        /// </summary>
        private void AllContentLoaded()
        {
            // The busy flag is cleared on the calling thread, while the bound collection is
            // changed only inside the main-thread block.
            IsContentBusy = false;
            Device.BeginInvokeOnMainThread(() =>
            {
                // Clearing first keeps groups from being duplicated if the rebuild runs again.
                // Groups are added in a fixed order and empty ones are left out, so if only
                // referrals-in come back, the list shows just the "referred by" group.
                ItemsSource.Clear();
                if (profs_list != null && profs_list.Count > 0) ItemsSource.Add(new Grouping(Strings.lh_professionals, profs_list));
                if (ref_by_list != null && ref_by_list.Count > 0) ItemsSource.Add(new Grouping(Strings.lh_referred_by, ref_by_list));
                if (we_ref_list != null && we_ref_list.Count > 0) ItemsSource.Add(new Grouping(Strings.lh_we_referred, we_ref_list));
                if (ref_us_list != null && ref_us_list.Count > 0) ItemsSource.Add(new Grouping(Strings.lh_referred_to_us, ref_us_list));
            });
            // This runs right after the rebuild is queued, not after the main-thread block
            // finishes.
            RefreshProfileImages();
        }

		/// <summary>
		/// Triggers the loading of the profile images of each entity
		/// </summary>
		private void RefreshProfileImages()
        {
            // The loaders are matched to lists by group: _refto_thumb_loader covers ref_us_list.
            _prof_thumb_loader.Run(profs_list);
            _weref_thumb_loader.Run(we_ref_list);
            _refby_thumb_loader.Run(ref_by_list);
            _refto_thumb_loader.Run(ref_us_list);
        }


        private void LoadProfessionalsCallback(IOceanAsyncResult<List<IPatientReferral>> ar)
        {
            try
            {
                // Cleared before the null check, so a null result leaves the list empty rather
                // than stale.
                ProfEntityList.Clear();
                if (ar != null && ar.Result != null)
                {
                    var list = new List<PatientReferralItem>();
                    // Each element is cast to PatientReferral by the foreach; an element of
                    // another type throws, which the catch below handles.
                    foreach (PatientReferral prof in ar.Result)
                    {
                        ProfEntityList.Add(new EntityListItem { ID = prof.EntityID, Name = prof.Name });
                        // The description is translated in place on the source object and then
                        // copied into the display item.
                        prof.Description = Program.LineTranslator(prof.Description);
                        list.Add(new PatientReferralItem
                        {
                            Name = prof.Name,
                            EntityID = prof.EntityID,
                            EntityType = prof.EntityType,
                            Description = prof.Description,
                            GroupType = (int)PatientReferralItem.enumGroupType.Professionals
                        });
                    }
                    profs_list = list;
                }

                // Issued even when the result was null, so a failed or empty load of this group
                // does not stop the remaining groups.
                DataFactory.GetPatientReferralsInAsync(Program.GetOcean(), EntityID, new OceanAsyncCallback<List<IPatientReferral>>(LoadReferredByCallback));
            }
            catch (System.Exception err)
            {
                // Reached if anything above throws, in which case the next request is never made.
                ExceptionHandler.HandleException(err, true);
            }
        }

        private void LoadReferredByCallback(IOceanAsyncResult<List<IPatientReferral>> ar)
        {
            try
            {
                // Same pattern as the professionals callback, tagging items as YouReferBy.
                RefByEntityList.Clear();
                if (ar != null && ar.Result != null)
                {
                    var list = new List<PatientReferralItem>();
                    foreach (PatientReferral refer_in in ar.Result)
                    {
                        RefByEntityList.Add(new EntityListItem { ID = refer_in.EntityID, Name = refer_in.Name });
                        refer_in.Description = Program.LineTranslator(refer_in.Description);
                        list.Add(new PatientReferralItem
                        {
                            Name = refer_in.Name,
                            EntityID = refer_in.EntityID,
                            EntityType = refer_in.EntityType,
                            Description = refer_in.Description,
                            GroupType = (int)PatientReferralItem.enumGroupType.YouReferBy
                        });
                    }
                    ref_by_list = list;
                }
                // Third request in the chain; its result arrives in LoadWeReferredCallback.
                DataFactory.GetPatientReferralsOutAsync(Program.GetOcean(), EntityID, new OceanAsyncCallback<List<IPatientReferral>>(LoadWeReferredCallback));
            }
            catch (System.Exception err)
            {
                ExceptionHandler.HandleException(err, true);
            }
        }

        private void LoadWeReferredCallback(IOceanAsyncResult<List<IPatientReferral>> ar)
        {
            try
            {
                // Builds the outgoing referrals group, tagged Weref.
                WeRefEntityList.Clear();
                if (ar != null && ar.Result != null)
                {
                    var list = new List<PatientReferralItem>();
                    foreach (PatientReferral refer_out in ar.Result)
                    {
                        WeRefEntityList.Add(new EntityListItem { ID = refer_out.EntityID, Name = refer_out.Name });
                        refer_out.Description = Program.LineTranslator(refer_out.Description);
                        list.Add(new PatientReferralItem
                        {
                            Name = refer_out.Name,
                            EntityID = refer_out.EntityID,
                            EntityType = refer_out.EntityType,
                            Description = refer_out.Description,
                            GroupType = (int)PatientReferralItem.enumGroupType.Weref
                        });
                    }
                    we_ref_list = list;
                }
                // Last request in the chain; its result arrives in LoadReferredToUsCallback.
                DataFactory.GetPatientReferralsAsync(Program.GetOcean(), EntityID, new OceanAsyncCallback<List<IPatientReferral>>(LoadReferredToUsCallback));
            }
            catch (System.Exception err)
            {
                ExceptionHandler.HandleException(err, true);
            }
        }

        private void LoadReferredToUsCallback(IOceanAsyncResult<List<IPatientReferral>> ar)
        {
            try
            {
                // Builds the "referred to us" group, tagged RefUs.
                RefUsEntityList.Clear();
                if (ar != null && ar.Result != null)
                {
                    var list = new List<PatientReferralItem>();
                    foreach (PatientReferral refer in ar.Result)
                    {
                        RefUsEntityList.Add(new EntityListItem { ID = refer.EntityID, Name = refer.Name });
                        refer.Description = Program.LineTranslator(refer.Description);
                        list.Add(new PatientReferralItem
                        {
                            Name = refer.Name,
                            EntityID = refer.EntityID,
                            EntityType = refer.EntityType,
                            Description = refer.Description,
                            GroupType = (int)PatientReferralItem.enumGroupType.RefUs
                        });
                    }
                    ref_us_list = list;
                }
                // Called only from this final callback, so the grouped list is built once all four
                // requests have returned.
                AllContentLoaded();
            }
            catch (System.Exception err)
            {
                ExceptionHandler.HandleException(err, true);
            }
        }

        public ObservableRangeCollection<Grouping> ItemsSource
        {
            get { return items_source; }
            protected set
            {
                // Change notification is raised only when a different collection instance is
                // assigned; changes inside the collection are reported by the collection itself.
                if (items_source != value)
                {
                    items_source = value;
                    OnPropertyChanged("ItemsSource");
                }
            }
        }
    }
}
