/*
 * Loads the history entries of one doctor entity into a bindable list. The constructor creates the
 * list and starts an asynchronous history request. The callback turns each returned record into a
 * display item with a formatted time, then sets HasHistory and clears the busy state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using MineVik.DataModel.Core;

using System.Windows.Input;
using MineVik.Data.Core.Ocean;

using MineVik.Utility;
using System.IO;
using MineVik.DataModel.Settings;
using MineVik.DataModel;
using MineVik.MobileShared.Models;
using MineVik.DataModel.Entities;
using MineVik.Data.Doctors;

namespace MineVik.MineVik.ViewModels
{
    public class HistoryViewModel : BaseViewModel
    {
        /// <summary>
        /// Backing field for ItemsSource. It is replaced only through the setter, which raises a
        /// change notification.
        /// </summary>
        private ObservableRangeCollection<HistoryItem> items_source;

        private bool _has_history = false;

        public HistoryViewModel(string entity_id)
        {
            ItemsSource = new ObservableRangeCollection<HistoryItem>();
            // Must follow the ItemsSource assignment, because HistoryCallback clears and fills
            // that collection.
            SetupHistory(entity_id);
        }

        private void SetupHistory(string entity_id)
        {
            IsContentBusy = true;
            ContentIndicatorMessage = global::MineVik.MineVik.Resources.Strings.ai_loading;
            DataFactory.GetDoctorHistoryAsync(Program.GetOcean(), entity_id, enumEntityType.Doctor, HistoryCallback, null);
        }



        private void HistoryCallback(IOceanAsyncResult<List<global::MineVik.DataModel.Entities.History>> result)
        {
            try
            {
                // Cleared first, so a repeated callback replaces the entries instead of appending
                // to them.
                ItemsSource.Clear();

                if (result != null && result.Result != null && result.Result.Count > 0)
                {
                    foreach (global::MineVik.DataModel.Entities.History h in result.Result)
                    {
                        HistoryItem hitem = new HistoryItem()
                        {
                            ID = h.ID,
                            HistoryTypeId = h.HistoryTypeId,
                            HistoryTypeName = h.HistoryTypeName,
                            DateCreated = h.DateCreated,
                            SavedDocument = h.SavedDocument,
                            Datetime = h.Datetime.GetValueOrDefault().ToString("M/dd/yyyy h:mm tt"),
                            Key = h.Key,
                            Description = (h.Key == "LETTERS") ? Path.GetFileNameWithoutExtension(h.Description) : h.Description,
                            Deleted = h.Deleted,
                            EmailSubject = h.EmailSubject,
                            DocumentText = h.DocumentText,
                            Status = h.Status
                        };
                        ItemsSource.Add(hitem);
                    }
                }
                // Inside the try, so after an exception HasHistory keeps its previous value.
                HasHistory = ItemsSource.Count > 0;
                IsContentBusy = false; 
            }
            catch(Exception e)
            {
                ExceptionHandler.HandleException(e, true);
            }
            // Repeated after the try so the busy state is cleared even when an exception was
            // handled.
            IsContentBusy = false; 
        }
         
        public ObservableRangeCollection<HistoryItem> ItemsSource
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

        public bool HasHistory
        {
            get
            {
                return _has_history;
            }
            // Notifies only when the value actually changes.
            protected set
            {
                if (_has_history != value)
                {
                    _has_history = value;
                    OnPropertyChanged("HasHistory");
                }
            }
        }

    }
}
