/*
 * Builds a fixed list of seven GPS page options, then restores which ones are selected from
 * encrypted server-scope temp data stored under "GpsPageItems". If the cache gives back an empty
 * collection, every option is marked selected and the defaults are saved at once. The bound
 * options (_Items) and the persisted selection (cached_items) are separate collections.
 * AddRemoveOptionCommand changes only the cached copy, and nothing is persisted until
 * SaveOptionListCommand writes that copy back under the same scope and key.
 */
using MineVik.Data;
using MineVik.Data.Ocean;
using MineVik.DataModel.Core;
using MineVik.MineVik.Resources;
using MineVik.Utility;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace MineVik.MineVik.ViewModels
{
    /// <summary>
    /// Persisted form of one option: its page item type and whether it is selected.
    /// </summary>
    public class GpsCachedOption
    {
        public bool Selected { get; set; }
        public enumGpsPageItem Type;
    }

    public class GpsSettingsViewModel : BaseViewModel
    {
        /// <summary>
        /// Options bound to the view, created by BuildOptionList.
        /// </summary>
        private ObservableCollectionEx<GpsOption> _Items;
        /// <summary>
        /// Selection state read from and written to the cache, kept apart from _Items.
        /// </summary>
        ObservableCollection<GpsCachedOption> cached_items;

        public GpsSettingsViewModel() : base()
        {
            try
            {
                // Runs first because the restore loop below looks up entries in _Items.
                BuildOptionList();
                OceanFileCache cache = Program.GetOceanCache();
                cached_items = cache.GetEncryptedTempData<ObservableCollection<GpsCachedOption>>(global::MineVik.Data.Core.FileCache.CacheScope.Server, "GpsPageItems");
                if (cached_items.Count > 0)
                {
                    foreach (var item in cached_items)
                    {
                        // The predicate also requires item.Selected, so an unselected cached entry
                        // yields null and IndexOf(null) returns -1; e.g. cached {WaitMinutes,
                        // false} leaves WaitMinutes unselected.
                        int index = _Items.IndexOf(_Items.SingleOrDefault(x => x.Type == item.Type && item.Selected));
                        if (index >= 0)
                            _Items[index].Selected = true;
                    }
                }
                else
                {
                    // default to all true
                    foreach (var item in _Items)
                    {
                        item.Selected = true;
                        cached_items.Add(new GpsCachedOption { Type = item.Type, Selected = true });
                    }
                    // Persists the defaults so the next load takes the restore branch instead.
                    SaveOptionListCommand();
                }
            }
            catch (Exception e)
            {
                // Failures in building, reading or saving go to the handler, and the view model is
                // still constructed.
                ExceptionHandler.HandleException(e, true);
            }
        }

        /// <summary>
        /// Flips Selected on the cached entry with the option's type; Single needs exactly one such
        /// entry, and neither the GpsOption nor the cache is updated here.
        /// </summary>
        public void AddRemoveOptionCommand(GpsOption option)
        {
            var selected = cached_items.Single(x => x.Type == option.Type);
            if (selected != null)
            {
                int index = cached_items.IndexOf(selected);
                cached_items[index].Selected = !cached_items[index].Selected;
            }
        }

        /// <summary>
        /// Writes the whole cached_items collection, including toggles made since the last save.
        /// </summary>
        public void SaveOptionListCommand()
        {
            OceanFileCache cache = Program.GetOceanCache();
            cache.SetEncryptedTempData(global::MineVik.Data.Core.FileCache.CacheScope.Server, "GpsPageItems", cached_items);
        }

        /// <summary>
        /// The order of these additions is the order the options are listed in.
        /// </summary>
        void BuildOptionList()
        {
            _Items = new ObservableCollectionEx<GpsOption>();

            _Items.Add(new GpsOption { Title = Strings.lbl_pat_img, Type = enumGpsPageItem.PatientProfImage });
            _Items.Add(new GpsOption { Title = Strings.lbl_pat_bday, Type = enumGpsPageItem.PatientBirthdate });
            _Items.Add(new GpsOption { Title = Strings.lbl_provider_name, Type = enumGpsPageItem.ProviderName });
            _Items.Add(new GpsOption { Title = Strings.lbl_wait_minutes, Type = enumGpsPageItem.WaitMinutes });
            _Items.Add(new GpsOption { Title = Strings.lbl_el_minutes, Type = enumGpsPageItem.EarlyLateMinutes });
            _Items.Add(new GpsOption { Title = Strings.lbl_instatus_time, Type = enumGpsPageItem.InStatusTime });
            _Items.Add(new GpsOption { Title = Strings.lbl_signin_time, Type = enumGpsPageItem.SignInTime });
        }

        public ObservableCollectionEx<GpsOption> OptionItemsSource
        {
            get { return _Items; }
            set
            {
                // Notifies bindings only when a different collection instance is assigned.
                if (_Items != value)
                {
                    _Items = value;
                    OnPropertyChanged("OptionItemsSource");
                }
            }
        }
    }
}
