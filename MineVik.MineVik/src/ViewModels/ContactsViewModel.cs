/*
 * Loads the contacts of one doctor entity and exposes them for binding. The constructor prepares
 * empty collections and a thumbnail loader, then starts an asynchronous contacts request whose
 * callback fills both lists. The callback also starts thumbnail loading, which OnAppearing
 * restarts and OnDisappearing cancels. HasContacts and IsContentBusy are updated when the callback
 * finishes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using MineVik.DataModel.Core;

using MineVik.Data.Core.Ocean;

using MineVik.Utility;
using MineVik.DataModel.Settings;
using MineVik.DataModel;
using MineVik.MobileShared.Models;
using MineVik.DataModel.Entities;
using MineVik.Data.Doctors;

namespace MineVik.MineVik.ViewModels
{ 
    public class ContactsViewModel : BaseViewModel
    {
        /// <summary>
        /// Backing field for ItemsSource, the bound list of contacts that the thumbnail loader also
        /// reads.
        /// </summary>
        private ObservableRangeCollection<RecentEntity> items_source;
        public List<EntityListItem> EntityContactList { get; protected set; }

        private ProfileThumbnailLoader _prof_img_loader;
        private bool _has_contacts = false;

        public ContactsViewModel(string entity_id)
        {
            // The loader must exist before the request starts, because ContactsCallback calls
            // RefreshProfileImages.
            _prof_img_loader = new ProfileThumbnailLoader(); 
            EntityContactList = new List<EntityListItem>();
            ItemsSource = new ObservableRangeCollection<RecentEntity>();
            // Runs last, since the callback clears and fills ItemsSource and EntityContactList, so
            // both must already be assigned.
            SetupContacts(entity_id);
        }

        private void SetupContacts(string entity_id)
        {
            IsContentBusy = true;
            ContentIndicatorMessage = global::MineVik.MineVik.Resources.Strings.ai_loading;
            // The result comes back through ContactsCallback.
            DataFactory.GetDoctorContactsAsync(Program.GetOcean(), entity_id, enumEntityType.Doctor, ContactsCallback, null);
        }

        private void ContactsCallback(IOceanAsyncResult<List<global::MineVik.DataModel.Entities.Contact>> result)
        {
            try
            {
                // Both lists are cleared first, so a repeated callback replaces the contacts
                // rather than appending duplicates.
                ItemsSource.Clear(); 
                EntityContactList.Clear();

                // A null result, null list or empty list leaves both collections empty and skips
                // thumbnail loading, so HasContacts becomes false.
                if (result != null && result.Result != null && result.Result.Count > 0)
                {
                    foreach (global::MineVik.DataModel.Entities.Contact c in result.Result)
                    {
                        // Each contact becomes a RecentEntity tagged DoctorContact, with its
                        // contact type description as the description.
                        ItemsSource.Add(new RecentEntity()
                        {
                            ID = c.EntityContactId,
                            Name = c.Name,
                            IndexName = c.IndexName,
                            EntityType = enumEntityType.DoctorContact,
                            Description = c.EntityContactTypeDescription
                        });
                        // A second, lighter entry for the same contact, holding only its id and
                        // name.
                        EntityContactList.Add(new EntityListItem()
                        {
                            ID = c.EntityContactId,
                            Name = c.Name
                        });
                    }
                    RefreshProfileImages();
                } 
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e, true);
            }
            finally
            {
                // This runs in finally, so an exception passed to ExceptionHandler still updates
                // HasContacts from what was added and clears the busy state.
                HasContacts = ItemsSource.Count > 0;
                IsContentBusy = false;
            }
        }

        public void OnAppearing()
        {
            RefreshProfileImages();
        }

        public void OnDisappearing()
        {
            _prof_img_loader.Cancel();
        }

        private void RefreshProfileImages()
        {
            _prof_img_loader.Run(ItemsSource);
        }


        /// <summary>
        /// The setter raises a change notification only when a different collection instance is
        /// assigned. Clear and Add on the existing instance do not go through it.
        /// </summary>
        public ObservableRangeCollection<RecentEntity> ItemsSource
        {
            get
            {
                return items_source;
            }
            protected set
            {
                // store value
                if (items_source != value)
                {
                    items_source = value;
                    // raise event
                    OnPropertyChanged("ItemsSource");
                }
            }
        }

        public bool HasContacts
        {
            get
            {
                return _has_contacts;
            }
            // Notifies only when the value actually changes.
            protected set
            {
                if (_has_contacts != value)
                {
                    _has_contacts = value;
                    OnPropertyChanged("HasContacts");
                }
            }
        }
    }
}
