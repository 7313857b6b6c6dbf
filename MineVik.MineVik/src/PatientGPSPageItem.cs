/*
 * Holds one page of patient GPS appointments for binding: identity, position, empty-list text, a
 * view model and an observable list, plus two flags that notify only on real change.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using MineVik.MineVik.Models;
using MineVik.MineVik.ViewModels;

namespace MineVik.MineVik
{
    public class PatientGPSPageItem : INotifyPropertyChanged
    {
        public Guid Id { get; set; }
        public int Index { get; set; }
        public string NoItemsText { get; set; }

        public PatientGPSViewModel VM { get; set; }

        /// <summary>
        /// Reassigning this auto-property raises no change event; only additions and removals
        /// inside the collection are observed.
        /// </summary>
        public ObservableCollection<GpsAppointmentItem> ItemsSource { get; set; }

        bool is_refreshing;
        public bool IsRefreshing
        {
            get { return is_refreshing; }
            set
            {
                // Comparing first means setting the same value again raises no event, sparing
                // bound views a needless refresh.
                if (is_refreshing != value)
                {
                    is_refreshing = value;
                    OnPropertyChanged(nameof(IsRefreshing));
                }
            }
        }

        bool show_list;
        public bool ShowList
        {
            get { return show_list; }
            set
            {
                if (show_list != value)
                {
                    show_list = value;
                    OnPropertyChanged(nameof(ShowList));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            // The null check skips raising when nothing has subscribed.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
