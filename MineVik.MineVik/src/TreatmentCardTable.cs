/*
 * Holds a treatment card table's data as four one-way bindable properties: layout, entries, colors
 * per entry type, and a ShowAll flag. It also passes two notifications out through events. It
 * builds no visual content itself. Callers trigger the events through RefreshTable and
 * OnToothChartTapped, and the subscribers act on them.
 */
using System;
using System.Collections.Generic;
using MineVik.DataModel.Core.TreatmentCard;
using MineVik.DataModel.TreatmentCard;
using MineVik.MobileShared;
using Xamarin.Forms;

namespace MineVik.MineVik
{
    public class TreatmentCardTable : ContentView
    {

        /// <summary>
        /// Raised only by RefreshTable, with EventArgs.Empty.
        /// </summary>
        public event EventHandler<EventArgs> Refresh;
        /// <summary>
        /// Carries the tapped tooth chart's id string in ContentEventArgs.Content.
        /// </summary>
        public event EventHandler<global::MineVik.MobileShared.ContentEventArgs> ToothChartTapped;

        /// <summary>
        /// Each property defaults to null, or false for ShowAll, binds one way from its source, and
        /// has no validation or change callback, so setting a value triggers nothing in this class.
        /// </summary>
        public static readonly BindableProperty TreatmentCardLayoutProperty =
            BindableProperty.Create("TreatmentCardLayout", typeof(ITreatmentCardLayout), typeof(TreatmentCardTable),
                                    default(ITreatmentCardLayout), BindingMode.OneWay, null, null);
        public static readonly BindableProperty TreatmentCardEntriesProperty =
            BindableProperty.Create("TreatmentCardEntries", typeof(List<ITreatmentCardEntry>), typeof(TreatmentCardTable),
                                    default(List<ITreatmentCardEntry>), BindingMode.OneWay, null, null);
        public static readonly BindableProperty TreatmentCardColorsProperty =
            BindableProperty.Create("TreatmentCardColors", typeof(Dictionary<enumTxCardEntryType, TreatmentCardColor>), typeof(TreatmentCardTable),
                                    default(Dictionary<enumTxCardEntryType, TreatmentCardColor>), BindingMode.OneWay, null, null);
        public static readonly BindableProperty ShowAllProperty =
            BindableProperty.Create("ShowAll", typeof(bool), typeof(TreatmentCardTable),
                                    default(bool), BindingMode.OneWay, null, null);

        public ITreatmentCardLayout TreatmentCardLayout
        {
            get { return (ITreatmentCardLayout)GetValue(TreatmentCardLayoutProperty); }
            set { SetValue(TreatmentCardLayoutProperty, value); }
        }

        /// <summary>
        /// Setting this property or any other does not raise Refresh; only RefreshTable does.
        /// </summary>
        public List<ITreatmentCardEntry> TreatmentCardEntries
        {
            get { return (List<ITreatmentCardEntry>)GetValue(TreatmentCardEntriesProperty); }
            set { SetValue(TreatmentCardEntriesProperty, value); }
        }

        public Dictionary<enumTxCardEntryType, TreatmentCardColor> TreatmentCardColors
        {
            get { return (Dictionary<enumTxCardEntryType, TreatmentCardColor>)GetValue(TreatmentCardColorsProperty); }
            set { SetValue(TreatmentCardColorsProperty, value); }
        }

        public bool ShowAll
        {
            get { return (bool)GetValue(ShowAllProperty); }
            set { SetValue(ShowAllProperty, value); }
        }


        /// <summary>
        /// No Content is assigned here, so the ContentView starts empty.
        /// </summary>
        public TreatmentCardTable()
        {

        }

        public void RefreshTable()
        {
            if (Refresh != null)
            {
                Refresh(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Wraps the id in ContentEventArgs; the call does nothing when no handler is attached.
        /// </summary>
        public void OnToothChartTapped(string id)
        {
            if (ToothChartTapped != null)
            {
                ToothChartTapped(this, new ContentEventArgs { Content = id });
            }
        }
    }
}
