/*
 * Backs a billing party's profile screen: the constructor picks the current profile from a list by
 * index, and RefreshProfile sets the entity identity, reads a per-server, per-user pull-down flag
 * and calls FindEntity. FindEntity blanks the displayed fields and starts three unawaited loads
 * for the billing party, its relationships and its balance summary, each with its own callback.
 * The relationship callback fills both RelsEntityList and the bound ItemsSource, and the balance
 * callback formats four totals. PopulateData, a base-class override, fills the name, birthday,
 * contact and balance fields from the loaded billing party. OnAppearing and OnDisappearing start
 * and cancel thumbnail loading for the relationship items.
 */
using System;
using Xamarin.Forms;
using System.Threading.Tasks;
using System.Collections.Generic;
using MineVik.DataModel.Core;
using MineVik.Utility;
using MineVik.Data.Core.Ocean;
using MineVik.DataModel.Entities;
using MineVik.DataModel.Core.Entities;
using MineVik.DataModel.Core.Financial;
using MineVik.MineVik.ViewModels;
using System.Linq;
using MineVik.MobileShared.Models;
using MineVik.DataModel.BillingParties;
using MineVik.DataModel;
using MineVik.DataModel.Core.BillingParties;

namespace MineVik.MineVik
{
    //****************************************************************************
    //****************************************************************************
    public class BillingPartyProfileViewModel : BaseProfileViewModel
    {
        #region >---< Private Fields >
        //============================================================================
        private BillingParty _billing_party;
        /// <summary>
        /// Balance lines from the last financial load; RefreshProfile replaces this with a new
        /// empty list, BalanceSummaryItemsLoaded overwrites it, and ShowBalances reads it.
        /// </summary>
        private List<IBalanceSummaryLine> _balance_summ_lines;
        /// <summary>
        /// Currency-formatted totals bound to the view; each is a single space while loading and
        /// null when its summary line is not found.
        /// </summary>
        private string total_due;
        private string total_cur_due;
        private string total_past_due;
        private string account_balance;

        /// <summary>
        /// Relationships shown in the content list; the same instance is handed to the thumbnail
        /// loader.
        /// </summary>
        private ObservableRangeCollection<Relationship> items_source;
        private DataTemplate item_template;

        private bool _balance_summary_license;
        private bool _documents_license;

        // for profile view images loader thumbnail loader
        ProfileThumbnailLoader _prof_img_loader;
        #endregion >---< Private Fields >

        #region >---< Public Properties >
        //============================================================================
        /// <summary>
        /// The entities related to this billing party
        /// </summary>
        public List<EntityListItem> RelsEntityList { get; protected set; }
        #endregion >---< Public Properties >

        #region >---< ctor >
        //============================================================================
        public BillingPartyProfileViewModel(List<EntityListItem> list, int index)
        {
            // Created first because OnAppearing and OnDisappearing call it without a null check.
            _prof_img_loader = new ProfileThumbnailLoader();

            // ListIndex must be a valid index into list, or the indexer on the next lines throws
            // before anything is loaded.
            ProfileList = list;
            ListIndex = index;
            _current_profile = ProfileList[ListIndex];
            RelsEntityList = new List<EntityListItem>();

            // ItemsSource and RelsEntityList must exist before RefreshProfile, because the loads
            // it starts end in callbacks that clear and fill them.
            ItemsSource = new ObservableRangeCollection<Relationship>();
            ItemTemplate = new DataTemplate(typeof(EntityDetailSmallCell));
            RefreshProfile();

            // Feature checks are made once here and are not repeated when the profile is
            // refreshed.
            BalanceSummaryLicense = Program.FeatureSupported(enumAppFeature.Financials);
            DocumentsLicense = Program.FeatureSupported(enumAppFeature.DMBase);
        }
        #endregion >---< ctor >

