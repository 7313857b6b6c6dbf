/*
 * Loads the relationships of a patient entity and splits them into two grouped sections: billing
 * parties and every other relationship type. The constructor raises the busy indicator and starts
 * the asynchronous load. The callback fills in localized descriptions and builds the two item
 * lists, plus two parallel lists of IDs and names. It then posts a Grouping for each non-empty
 * section to ItemsSource on the main thread. There is one ProfileThumbnailLoader per section. Both
 * run after loading and on OnAppearing, and OnDisappearing cancels both, so the page must forward
 * its appearance events.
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
using MineVik.DataModel.Core;
using MineVik.MineVik.Models;

namespace MineVik.MineVik.ViewModels
{
	public class BillingPartiesAndRelsViewModel:BaseViewModel
	{
		/// <summary>
		/// Stored as an int in each item's GroupType to mark which section the item belongs to.
		/// </summary>
		public enum ReferralItemGroupType { BILLING_PARTY = 0, RELATIONSHIP = 1 }

		private string EntityID;
		/// <summary>
		/// Assigned only inside the callback loop, so each field stays null when its section has no
		/// items. The grouping step and RefreshProfileImages both read these references.
		/// </summary>
		List<BillingPartyReferralItem> billing_party_list;
		List<BillingPartyReferralItem> other_items_list;
		ObservableRangeCollection<Grouping<String, BillingPartyReferralItem>> items_source;

		/// <summary>
		/// ID and name of each billing-party relationship, in the same order as billing_party_list,
		/// rebuilt by the callback.
		/// </summary>
		public List<EntityListItem> BillingPartyEntityList {
			get;
			protected set;
		}

		public List<EntityListItem> RelationshipEntityList {
			get;
			protected set;
		}

		public BillingPartiesAndRelsViewModel (string entity_id)
		{
			// Separate loaders let each section's thumbnails be fetched and cancelled
			// independently.
			_prof_bp_loader = new ProfileThumbnailLoader ();
			_prof_other_loader = new ProfileThumbnailLoader ();
			ItemsSource = new ObservableRangeCollection<Grouping<string, BillingPartyReferralItem>> ();
			BillingPartyEntityList = new List<EntityListItem> ();
			RelationshipEntityList = new List<EntityListItem> ();
			EntityID = entity_id;

			IsContentBusy = true;
			ContentIndicatorMessage = Resources.Strings.ai_loading;

			SetupBillingPartiesAndRels ();
		}

        void SetupBillingPartiesAndRels()
        {
            // The query always uses the patient entity type for EntityID.
            global::MineVik.Data.Entities.DataFactory.GetEntityRelationshipsAsync(Program.GetOcean(), EntityID, DataModel.Core.enumEntityType.etPatient, LoadRelationshipsCallback);
        }

        public void OnAppearing ()
		{
			// Restarts thumbnail loading when the page shows again after OnDisappearing cancelled
			// it.
			RefreshProfileImages ();
		}

		public void OnDisappearing ()
		{
			_prof_bp_loader.Cancel ();
			_prof_other_loader.Cancel ();       
    }

        void LoadRelationshipsCallback(global::MineVik.Data.Core.Ocean.IOceanAsyncResult<List<IRelationship>> ar)
        {
            try
            {
                // Cleared before the null check, so a null result leaves both lists empty.
                BillingPartyEntityList.Clear();
                RelationshipEntityList.Clear();

                if (ar != null && ar.Result != null)
                {
                    List<BillingPartyReferralItem> new_bp_items = new List<BillingPartyReferralItem>();
                    List<BillingPartyReferralItem> new_other_items = new List<BillingPartyReferralItem>();

                    foreach (global::MineVik.DataModel.Core.Entities.IRelationship rels in ar.Result)
                    {

                        // An empty description gets a localized name for the entity type, and
                        // types outside the switch keep an empty description. A non-empty
                        // description is passed through LineTranslator.
                        if (String.IsNullOrEmpty(rels.Description))
                        {
                            switch (rels.EntityType)
                            {
                                case DataModel.Core.enumEntityType.etPatient:
                                    rels.Description = Resources.Strings.et_patient;
                                    break;
                                case DataModel.Core.enumEntityType.etBillingParty:
                                    rels.Description = Resources.Strings.et_billing_party;
                                    break;
                                case DataModel.Core.enumEntityType.etDoctor:
                                    rels.Description = Resources.Strings.et_doctor;
                                    break;
                                case DataModel.Core.enumEntityType.etEmployee:
                                    rels.Description = Resources.Strings.et_employee;
                                    break;
                                case DataModel.Core.enumEntityType.etPerson:
                                    rels.Description = Resources.Strings.et_person;
                                    break;
                                default:
                                    break;
                            }
                        }
                        else
                            rels.Description = Program.LineTranslator(rels.Description);

                        // Billing parties go to the first section and every other type goes to the
                        // second.
                        if (rels.EntityType == DataModel.Core.enumEntityType.etBillingParty)
                        {

                            // Assumes each IRelationship is a concrete Relationship. Any other
                            // implementation throws InvalidCastException, which stops the loop and
                            // lands in the catch.
                            global::MineVik.DataModel.Entities.Relationship brels = (global::MineVik.DataModel.Entities.Relationship)rels;

                            BillingPartyEntityList.Add(new EntityListItem() { ID = rels.EntityID, Name = rels.Name });
                            // The description goes through LineTranslator again before it is
                            // copied into the item.
                            rels.Description = Program.LineTranslator(rels.Description);
                            new_bp_items.Add(new BillingPartyReferralItem() { Name = brels.Name, Description = brels.Description, EntityID = brels.EntityID, EntityType = brels.EntityType, GroupType = (int)ReferralItemGroupType.BILLING_PARTY });
                            // Reassigned on every billing-party iteration, but always to the same
                            // list. After the loop the field references new_bp_items if at least
                            // one billing party was seen.
                            billing_party_list = new_bp_items;
                        }
                        else
                        {

                            global::MineVik.DataModel.Entities.Relationship brels = (global::MineVik.DataModel.Entities.Relationship)rels;

                            RelationshipEntityList.Add(new EntityListItem() { ID = rels.EntityID, Name = rels.Name });
                            rels.Description = Program.LineTranslator(rels.Description);
                            new_other_items.Add(new BillingPartyReferralItem() { Name = brels.Name, Description = brels.Description, EntityID = brels.EntityID, EntityType = brels.EntityType, GroupType = (int)ReferralItemGroupType.RELATIONSHIP });
                            other_items_list = new_other_items;
                        }
                    }
                }

                // Cleared before the groups are added, because adding them is only posted to the
                // main thread here.
                IsContentBusy = false;
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {

                    // A section header is added only when its list has items. ItemsSource is not
                    // cleared first, so another callback on the same instance would append more
                    // groups.
                    if (billing_party_list != null && billing_party_list.Count > 0)
                        ItemsSource.Add(new Grouping<string, BillingPartyReferralItem>(Resources.Strings.lh_billing_parties, billing_party_list));

                    if (other_items_list != null && other_items_list.Count > 0)
                        ItemsSource.Add(new Grouping<string, BillingPartyReferralItem>(Resources.Strings.lh_other, other_items_list));

                });
                // Runs right after the post, so thumbnail loading can begin before the groups
                // reach ItemsSource.
                RefreshProfileImages();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }
        }

        //--- Profile image stuff ---
        ProfileThumbnailLoader _prof_bp_loader, _prof_other_loader;

		void RefreshProfileImages()
		{
			// Each loader gets its own section's list, which is null when that section had no
			// items.
			_prof_bp_loader.Run (billing_party_list);
			_prof_other_loader.Run (other_items_list);
		}

		//--- ItemsSource ---
		public ObservableRangeCollection<Grouping<String, BillingPartyReferralItem>> ItemsSource {
			get {  return items_source; }
			protected set { 
				if (items_source != value) {
					items_source = value;
					OnPropertyChanged ("ItemsSource");
				}
			}
		}
	}
}
