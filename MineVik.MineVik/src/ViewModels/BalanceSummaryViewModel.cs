/*
 * Loads a patient's or billing party's balance lines asynchronously and turns them into formatted
 * rows for a list bound through ListTemplate and ItemsSource. The constructor sets the busy flag
 * and a loading message, then starts the fetch. When the result arrives,
 * LoadBalanceSummaryCallback refills the rows and clears the busy flag.
 */
using System;

using Xamarin.Forms;
using System.Collections.Generic;
using MineVik.MineVik.Models;
using MineVik.Data.Core.Ocean;
using MineVik.Data.Financials;
using MineVik.MineVik.Views;
using MineVik.Utility;
using MineVik.MineVik.Resources;
using MineVik.DataModel.Core;
using MineVik.Data;
using MineVik.DataModel;
using MineVik.DataModel.Core.Financial;

namespace MineVik.MineVik.ViewModels
{
    public class BalanceSummaryViewModel : BaseViewModel
    {
		private DataTemplate _list_template; 
		private List<BalanceSummaryItem> _items_source = new List<BalanceSummaryItem>();

		public BalanceSummaryViewModel (string entity_id, enumEntityType type)
		{
			IsContentBusy = true;
			ContentIndicatorMessage = Strings.ai_loading;
			ListTemplate = new DataTemplate (typeof(BalanceSummaryCell));
			SetupBalanceSummary (entity_id, type);
		} 

		void SetupBalanceSummary(string entity_id, enumEntityType type) {

			// Only Patient and BillingParty start a load. Any other type leaves the view busy with
			// an empty list.
			if (type == enumEntityType.Patient) {
				DataFactory.GetBalanceSummaryForPatientAsync (Program.GetOcean(), entity_id, new OceanAsyncCallback<List<IBalanceSummaryLine>>(LoadBalanceSummaryCallback));
			} else if (type == enumEntityType.BillingParty) {
				DataFactory.GetBalanceSummaryForBillingPartyAsync (Program.GetOcean(), entity_id, new OceanAsyncCallback<List<IBalanceSummaryLine>>(LoadBalanceSummaryCallback));
			}
		}

		/// <summary>
		/// Refills the list that already exists instead of assigning a new one. A null result, or a
		/// null Result, leaves the list empty but still clears the busy flag.
		/// </summary>
		private void LoadBalanceSummaryCallback(IOceanAsyncResult<List<IBalanceSummaryLine>> ar) {
			try {
				ItemsSource.Clear ();
				if (ar != null && ar.Result != null) {
					foreach (var line in ar.Result) {
						BalanceSummaryItem bal = new BalanceSummaryItem {
							Title = Program.LineTranslator(line.Description),
							PatientAmount = line.PatientBalance.ToString ("C"),
							InsAmount = line.InsuranceBalance.ToString ("C"),
							TotalAmount = line.TotalBalance.ToString ("C")
						};
						ItemsSource.Add (bal);
					}
				}
				// A new instance never equals the current one by reference, so the setter always
				// raises ListTemplate's change notification here.
				ListTemplate = new DataTemplate (typeof(BalanceSummaryCell));
				IsContentBusy = false;
			
			} catch (Exception ex) {
				ExceptionHandler.HandleException(ex, true);
			}
		}

		public DataTemplate ListTemplate 
		{
			get{ return _list_template; }
			protected set{ 
				// Compares by reference, so assigning the same instance raises no notification.
				if( _list_template != value ){
					_list_template = value;
					OnPropertyChanged ("ListTemplate");
				}
			}
		}

		public List<BalanceSummaryItem> ItemsSource 
		{
			get{ return _items_source; }
			protected set{ 
				if( _items_source != value ){
					_items_source = value;
					OnPropertyChanged ("ItemsSource");
				}
			}
		}
    }
}