        #region >---< Public Methods >
        //============================================================================
        public override void FindEntity()
        {
            // Each displayed field is reset to a single space so values from a previously shown
            // profile do not remain while the new one loads.
            IsContentBusy = true;
            ContentIndicatorMessage = Resources.Strings.ai_loading;
            ProfileMugshot.Birthday = " ";
            ProfileMugshot.Age = " ";
            Email = " ";
            Address = " ";
            TotalDue = " ";
            TotalCurDue = " ";
            TotalPastDue = " ";
            AccountBalance = " ";

            // The three requests are started without waiting. Both the balance callback and
            // PopulateData call ShowBalances, so the totals are shown whichever finishes last.
            global::MineVik.Data.BillingParties.DataFactory.GetBillingPartyAsync(Program.GetOcean(), 
                                                                                EntityID, 
                                                                                EntityLoaded);
            global::MineVik.Data.Entities.DataFactory.GetEntityRelationshipsAsync(Program.GetOcean(), 
                                                                                EntityID, 
                                                                                enumEntityType.BillingParty, 
                                                                                LoadRelationshipsCallback);
            global::MineVik.Data.Financials.DataFactory.GetBalanceSummaryForBillingPartyAsync(Program.GetOcean(),
                                                                                            EntityID, 
                                                                                            BalanceSummaryItemsLoaded);
            base.FindEntity();
        }

        protected override void RefreshProfile()
        {
            base.RefreshProfile();
            ProfileMugshot.Name = _current_profile.Name;

            EntityID = _current_profile.ID;
            EntityType = enumEntityType.BillingParty;
            // A fresh list, so lines from the previous profile are never formatted for this one.
            _balance_summ_lines = new List<IBalanceSummaryLine>();

			var o_cache = Program.GetOceanCache();
			// The key joins "ShowPullDown", the entity type name and the last authenticated user,
			// for example "ShowPullDownBillingParty" followed by the user name. The flag is
			// therefore kept separately per user within server scope.
			ShowedPullDown = o_cache.GetEncryptedTempData<bool>(
				Data.Core.FileCache.CacheScope.Server,
				"ShowPullDown" + enumEntityType.BillingParty.ToString() +
				Program.GetActiveServer().LastUserAuthenticated);

            // FindEntity runs before OnProfileRefreshed, so the loads are already under way when
            // listeners are notified.
            FindEntity();
            OnProfileRefreshed();
        }

        public void OnAppearing()
        {
            RefreshProfileImages();
        }

        public void OnDisappearing()
        {
            // Stops thumbnail loading once the page is no longer visible; OnAppearing restarts it.
            _prof_img_loader.Cancel();
        }
        #endregion >---< Public Methods >

        #region >---< Protected Methods >
        //============================================================================
        protected override IEntity GetEntity()
        {
            // Null until EntityLoaded has stored a result, and also null if that result is not a
            // BillingParty.
            return _billing_party;
        }

        protected override enumEntityType GetEntityType()
        {
            return enumEntityType.BillingParty;
        }

        protected override ImageSource GetDefaultImagePlaceHolder()
        {
            return ImageSource.FromFile("profile_default.png");
        }
        #endregion >---< Protected Methods >

        #region >---< Private Methods >
        //============================================================================
        private void BalanceSummaryItemsLoaded(IOceanAsyncResult<List<IBalanceSummaryLine>> ar)
        {
            try
            {
                // Clear acts on the list that is about to be replaced. If the result is null, the
                // list stays empty and ShowBalances sets all four totals to null.
                _balance_summ_lines.Clear();
                if (ar != null && ar.Result != null)
                {
                    _balance_summ_lines = ar.Result;
                }
                // The billing party may have come first: its PopulateData found no lines yet.
                ShowBalances();
            }
            catch (Exception gEx)
            {
                ExceptionHandler.HandleException(gEx, true);
            }

        }

        private void EntityLoaded(IOceanAsyncResult<IBillingParty> ar)
        {
            try
            {
                // The as-cast yields null for any IBillingParty that is not a BillingParty. A null
                // ar throws here, and the handler catches it.
                _billing_party = ar.Result as BillingParty;
            }
            catch (Exception gEx)
            {
                ExceptionHandler.HandleException(gEx, true);
            }
        }

