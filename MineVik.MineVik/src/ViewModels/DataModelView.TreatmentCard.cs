/*
 * Loads the treatment card layouts and entries for one entity through asynchronous data calls, and
 * raises the Refresh event so the view redraws its table. The constructor starts the chain. The
 * first layout comes back, its lookup fields are built, and the column-width editor is set up.
 * Colors are fetched if needed, then the entries load and RefreshTable clears the busy flag. Users
 * can save a comment-only entry that carries the values picked for lookup fields, and can resize
 * columns of any layout. Widths live in the shared Ocean cache, and a change on the displayed
 * layout sets LayoutDirty so that RefreshLayout redraws.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Linq;

using Xamarin.Forms;

using MineVik.DataModel.Core.TreatmentCard;
using MineVik.DataModel.TreatmentCard;
using MineVik.Data.TreatmentCard;
using MineVik.Utility;
using MineVik.Data.Core.Ocean;
using MineVik.Data.Ocean;
using MineVik.MineVik.Resources;

namespace MineVik.MineVik.ViewModels
{
	public class TreatmentCardModel : BaseViewModel
	{

		private string comment_text;
		string _entity_id;
		string layout_name;
      string edit_width_layout_name;
      string column_text;
      string selected_column_text;
      double column_width;
      ITreatmentCardField selected_column;

      List<ITreatmentCardField> column_items_source;
      OceanFileCache edit_width_cache;

      string show_button;
      bool show_all;
		int row_height;
		int item_count;
		List<ITreatmentCardLayout> items_source;
		List<ITreatmentCardEntry> _Entries;
		Dictionary<enumTxCardEntryType, TreatmentCardColor> _Colors;
		ITreatmentCardLayout _CurrentLayout;
      ITreatmentCardLayout _EditWidthCurrentLayout;
      /// <summary>
      /// SetupEditWidthPage raises any shown column narrower than this to exactly this, so a field
      /// width of 25 becomes 40.
      /// </summary>
      const int MINIMUM_COL_WIDTH = 40;
      /// <summary>
      /// Fields of this type are left out of the editable column list even when ShowInDOMO is set.
      /// </summary>
      const string TOOTHCHART_TYPE = "TC";
		/// <summary>
		/// Maps each lookup field (type A, O or E) of the displayed layout to the value the user
		/// picked; every key starts at "" and every key becomes a field value when a comment is
		/// saved.
		/// </summary>
		Dictionary<ITreatmentCardField, string> LookUpItemsDictionary;

      /// <summary>
      /// Set when a cached width of the displayed layout changes or the cache is cleared;
      /// RefreshLayout consumes it.
      /// </summary>
      public bool LayoutDirty { get; set; } = false;

      public event EventHandler<EventArgs> EntriesReloaded;
      public event EventHandler<EventArgs> ReturnToTreatmentCard;

      public event EventHandler<EventArgs> Refresh;

		public TreatmentCardModel(string entity_id)
		{
         // Without the feature AddCommentLicense keeps its default of false.
         if(Program.FeatureSupported(enumAppFeature.TreatmentCardEnhancements))
         {
            AddCommentLicense = true;
         }

         // Starts the asynchronous layout load; the collections it creates must exist before any
         // command below runs.
         SetupTreatmentCard(entity_id);

         // Switching layouts rebuilds the lookup fields and reloads entries; the busy flag set
         // here is cleared only when LoadEntriesCallback reaches RefreshTable.
         ChangeLayoutCommand = new Command<ITreatmentCardLayout>((ITreatmentCardLayout card) =>
			{
				IsContentBusy = true;
				ContentIndicatorMessage = Strings.ai_loading_layout;
				TreatmentCardLayout = card;
				LayoutName = TreatmentCardLayout.Description;
				BuildLookupItemDictionary();
				LoadEntries();
			});

			ShowButtonClickedCommand = new Command(parameter =>
			{
				// The button label names the mode a click would switch to: while all entries show,
				// it offers the top ten.
				ShowAll = !ShowAll;
				if (ShowAll)
					ShowButton = Strings.btn_top_ten;
				else
					ShowButton = Strings.btn_all;
				RefreshTable();
			});

			LookUpItemSelectedCommand = new Command<Tuple<ITreatmentCardField, string>>((Tuple<ITreatmentCardField, string> parameter) =>
			{
				// The indexer adds the field if it is not yet a key and overwrites any earlier
				// pick, so the last selection per field wins.
				LookUpItemsDictionary[parameter.Item1] = parameter.Item2;
			});

			// IsPageBusy stays set until CommentEntryAdded clears it on the main thread.
			SaveCommentCommand = new Command(() =>
			{
				PageIndicatorMessage = Strings.ai_saving_comment;
				IsPageBusy = true;
				SaveCommentEntry();
			});

         EditColumnChangeLayoutCommand = new Command<ITreatmentCardLayout>((ITreatmentCardLayout card) =>
			{
            SetupEditWidthPage(card);
			});

         EditColumnChangeColumnCommand = new Command<ITreatmentCardField>((ITreatmentCardField field) =>
			{
            selected_column = field;
            SelectedColumnText = selected_column.Description;
            ColumnText = selected_column.Code;

            // The cache key is the fixed prefix plus the field ID, so a field with ID 12 is stored
            // under "TreatmentCardField12".
            int cache_width = edit_width_cache.GetTreatmentCardData<int>("TreatmentCardField" + selected_column.ID);

            // A cached 0 means no width was saved, so with nothing cached and a field width of 60
            // the editor shows 60.
            ColumnWidth = cache_width != 0 ? cache_width : selected_column.Width;  
			});

         EditColumnChangeSliderCommand = new Command<int>((int width) =>
         {
            // With no column selected there is no width to edit.
            if(selected_column == null)
            {
               return;
            }
            ColumnWidth = width;  
            // The width is cached for whichever layout is being edited, even one that is not
            // displayed.
            edit_width_cache.SetTreatmentCardData<int>("TreatmentCardField" + selected_column.ID, (int) ColumnWidth);

            // Only edits to the layout currently shown (matched by ID) need a redraw, so only
            // those mark the layout dirty.
            if(_EditWidthCurrentLayout.ID == TreatmentCardLayout.ID)
            {
               LayoutDirty = true;
            }           
         });
		}

      public ICommand SaveCommentCommand { get; protected set; }
      public ICommand ChangeLayoutCommand { get; protected set; }
		public ICommand ShowButtonClickedCommand { get; protected set; }
		public ICommand LookUpItemSelectedCommand { get; protected set; }
      public ICommand EditColumnChangeLayoutCommand { get; protected set; }
      public ICommand EditColumnChangeColumnCommand { get; protected set; }
      public ICommand EditColumnChangeSliderCommand { get; protected set; }

		private void LoadEntries()
		{
			IsContentBusy = true;
			ContentIndicatorMessage = Strings.ai_loading_entries;
			// LoadEntriesCallback replaces the entry list and refreshes the table when the data
			// arrives.
			DataFactory.GetTreatmentCardEntriesAsync(Program.GetOcean(), _entity_id, TreatmentCardLayout.ID, LoadEntriesCallback);

		}

      public void RefreshLayout()
      {
         // Calls while nothing changed do nothing; clearing the flag first makes a second call a
         // no-op too.
         if(!LayoutDirty)
         {
            return;
         }

         LayoutDirty = false;
         IsContentBusy = true;
         ContentIndicatorMessage = Strings.ai_refreshing_layout;
         RefreshTable();
      }

      public void ClearTreatmentCardCache()
      {
         // After the cache is emptied the selected column shows its layout width again, and the
         // table must be redrawn with the uncached widths.
         LayoutDirty = true;  

         if(selected_column != null)
         {
            ColumnWidth = selected_column.Width;
         }
         edit_width_cache.ClearTreatmentCardCache();
      }


      #region Private Methods


		void SetupTreatmentCard(string entity_id)
		{
			IsContentBusy = true;
			ContentIndicatorMessage = Strings.ai_loading_layout;
			_entity_id = entity_id;
			ShowAll = false;
			// A single space rather than empty text is shown until a layout has loaded.
			LayoutName = " ";
			ShowButton = Strings.btn_all;
			LookUpItemsDictionary = new Dictionary<ITreatmentCardField, string>();
			LookUpItems = new List<ITreatmentCardField>();
			TreatmentCardEntries = new List<ITreatmentCardEntry>();
			RowHeight = 30;
			ItemCount = 0;


			DataFactory.GetTreatmentCardLayoutsAsync(Program.GetOcean(), entity_id, LoadLayoutsCallback);

		}

		void LoadLayoutsCallback(IOceanAsyncResult<List<ITreatmentCardLayout>> result)
		{
			try
			{
				// A null or empty result only clears the busy flag: no layout is selected, no
				// entries are requested and the width editor is not set up.
				if (result != null && result.Result != null && result.Result.Count > 0)
				{
					ItemsSource = result.Result;
					ItemCount = ItemsSource.Count;
					// The first layout becomes both the displayed layout and the one open in the
					// width editor.
					TreatmentCardLayout = ItemsSource[0];
					LayoutName = TreatmentCardLayout.Description;
					BuildLookupItemDictionary();
               SetupEditWidthPage(ItemsSource[0]);
					// Colors are fetched only while none are held; TreatmentCardColorsLoaded then
					// requests the entries, and the return prevents a second entries request.
					if (Program.FeatureSupported(enumAppFeature.TreatmentCardEnhancements))
					{
						if (TreatmentCardColors == null)
						{
							DataFactory.GetTreatmentCardColorsAsync(Program.GetOcean(), TreatmentCardColorsLoaded);
							return;
						}
					}
					DataFactory.GetTreatmentCardEntriesAsync(Program.GetOcean(), _entity_id, TreatmentCardLayout.ID, LoadEntriesCallback);
				}
				else IsContentBusy = false;
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, true);
			}
		}

		private void TreatmentCardColorsLoaded(IOceanAsyncResult<Dictionary<enumTxCardEntryType, TreatmentCardColor>> result)
		{
			// A failed color load still goes on to load entries, leaving TreatmentCardColors as it
			// was.
			if (result != null && result.Result != null)
			{
				TreatmentCardColors = result.Result;
			}
			DataFactory.GetTreatmentCardEntriesAsync(Program.GetOcean(), _entity_id, TreatmentCardLayout.ID, LoadEntriesCallback);
		}

		void LoadEntriesCallback(IOceanAsyncResult<List<ITreatmentCardEntry>> ar)
		{
			try
			{
				// The same list instance is cleared and refilled, so no PropertyChanged fires for
				// TreatmentCardEntries; the view learns of new entries only through the Refresh
				// event raised by RefreshTable.
				TreatmentCardEntries.Clear();
				if (ar != null && ar.Result != null && ar.Result.Count > 0)
				{
					TreatmentCardEntries.AddRange(ar.Result);
				}
				RefreshTable();
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, true);
			}
		}

		#region Helper methods

		void RefreshTable()
		{
			IsContentBusy = false;
			OnRefreshTable();
		}

		private void BuildLookupItemDictionary()
		{
			try
			{
				// Fields whose lookup items are not loaded yet are added to LookUpItems later by
				// LookUpItemsLoaded, so LookUpItems may end up in a different order from the
				// layout.
				LookUpItemsDictionary.Clear();
				LookUpItems.Clear();
				for (int i = 0; i < TreatmentCardLayout.Fields.Count(); i++)
				{
					var field = TreatmentCardLayout.Fields[i];
					// A field whose type is not A, O or E is skipped. Every field of those types
					// becomes a lookup, so an A field after any other type is still included.
					if (field.Type != "A" && field.Type != "O" && field.Type != "E")
						continue;

					LookUpItemsDictionary.Add(field, "");
					// Either way the field is already a dictionary key with value "", so it is
					// saved even if its items never arrive.
					if (!field.LookupItems.IsLoaded)
						DataFactory.GetTreatmentCardFieldLookupItemsAsync(Program.GetOcean(), field, LookUpItemsLoaded);
					else
						LookUpItems.Add(field);
				}
			}
			catch(Exception ex)
			{
				ExceptionHandler.HandleException(ex, true);
			}
		}

		void LookUpItemsLoaded(IOceanAsyncResult<ITreatmentCardField> result)
		{
			if (result != null && result.Result != null)
			{
				ITreatmentCardField field = result.Result;
				// A blank first item lets the user choose no value, which matches the "" the
				// dictionary starts with.
				field.LookupItems.Insert(0, new TreatmentCardFieldLookupItem() { Value = "" });
				LookUpItems.Add(field);
			}
		}

      void SetupEditWidthPage(ITreatmentCardLayout layout)
      {
         _EditWidthCurrentLayout = layout;
         EditWidthLayoutName = _EditWidthCurrentLayout.Description;

         // A new list each time makes the setter raise ColumnItemsSource change notification
         // rather than mutating the list the view is bound to.
         ColumnItemsSource = new List<ITreatmentCardField>();
         edit_width_cache = Program.GetOceanCache();
         int cache_width;

			foreach (ITreatmentCardField field in _EditWidthCurrentLayout.Fields)
         {
				// Only fields shown in DOMO that are not tooth-chart fields can have their width
				// edited.
				if (field.ShowInDOMO && field.Type != TreatmentCardModel.TOOTHCHART_TYPE)
            {
               if(field.Width < TreatmentCardModel.MINIMUM_COL_WIDTH)
               {
						field.Width = TreatmentCardModel.MINIMUM_COL_WIDTH;
               }

               ColumnItemsSource.Add(field);
            }
         }

         // The first eligible column is preselected so the slider has a column to act on.
         if(ColumnItemsSource.Count > 0)
         {
            selected_column = ColumnItemsSource[0];
            ColumnText = selected_column.Code;
            SelectedColumnText = selected_column.Description;
         }

         // If no field qualified, selected_column still holds whatever column was picked before;
         // it is null until some layout has had an editable column, and then there is no width to
         // show.
         if(selected_column != null)
         {
            cache_width = edit_width_cache.GetTreatmentCardData<int>("TreatmentCardField" + selected_column.ID);
            ColumnWidth = cache_width != 0 ? cache_width : selected_column.Width;  
         }
      }



		void SaveCommentEntry()
		{
			List<TxCardFieldValue> fieldvalues = new List<TxCardFieldValue>();
			// One value per lookup field is sent, including "" for fields the user left untouched.
			foreach (ITreatmentCardField field in LookUpItemsDictionary.Keys)
			{
				string v = LookUpItemsDictionary[field];
				TxCardFieldValue fv = new TxCardFieldValue();
				fv.FieldID = field.ID;
				fv.Value = v;
				fieldvalues.Add(fv);

			}
			AddCommentEntry(fieldvalues.ToArray(), CommentText);
		}




		void AddCommentEntry(TxCardFieldValue[] fieldvalues, string comment)
		{
			try
			{
				TxCardEntry entry = new TxCardEntry();
				entry.PatientID = _entity_id;
				entry.Comment = comment;
				// The entry is stamped with the authenticated employee, typed as comment-only and
				// tied to the displayed layout, not the one open in the width editor.
				entry.EmployeeID = global::MineVik.Data.Security.DataFactory.AuthenticatedEmpID;
				entry.EntryType = enumTxCardEntryType.btCommentOnly;
				entry.FieldValues = fieldvalues;
				entry.LayoutID = TreatmentCardLayout.ID;
				DataFactory.AddEntryAsync(Program.GetOcean(), entry, CommentEntryAdded);
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex, true);
			}
		}

		private void CommentEntryAdded(IOceanAsyncResult<bool> result)
		{
			// All UI state changes from the save result are made on the main thread.
			Device.BeginInvokeOnMainThread(() =>
			{
				IsPageBusy = false;
				// On success the text is cleared, entries reload and the view is told to go back;
				// on failure a toast is shown and the typed comment is kept.
				if (result.Result)
				{
					CommentText = "";
					LoadEntries();
					OnReturnToTreatmentCard();
				}
				else OnToastMessage(Strings.tm_treat_entry_not_saved);
			});
		}

		void OnEntriesReloaded()
		{
			if (EntriesReloaded != null)
			{
				EntriesReloaded(this, EventArgs.Empty);
			}
		}
		#endregion

		void OnReturnToTreatmentCard()
		{
			if (ReturnToTreatmentCard != null)
			{
				ReturnToTreatmentCard(this, EventArgs.Empty);
			}
		}

		#endregion

		#region Properties

		/// <summary>
		/// Bound by the view to decide whether adding comments is offered; set once in the
		/// constructor from the feature check.
		/// </summary>
		public bool AddCommentLicense
		{
			get { return _add_comment_license; }
			protected set
			{
				if (_add_comment_license != value)
				{
					_add_comment_license = value;
					OnPropertyChanged("AddCommentLicense");
				}
			}
		}  
		bool _add_comment_license;


		/// <summary>
		/// Holds only the lookup fields whose items are loaded and ready to be offered to the user.
		/// </summary>
		public List<ITreatmentCardField> LookUpItems { get; protected set; }
      public string LayoutName
		{
			get { return layout_name; }
			protected set
			{
				if (layout_name != value)
				{
					layout_name = value;
					OnPropertyChanged("LayoutName");
				}
			}
		}
      public string EditWidthLayoutName
      {
         get { return edit_width_layout_name; }
         protected set
         {
            if (edit_width_layout_name != value)
            {
               edit_width_layout_name = value;
               OnPropertyChanged("EditWidthLayoutName");
            }
         }
      }
      public string SelectedColumnText
      {
         get { return selected_column_text; }
         protected set
         {
            if (selected_column_text != value)
            {
               selected_column_text = value;
               OnPropertyChanged("SelectedColumnText");
            }
         }
      }
      public string ColumnText
      {
         get { return column_text; }
         protected set
         {
            if (column_text != value)
            {
               column_text = value;
               OnPropertyChanged("ColumnText");
            }
         }
      }
      /// <summary>
      /// Holds the width shown for the selected column, taken from the cache when it has a nonzero
      /// value and from the field otherwise.
      /// </summary>
      public double ColumnWidth
      {
         get { return column_width; }
         protected set
         {
            if (column_width != value)
            {
               column_width = value;
               OnPropertyChanged("ColumnWidth");
            }
         }
      }
		public string ShowButton
		{
			get { return show_button; }
			protected set
			{
				if (show_button != value)
				{
					show_button = value;
					OnPropertyChanged("ShowButton");
				}
			}
		}
		public int RowHeight
		{
			get { return row_height; }
			protected set
			{
				if (row_height != value)
				{
					row_height = value;
					OnPropertyChanged("RowHeight");
				}
			}
		}
		public int ItemCount
		{
			get { return item_count; }
			protected set
			{
				if (item_count != value)
				{
					item_count = value;
					OnPropertyChanged("ItemCount");
				}
			}
		}
		public List<ITreatmentCardLayout> ItemsSource
		{
			get { return items_source; }
			protected set
			{
				if (items_source != value)
				{
					items_source = value;
					OnPropertyChanged("ItemsSource");
				}
			}
		}
		public ITreatmentCardLayout TreatmentCardLayout
		{
			get { return _CurrentLayout; }
			protected set
			{
				if (_CurrentLayout != value)
				{
					_CurrentLayout = value;
					OnPropertyChanged("TreatmentCardLayout");
				}
			}
		}
		public List<ITreatmentCardEntry> TreatmentCardEntries
		{
			get { return _Entries; }
			protected set
			{
				if (_Entries != value)
				{
					_Entries = value;
					OnPropertyChanged("TreatmentCardEntries");
				}
			}
		}
		public Dictionary<enumTxCardEntryType, TreatmentCardColor> TreatmentCardColors
		{
			get { return _Colors; }
			protected set
			{
				if (_Colors != value)
				{
					_Colors = value;
					OnPropertyChanged("TreatmentCardColors");
				}
			}
		}
      public List<ITreatmentCardField> ColumnItemsSource
      {
         get { return column_items_source; }
         protected set
         {
            if (column_items_source != value)
            {
               column_items_source = value;
               OnPropertyChanged("ColumnItemsSource");
            }
         }
      }
		public string CommentText
		{
			get { return comment_text; }
			set
			{
				if (comment_text != value)
				{
					comment_text = value;
					OnPropertyChanged("CommentText");
				}
			}
		}
		public bool ShowAll
		{
			get { return show_all; }
			set
			{
				if (show_all != value)
				{
					show_all = value;
					OnPropertyChanged("ShowAll");
				}
			}
		}

		#endregion

      #region Events

      /// <summary>
      /// The view redraws its table in response to this event; it is the only signal sent after
      /// entries or widths change.
      /// </summary>
      void OnRefreshTable()
    {
        if (Refresh != null)
		{
            Refresh(this, EventArgs.Empty);
		}
    }
		#endregion
	}
}
