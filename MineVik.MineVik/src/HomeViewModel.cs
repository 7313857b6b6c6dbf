/*
 * Builds the home page's list of feature cards and tells the view which cards to show, in what
 * order. The list is a collection of CachedOption entries, each pairing a home page item with a
 * Selected flag and a Supported flag taken from Program.FeatureSupported, and it is kept in the
 * ocean file cache under the key HomePageItems. Refresh reuses the cached list, adding missing
 * items and updating Supported, while the Doli load path rebuilds the list from defaults. Both
 * paths save the list, keep only entries that are both selected and supported, and raise
 * RefreshCards with that ordered list.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using MineVik.MineVik.ViewModels;
using MineVik.MineVik.Views;
using MineVik.Data.Core.Ocean;
using MineVik.DataModel.Core;
using MineVik.DataModel.Core.Licensing;
using System.Linq;
using System.Collections.Generic;
using MineVik.Data.Ocean;
using MineVik.MineVik.Resources;
using MineVik.Data.Licensing;
using System.Collections.ObjectModel;
using static MineVik.Data.Core.FileCache;
using MineVik.Utility;
using MineVik.MobileShared;
namespace MineVik.MineVik
{
	/// <summary>
	/// Shares busy state with the page through IsContentBusy and ContentIndicatorMessage from
	/// BaseViewModel, which are set only around the asynchronous Doli load.
	/// </summary>
	public class HomeViewModel : BaseViewModel
	{        
		/// <summary>
		/// Raised by OnRefreshCards with a ContentEventArgs whose Content is the ordered collection
		/// of enumHomePageItem values to draw as cards.
		/// </summary>
		public event EventHandler<ContentEventArgs> RefreshCards;       
		/// <summary>
		/// The constructor calls Refresh before any handler can be attached to RefreshCards, so
		/// this first call only reconciles and saves the cached list; a view that subscribes
		/// afterwards gets cards from a later Refresh, usually through RefreshCommand.
		/// </summary>
		public HomeViewModel()
        {
            this.Refresh();
            this.RefreshCommand = new Command(() =>
            {
                this.Refresh();
            });
        }

        /// <summary>
        /// Bound by the view; every execution runs the same reconcile, save and raise sequence as
        /// the constructor.
        /// </summary>
        public ICommand RefreshCommand { get; protected set; }

        /// <summary>
        /// Starts the Doli load and returns at once. The busy indicator set here is cleared only in
        /// the finally block of DoliItemsLoaded, so the indicator stays on until the callback runs.
        /// </summary>
        public void RefreshDoli()
        {
            IsContentBusy = true;
            ContentIndicatorMessage = "Refreshing";
            DataFactory.GetDoliItemsAsync(Program.GetOcean(), new OceanAsyncCallback<Dictionary<string, IDoliItem>>(this.DoliItemsLoaded));
        }
        /// <summary>
        /// Callback for GetDoliItemsAsync. It stores the Doli items when present and traces them,
        /// then rebuilds the home page list whether the result was null, empty or filled.
        /// </summary>
        private void DoliItemsLoaded(IOceanAsyncResult<Dictionary<string, IDoliItem>> result)
        {
            try
            {
                // A null result or a null Result dictionary skips SetDoliItems, so the previously
                // stored Doli items stay in place; only the trace message differs.
                if (result != null && result.Result != null)
                {
                    Program.SetDoliItems(result.Result);

                    if (result.Result.Count > 0)
                    {
                        foreach (IDoliItem item in result.Result.Values)
                            Trace.AlwaysWriteLine("DoliListItem", "Code: " + item.Code + " ExpDate: " + item.ExpDate.ToString() + " Has: " + item.Value);
                    }
                    else
                        Trace.AlwaysWriteLine("HOMEREFRESH", "DoliItemsLoaded returned empty list");
                }
                else
                    Trace.AlwaysWriteLine("HOMEREFRESH", "DoliItemsLoaded returned null");

                // Unlike Refresh, this path does not read the cache first. Every entry gets
                // Selected equal to Supported, so any card the user had hidden or reordered comes
                // back in default order once this list is saved over the cached one.
                var cachedOptions = new ObservableCollection<CachedOption>();
                //Hard codding dosent feel good but this is not going to last for longer period and these pages will be replaced with page
                cachedOptions.Add(new CachedOption() { Type = enumHomePageItem.Patient, Selected = Program.FeatureSupported(enumAppFeature.Patient), Supported = Program.FeatureSupported(enumAppFeature.Patient) });
                cachedOptions.Add(new CachedOption() { Type = enumHomePageItem.BillingParty, Selected = Program.FeatureSupported(enumAppFeature.BillingParty), Supported = Program.FeatureSupported(enumAppFeature.BillingParty) });
                cachedOptions.Add(new CachedOption() { Type = enumHomePageItem.Doctor, Selected = Program.FeatureSupported(enumAppFeature.Doctor), Supported = Program.FeatureSupported(enumAppFeature.Doctor) });
                cachedOptions.Add(new CachedOption() { Type = enumHomePageItem.Schedule, Selected = Program.FeatureSupported(enumAppFeature.Schedule), Supported = Program.FeatureSupported(enumAppFeature.Schedule) });
                cachedOptions.Add(new CachedOption() { Type = enumHomePageItem.Questionnaire, Selected = Program.FeatureSupported(enumAppFeature.SuperQuestionnaire), Supported = Program.FeatureSupported(enumAppFeature.SuperQuestionnaire) });
                cachedOptions.Add(new CachedOption() { Type = enumHomePageItem.Aquarium, Selected = Program.FeatureSupported(enumAppFeature.Aquarium), Supported = Program.FeatureSupported(enumAppFeature.Aquarium) });
                cachedOptions.Add(new CachedOption() { Type = enumHomePageItem.CareCalls, Selected = Program.FeatureSupported(enumAppFeature.CareCalls), Supported = Program.FeatureSupported(enumAppFeature.CareCalls) });
                cachedOptions.Add(new CachedOption() { Type = enumHomePageItem.TxCardImageCapture, Selected = Program.FeatureSupported(enumAppFeature.TreatmentCardImageCapture), Supported = Program.FeatureSupported(enumAppFeature.TreatmentCardImageCapture) });
                cachedOptions.Add(new CachedOption() { Type = enumHomePageItem.CaptureSignature, Selected = Program.FeatureSupported(enumAppFeature.CaptureSignature), Supported = Program.FeatureSupported(enumAppFeature.CaptureSignature) });

                var oceanFileCacheService = Program.GetOceanCache();

                // Replaces the whole HomePageItems entry, so the defaults built above become what
                // the next Refresh reads.
                oceanFileCacheService.SetEncryptedTempData( CacheScope.Server, "HomePageItems", cachedOptions);


                // Order follows the list order: an entry shows only when both Selected and
                // Supported are true. With fresh defaults that reduces to the licensed features in
                // the fixed sequence above.
                var order = new ObservableCollection<enumHomePageItem>();

                foreach (var page in cachedOptions)
                {
                    if (page.Selected && page.Supported)
                    {
                        order.Add(page.Type);
                    }
                }

                this.OnRefreshCards(order);
            }
            catch (Exception e)
            {
                // Any exception from tracing, building, caching or raising the event ends here,
                // and the finally block still clears the busy flag.
                ExceptionHandler.HandleException(e, true);
            }
            finally
            {
                IsContentBusy = false;
            }

        }

		/// <summary>
		/// Reconciles the cached home page list with the current feature licensing and raises
		/// RefreshCards. A null or empty cache gets the nine defaults. Otherwise each of the nine
		/// item types is checked on its own: a missing type is appended with defaults, and an
		/// existing type keeps its position and Selected flag while its Supported flag is
		/// recomputed.
		/// </summary>
		private void Refresh()
        {
            var oceanFileCacheService = Program.GetOceanCache();
            var cachedOptions = oceanFileCacheService.GetEncryptedTempData<ObservableCollection<CachedOption>>( CacheScope.Server, "HomePageItems");
            // An empty cached collection is treated the same as no cache at all, so a list emptied
            // elsewhere comes back as the full default set.
            if (cachedOptions == null || cachedOptions.Count == 0)
            {
                cachedOptions = new ObservableCollection<CachedOption>();

                //Hard codding dosent feel good but this is not going to last for longer period and these pages will be replaced with page
                cachedOptions.Add(new CachedOption() { Type = enumHomePageItem.Patient, Selected = Program.FeatureSupported(enumAppFeature.Patient), Supported = Program.FeatureSupported(enumAppFeature.Patient) });
                cachedOptions.Add(new CachedOption() { Type = enumHomePageItem.BillingParty, Selected = Program.FeatureSupported(enumAppFeature.BillingParty), Supported = Program.FeatureSupported(enumAppFeature.BillingParty) });
                cachedOptions.Add(new CachedOption() { Type = enumHomePageItem.Doctor, Selected = Program.FeatureSupported(enumAppFeature.Doctor), Supported = Program.FeatureSupported(enumAppFeature.Doctor) });
                cachedOptions.Add(new CachedOption() { Type = enumHomePageItem.Schedule, Selected = Program.FeatureSupported(enumAppFeature.Schedule), Supported = Program.FeatureSupported(enumAppFeature.Schedule) });
                cachedOptions.Add(new CachedOption() { Type = enumHomePageItem.Questionnaire, Selected = Program.FeatureSupported(enumAppFeature.SuperQuestionnaire), Supported = Program.FeatureSupported(enumAppFeature.SuperQuestionnaire) });
                cachedOptions.Add(new CachedOption() { Type = enumHomePageItem.Aquarium, Selected = Program.FeatureSupported(enumAppFeature.Aquarium), Supported = Program.FeatureSupported(enumAppFeature.Aquarium) });
                cachedOptions.Add(new CachedOption() { Type = enumHomePageItem.CareCalls, Selected = Program.FeatureSupported(enumAppFeature.CareCalls), Supported = Program.FeatureSupported(enumAppFeature.CareCalls) });
                cachedOptions.Add(new CachedOption() { Type = enumHomePageItem.TxCardImageCapture, Selected = Program.FeatureSupported(enumAppFeature.TreatmentCardImageCapture), Supported = Program.FeatureSupported(enumAppFeature.TreatmentCardImageCapture) });
                cachedOptions.Add(new CachedOption() { Type = enumHomePageItem.CaptureSignature, Selected = Program.FeatureSupported(enumAppFeature.CaptureSignature), Supported = Program.FeatureSupported(enumAppFeature.CaptureSignature) });
            }
            else
            {
                #region Patients
                // Each region below follows the same pattern. Any first checks presence, so the
                // First call in the else branch cannot throw. If the cache holds two entries of
                // one type, only the first gets its Supported flag refreshed.
                if (!cachedOptions.Any(a => a.Type == enumHomePageItem.Patient))
                {
                    // Appended entries go to the end of the list, so a type added to the app later
                    // shows after the cards the user already arranged.
                    cachedOptions.Add(new CachedOption() { Type = enumHomePageItem.Patient, Selected = Program.FeatureSupported(enumAppFeature.Patient), Supported = Program.FeatureSupported(enumAppFeature.Patient) });
                }
                else
                {
                    // Only Supported is overwritten; Selected is left as cached. If a feature
                    // loses its license the card hides, and when the license returns it shows
                    // again with the user's earlier choice intact.
                    cachedOptions.Where(a => a.Type == enumHomePageItem.Patient).First().Supported = Program.FeatureSupported(enumAppFeature.Patient);
                }
                #endregion
                #region BillParty
                if (!cachedOptions.Any(a => a.Type == enumHomePageItem.BillingParty))
                {
                    cachedOptions.Add(new CachedOption() { Type = enumHomePageItem.BillingParty, Selected = Program.FeatureSupported(enumAppFeature.BillingParty), Supported = Program.FeatureSupported(enumAppFeature.BillingParty) });
                }
                else
                {
                    cachedOptions.Where(a => a.Type == enumHomePageItem.BillingParty).First().Supported = Program.FeatureSupported(enumAppFeature.BillingParty);
                }
                #endregion
                #region Doctor

                if (!cachedOptions.Any(a => a.Type == enumHomePageItem.Doctor))
                {
                    cachedOptions.Add(new CachedOption() { Type = enumHomePageItem.Doctor, Selected = Program.FeatureSupported(enumAppFeature.Doctor), Supported = Program.FeatureSupported(enumAppFeature.Doctor) });
                }
                else
                {
                    cachedOptions.Where(a => a.Type == enumHomePageItem.Doctor).First().Supported = Program.FeatureSupported(enumAppFeature.Doctor);
                }

                #endregion
                #region Schedule

                if (!cachedOptions.Any(a => a.Type == enumHomePageItem.Schedule))
                {
                    cachedOptions.Add(new CachedOption() { Type = enumHomePageItem.Schedule, Selected = Program.FeatureSupported(enumAppFeature.Schedule), Supported = Program.FeatureSupported(enumAppFeature.Schedule) });
                }
                else
                {
                    cachedOptions.Where(a => a.Type == enumHomePageItem.Schedule).First().Supported = Program.FeatureSupported(enumAppFeature.Schedule);
                }

                #endregion
                #region QuestionAnswer

                if (!cachedOptions.Any(a => a.Type == enumHomePageItem.Questionnaire))
                {
                    cachedOptions.Add(new CachedOption() { Type = enumHomePageItem.Questionnaire, Selected = Program.FeatureSupported(enumAppFeature.SuperQuestionnaire), Supported = Program.FeatureSupported(enumAppFeature.SuperQuestionnaire) });
                }
                else
                {
                    cachedOptions.Where(a => a.Type == enumHomePageItem.Questionnaire).First().Supported = Program.FeatureSupported(enumAppFeature.SuperQuestionnaire);
                }
                #endregion
                #region Aquarium

                if (!cachedOptions.Any(a => a.Type == enumHomePageItem.Aquarium))
                {
                    cachedOptions.Add(new CachedOption() { Type = enumHomePageItem.Aquarium, Selected = Program.FeatureSupported(enumAppFeature.Aquarium), Supported = Program.FeatureSupported(enumAppFeature.Aquarium) });
                }
                else
                {
                    cachedOptions.Where(a => a.Type == enumHomePageItem.Aquarium).First().Supported = Program.FeatureSupported(enumAppFeature.Aquarium);
                }
                #endregion
                #region CareCalls

                if (!cachedOptions.Any(a => a.Type == enumHomePageItem.CareCalls))
                {
                    cachedOptions.Add(new CachedOption() { Type = enumHomePageItem.CareCalls, Selected = Program.FeatureSupported(enumAppFeature.CareCalls), Supported = Program.FeatureSupported(enumAppFeature.CareCalls) });
                }
                else
                {
                    cachedOptions.Where(a => a.Type == enumHomePageItem.CareCalls).First().Supported = Program.FeatureSupported(enumAppFeature.CareCalls);
                }
                #endregion
                #region TreatmentCardImageCapture

                if (!cachedOptions.Any(a => a.Type == enumHomePageItem.TxCardImageCapture))
                {
                    cachedOptions.Add(new CachedOption() { Type = enumHomePageItem.TxCardImageCapture, Selected = Program.FeatureSupported(enumAppFeature.TreatmentCardImageCapture), Supported = Program.FeatureSupported(enumAppFeature.TreatmentCardImageCapture) });
                }
                else
                {
                    cachedOptions.Where(a => a.Type == enumHomePageItem.TxCardImageCapture).First().Supported = Program.FeatureSupported(enumAppFeature.TreatmentCardImageCapture);
                }
                #endregion
                #region Signature

                if (!cachedOptions.Any(a => a.Type == enumHomePageItem.CaptureSignature))
                {
                    cachedOptions.Add(new CachedOption() { Type = enumHomePageItem.CaptureSignature, Selected = Program.FeatureSupported(enumAppFeature.CaptureSignature), Supported = Program.FeatureSupported(enumAppFeature.CaptureSignature) });
                }
                else
                {
                    cachedOptions.Where(a => a.Type == enumHomePageItem.CaptureSignature).First().Supported = Program.FeatureSupported(enumAppFeature.CaptureSignature);
                }
                #endregion
            }

            // Saved back every time so added entries and refreshed Supported flags persist, in the
            // permanent scope ConfigHomePage's SettingsViewModel reads and writes.
            oceanFileCacheService.SetEncryptedTempData(CacheScope.Server, "HomePageItems", cachedOptions);


            // Example: cache holds Doctor (Selected) then Patient (not Selected) and every feature
            // is licensed. The other seven types are appended after them and, as new entries,
            // start Selected. Order becomes Doctor, BillingParty, Schedule, Questionnaire,
            // Aquarium, CareCalls, TxCardImageCapture, CaptureSignature, with Patient left out.
            var order = new ObservableCollection<enumHomePageItem>();

            foreach (var page in cachedOptions)
            {
                if (page.Selected && page.Supported)
                {
                    order.Add(page.Type);
                }
            }

            this.OnRefreshCards(order);
		}
        /// <summary>
        /// Raises RefreshCards only when a handler is attached; with no subscriber the computed
        /// order is dropped and nothing else changes. A new ContentEventArgs is built on every
        /// call, so handlers receive the collection built for this call only.
        /// </summary>
        private void OnRefreshCards(ObservableCollection<enumHomePageItem> order)
        {
            if (RefreshCards != null)
                RefreshCards(this, new ContentEventArgs()
                    {
                        Content = order
                    });
        }
	}
}