        private void LoadRelationshipsCallback(IOceanAsyncResult<List<IRelationship>> ar)
        {
            try
            {
                // Cleared even when the result is null. In that case ItemsSource keeps its
                // previous items.
                RelsEntityList.Clear();
                if (ar != null && ar.Result != null)
                {
                    List<Relationship> ris = new List<Relationship>();
                    foreach (var r in ar.Result)
                    {
                        // Only a blank description is replaced with a localized type name, and
                        // only for the five listed types; any other type keeps its blank
                        // description.
                        if (String.IsNullOrEmpty(r.Description))
                        {
                            switch (r.EntityType)
                            {
                                case enumEntityType.Patient:
                                    r.Description = Resources.Strings.et_patient;
                                    break;
                                case enumEntityType.BillingParty:
                                    r.Description = Resources.Strings.et_billing_party;
                                    break;
                                case enumEntityType.Doctor:
                                    r.Description = Resources.Strings.et_doctor;
                                    break;
                                case enumEntityType.Employee:
                                    r.Description = Resources.Strings.et_employee;
                                    break;
                                case enumEntityType.Person:
                                    r.Description = Resources.Strings.et_person;
                                    break;
                            }
                        }

                        RelsEntityList.Add(new EntityListItem()
                        {
                            ID = r.EntityID,
                            Name = r.Name
                        });
                        // The hard cast throws for any IRelationship that is not a Relationship.
                        // The catch below then abandons the whole update, leaving ItemsSource
                        // unchanged and RelsEntityList partly filled.
                        ris.Add((Relationship)r);
                    }

                    // ItemsSource is bound to the list view, so it is changed on the main thread.
                    // Clear followed by AddRange swaps in the whole new set.
                    Device.BeginInvokeOnMainThread(() => 
                    {
                        ItemsSource.Clear();
                        ItemsSource.AddRange(ris);
                    });
                }
            }
            catch (Exception gEx)
            {
                ExceptionHandler.HandleException(gEx, true);
            }
        }

        private void ShowBalances()
        {
            // Each total is the first line whose Description exactly matches the given English
            // text. Its PatientBalance is formatted with "C" in the current culture, so 125.5
            // gives "$125.50" under en-US. The null-conditional operator makes a missing line
            // produce null.
            TotalDue = _balance_summ_lines.FirstOrDefault(line => line.Description == "Total Due")?.PatientBalance.ToString("C");
            TotalCurDue = _balance_summ_lines.FirstOrDefault(line => line.Description == "Current w/ Credits")?.PatientBalance.ToString("C");
            TotalPastDue = _balance_summ_lines.FirstOrDefault(line => line.Description == "Total Past Due")?.PatientBalance.ToString("C");
            AccountBalance = _balance_summ_lines.FirstOrDefault(line => line.Description == "Account Balance")?.PatientBalance.ToString("C");
        }

        private void RefreshProfileImages()
        {
            // The loader receives the whole ItemsSource. It runs on appearing and again after
            // PopulateData, once relationships may have arrived.
            _prof_img_loader.Run(ItemsSource);
        }
        #endregion >---< Private Methods >

