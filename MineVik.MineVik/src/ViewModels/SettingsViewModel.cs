/*
 * Keeps the user's choice and order of home page items for the connected server. BuildOptionList
 * makes one row per supported feature. The constructor then reads a cached list from encrypted
 * server-scoped temp data under "HomePageItems", switches on the rows whose cached entry is
 * selected, and moves the rows into the cached order. SaveOptionListCommand copies each row's
 * selection and position back into the cached list and writes it to the same key. Any exception
 * while loading goes to ExceptionHandler rather than out of the constructor.
 */
using static MineVik.Data.Core.FileCache;
using MineVik.Data.Ocean;
using MineVik.MineVik.Resources;
using MineVik.Utility;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace MineVik.MineVik.ViewModels
{
    /// <summary>
    /// One row of the settings list: a feature's display title, its type, and whether the user has
    /// it on the home page.
    /// </summary>
    public class HomeOption
    {
        public string Title { get; set; }
        public bool Selected { get; set; }

        public enumHomePageItem Type;
    }

    /// <summary>
    /// The persisted form of a row, matched to rows by Type; the order of the cached list is the
    /// saved home page order.
    /// </summary>
    public class CachedOption
    {
        public bool Selected {get; set;}
        public bool Supported { get; set; }
   
        public enumHomePageItem Type;
    }

	public class SettingsViewModel : BaseViewModel
	{
        public SettingsViewModel()
        {
            try
            {
                BuildOptionList();
                Data.Ocean.OceanFileCache oceanFileCache = Program.GetOceanCache();
                cached_items = oceanFileCache.GetEncryptedTempData<ObservableCollection<CachedOption>>(Data.Core.FileCache.CacheScope.Server, "HomePageItems");
                foreach (CachedOption item in cached_items)
                {
                    // The predicate tests the cached entry's own Selected, so an unselected cached
                    // entry matches nothing, IndexOf(null) gives -1 and the row stays unselected;
                    // only selected cached entries switch rows on.
                    int index = _HomeItems.IndexOf(_HomeItems.SingleOrDefault(x => x.Type == item.Type && item.Selected));
                    // index < 0 if feature is not supported by connected server
                    // This usually happened when users are testing different servers
                    if (index >= 0)
                    {
                        _HomeItems[index].Selected = true;
                    }
                    
                }

                // move data from old location to new index
                int new_index = 0;
                // Applies the cached order by moving each cached type to its cached position. For
                // example, with cached [Doctor, Patient] and rows [Patient, Doctor, Schedule],
                // step 0 moves Doctor to 0, giving [Doctor, Patient, Schedule]. Step 1 then finds
                // Patient already at 1.
                // Cached types the server does not support have no row and are passed over.
                var shown_items = cached_items.Where(c => _HomeItems.Any(x => x.Type == c.Type)).ToList();
                while (new_index < shown_items.Count)
                {
                    // Single cannot fail here: shown_items holds only types that have a row, and
                    // BuildOptionList adds each type at most once.
                    old_index = _HomeItems.IndexOf(_HomeItems.Single(x => x.Type == shown_items[new_index].Type));
                    _HomeItems.Move(old_index, new_index);
                    new_index++;
                }
           }
           catch (Exception ex)
           {
               // Handled here so the view model is still built; rows keep whatever selection and
               // order had been applied before the failure.
               ExceptionHandler.HandleException(ex, true);
           }
        }

        /// <summary>
        /// Flips Selected on the cached entry of the option's type; an option with no cached entry
        /// changes nothing. The row itself is not touched, and SaveOptionListCommand later
        /// overwrites each cached Selected from the rows.
        /// </summary>
        public void AddRemoveOptionCommand(HomeOption option)
        {
            CachedOption item = cached_items.SingleOrDefault(x=> x.Type == option.Type);
			if (item != null)
			{
				int index = cached_items.IndexOf(item);
                cached_items[index].Selected = !cached_items[index].Selected;
			}
        }

        public void SaveOptionListCommand()
        {
            Data.Ocean.OceanFileCache oceanFileCache = Program.GetOceanCache();
            
            // move data into cache index for permanent storage
            int new_index = 0;
            // Copies each row's selection and position back into cached_items. A shown type the
            // cached list lacks (as when it read back empty) is added to it first, so each shown
            // type is there once for Single.
            while (new_index < _HomeItems.Count)
            {
                // For example, with cached [Schedule, Doctor] and rows [Doctor, Patient], step 0
                // moves Doctor to 0, giving [Doctor, Schedule]; step 1 appends Patient and moves
                // it from 2 to 1, giving [Doctor, Patient, Schedule]. Cached types with no row end
                // up after all shown ones and keep their saved Selected.
                if (!cached_items.Any(x => x.Type == _HomeItems[new_index].Type))
                    cached_items.Add(new CachedOption { Type = _HomeItems[new_index].Type });
                old_index = cached_items.IndexOf(cached_items.Single(x=> x.Type == _HomeItems[new_index].Type));
                cached_items[old_index].Selected = _HomeItems[new_index].Selected;
                cached_items.Move(old_index, new_index);
                new_index++;
            }
            
            // Writes the whole list back under the key the constructor reads, including entries
            // for types this server does not support.
            oceanFileCache.SetEncryptedTempData<ObservableCollection<CachedOption>>(Data.Core.FileCache.CacheScope.Server, "HomePageItems", cached_items);
        }

        private void BuildOptionList()
        {
            // Rows are added in this fixed order, which is the order left for any type missing
            // from the cache; each type is added at most once, which the Single calls depend on.
            _HomeItems = new ObservableCollectionEx<HomeOption>();

            if (Program.FeatureSupported(enumAppFeature.Patient))
            {
                _HomeItems.Add(new HomeOption { Title = Resources.Strings.patients, Type = enumHomePageItem.Patient });
            }

            if (Program.FeatureSupported(enumAppFeature.BillingParty))
            {
                _HomeItems.Add(new HomeOption { Title = Resources.Strings.billingparties, Type = enumHomePageItem.BillingParty });
            }

            if (Program.FeatureSupported(enumAppFeature.Doctor))
            {
                _HomeItems.Add(new HomeOption { Title = Resources.Strings.doctors, Type = enumHomePageItem.Doctor });
            }

            if (Program.FeatureSupported(enumAppFeature.Schedule))
            {
                _HomeItems.Add(new HomeOption { Title = Resources.Strings.schedule, Type = enumHomePageItem.Schedule });
            }

            if (Program.FeatureSupported(enumAppFeature.SuperQuestionnaire))
            {
                _HomeItems.Add(new HomeOption { Title = Resources.Strings.questionnaire, Type = enumHomePageItem.Questionnaire });
            }

            if (Program.FeatureSupported(enumAppFeature.Aquarium))
            {
                _HomeItems.Add(new HomeOption { Title = Resources.Strings.aquarium, Type = enumHomePageItem.Aquarium });
            }

            if (Program.FeatureSupported(enumAppFeature.CareCalls))
            {
                _HomeItems.Add(new HomeOption { Title = Resources.Strings.care_calls, Type = enumHomePageItem.CareCalls });
            }

            if (Program.FeatureSupported(enumAppFeature.TreatmentCardImageCapture))
            {
                _HomeItems.Add(new HomeOption { Title = Resources.Strings.txcard_image_capture, Type = enumHomePageItem.TxCardImageCapture });
            }

            if (Program.FeatureSupported(enumAppFeature.CaptureSignature))
            {
                _HomeItems.Add(new HomeOption { Title = Resources.Strings.capture_signature, Type = enumHomePageItem.CaptureSignature });
            }
        }

        #region Private members

        private ObservableCollectionEx<HomeOption> _HomeItems;
        private ObservableCollection<CachedOption> cached_items;
        /// <summary>
        /// Scratch index shared by the move loops in the constructor and SaveOptionListCommand;
        /// each loop sets it before use, so it carries nothing between calls.
        /// </summary>
        int old_index = 0;

        #endregion

        #region Public properties

        public ObservableCollectionEx<HomeOption> OptionItemsSource
        {
            get { return _HomeItems; }
            // Raises the OptionItemsSource change only when a different collection instance is
            // assigned.
            set
            {
                if (_HomeItems != value)
                {
                    _HomeItems = value;
                    OnPropertyChanged("OptionItemsSource");
                }
            }
        }

        #endregion
    }
}