        #region >---< Protected Overrides >
        //============================================================================
        protected override void PopulateData()
        {
            // Birthday
            if (!NullHelpers.IsNullDate((_billing_party.BirthDate)))
            {
                // Birthday and Age are only set for a non-null birth date; otherwise they keep the
                // single-space placeholders from FindEntity.
                ProfileMugshot.Birthday = _billing_party.BirthDate.ToString(App.Locale.DateTimeFormat.ShortDatePattern);

                ProfileMugshot.Age = ProfileMugshotViewModel.CalculateAge(_billing_party.BirthDate,
                                                                          DateTime.Today);
            }

            // Name
            // Person type is "Called"
            if (!NullHelpers.IsNullString(_billing_party.Called))
            {
                // Assumes IndexName holds "Last,First". "Smith,John" with Called "Jack" gives
                // "John (Jack) Smith". The parts are not trimmed, so "Smith, John" gives " John
                // (Jack) Smith". Without a comma the name is left as it is.
                string[] splitname = _billing_party.IndexName.Split(new char[] { ',' });
                if (splitname.Length > 1)
                    ProfileMugshot.Name = splitname[1] + " (" + _billing_party.Called + ") " + splitname[0];
            }

            // Email
            Email = _billing_party.DefaultEmail;
            // Address
            Address = _billing_party.Address.Street + "\n" +
                      _billing_party.Address.City + ", " +
                      _billing_party.Address.State + " " +
                      _billing_party.Address.PostalCode;

            // An email that is only whitespace counts as missing: it is shown at half opacity and
            // disabled in the drawer.
            if (!String.IsNullOrWhiteSpace(Email))
            {
                EmailOpacity = 1;
                ShowEmailInDrawer = EmailEnabled = true;
            }
            else
            {
                EmailOpacity = 0.5;
                ShowEmailInDrawer = EmailEnabled = false;
            }
            // The drawer shows the address only when EmptyAddress is false, although the Address
            // text is built in either case.
            ShowAddressInDrawer = !EmptyAddress(_billing_party.Address);

            ShowBalances();

            // this actually adds phone number in the Drawer view component
            // this only updates the bindable
            OnAddNumbers(_numbers);
            // start context image loaders
            RefreshProfileImages();
            // The busy indicator clears only after every field above has been assigned.
            IsContentBusy = false;

            // The pull-down hint runs once per user and server. It pulls down, pulls back up after
            // one second on a thread-pool task, and only then stores true in the cache, so later
            // refreshes read true in RefreshProfile and skip it.
            if (!ShowedPullDown)
            {
                OnAutoPullDown();
                Task.Run(async () =>
                {
                    await Task.Delay(1000);
                    OnAutoPullUp();

					// set to show next time
					Program.GetOceanCache().SetEncryptedTempData<bool>(
						Data.Core.FileCache.CacheScope.Server,
						"ShowPullDown" + enumEntityType.BillingParty.ToString() +
						Program.GetActiveServer().LastUserAuthenticated, true);

                });
            }
        }
        #endregion >---< Protected Overrides >

        #region >---< Bindable Properties >
        //============================================================================
        public bool BalanceSummaryLicense
        {
            get { return _balance_summary_license; }
            // Each bindable setter raises PropertyChanged only when the value actually changes.
            protected set
            {
                if (_balance_summary_license != value)
                {
                    _balance_summary_license = value;
                    OnPropertyChanged("BalanceSummaryLicense");
                }
            }
        }

        public bool DocumentsLicense
        {
            get { return _documents_license; }
            protected set
            {
                if (_documents_license != value)
                {
                    _documents_license = value;
                    OnPropertyChanged("DocumentsLicense");
                }
            }
        }

        public string TotalDue
        {
            get { return total_due; }
            protected set
            {
                // String inequality compares by value, so setting the same text again, such as a
                // repeated single space, raises no event.
                if (total_due != value)
                {
                    total_due = value;
                    OnPropertyChanged("TotalDue");
                }
            }
        }

        public string TotalPastDue
        {
            get { return total_past_due; }
            protected set
            {
                if (total_past_due != value)
                {
                    total_past_due = value;
                    OnPropertyChanged("TotalPastDue");
                }
            }
        }

        public string TotalCurDue
        {
            get { return total_cur_due; }
            protected set
            {
                if (total_cur_due != value)
                {
                    total_cur_due = value;
                    OnPropertyChanged("TotalCurDue");
                }
            }
        }

        public string AccountBalance
        {
            get { return account_balance; }
            protected set
            {
                if (account_balance != value)
                {
                    account_balance = value;
                    OnPropertyChanged("AccountBalance");
                }
            }
        }

        /// <summary>
        /// Source holder for the item list sown in the content list view
        /// </summary>
        public ObservableRangeCollection<Relationship> ItemsSource
        {
            get { return items_source; }
            protected set
            {
                // Compared by reference; only a different collection instance raises the event,
                // and the constructor is the only shown caller of this setter.
                if (items_source != value)
                {
                    items_source = value;
                    OnPropertyChanged("ItemsSource");
                }
            }
        }

        /// <summary>
        /// Item visual declaration
        /// </summary>
        public DataTemplate ItemTemplate
        {
            get { return item_template; }
            protected set
            {
                if (item_template != value)
                {
                    item_template = value;
                    OnPropertyChanged("ItemTemplate");
                }
            }
        }
        #endregion >---< Bindable Properties >
    }
}
