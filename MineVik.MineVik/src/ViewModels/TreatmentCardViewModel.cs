/*
 * Builds the state of a treatment card screen for one entity ID and exposes it to a view through
 * change-notifying properties, commands and events. Construction starts a chain of async
 * callbacks: layouts load, then the first layout becomes both the displayed layout and the
 * column-width layout, then colors may load, then entries load and the table is redrawn through
 * Refresh. Once entries arrive, treatment notes may load. Commands switch layouts, toggle how many
 * rows show, record lookup choices and save a comment entry built from those choices. Column
 * widths are edited into an OceanFileCache keyed by field ID, and LayoutDirty tells RefreshLayout
 * when the displayed table needs redrawing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MineVik.Data.Core.Ocean;
using MineVik.DataModel;
using MineVik.Data.TreatmentCard;
using MineVik.DataModel.Core.TreatmentCard;
using MineVik.DataModel.TreatmentCard;
using MineVik.Utility;
using Xamarin.Forms;
using MineVik.Telemetry;
using MineVik.Data;
using RtfPipe;

namespace MineVik.MineVik.ViewModels
{
    /// <summary>
    /// Every property setter below raises PropertyChanged only when the new value differs. For
    /// lists and dictionaries that comparison is by reference, so changing their contents in place
    /// raises nothing.
    /// </summary>
    public class TreatmentCardViewModel : BaseViewModel
	{
        #region Private Fields
        private string comment_text;
        private string _entity_id;
        private string layout_name;
        private string edit_width_layout_name;
        private string column_text;
        private string selected_column_text;
        private double column_width;
        private ITreatmentCardField selected_column;
        private List<ITreatmentCardField> column_items_source;
        /// <summary>
        /// Assigned in SetupEditWidthPage, so the slider command and ClearTreatmentCardCache need a
        /// layout to have loaded first.
        /// </summary>
        private Data.Ocean.OceanFileCache edit_width_cache;
        string show_button;
        bool show_all;
        int row_height;
        int item_count;
        List<ITreatmentCardLayout> items_source;
        List<ITreatmentCardEntry> _Entries;
        /// <summary>
        /// Fetched at most once per layouts load. LoadLayoutsCallback requests it only while this
        /// is still null.
        /// </summary>
        Dictionary<enumTxCardEntryType, TreatmentCardColor> _Colors;
        ITreatmentCardLayout _CurrentLayout;
        ITreatmentCardLayout _EditWidthCurrentLayout;
        /// <summary>
        /// SetupEditWidthPage raises any smaller field width to this value. For example, a width of
        /// 25 becomes 40.
        /// </summary>
        const int MINIMUM_COL_WIDTH = 40;
        /// <summary>
        /// Fields of this type are left out of the column list on the width-editing page.
        /// </summary>
        const string TOOTHCHART_TYPE = "TC";
        /// <summary>
        /// Maps each lookup field of the displayed layout to the value chosen for it, starting at
        /// "". SaveCommentEntry sends every key, so a field the user never touched is saved with
        /// "".
        /// </summary>
        Dictionary<ITreatmentCardField, string> LookUpItemsDictionary;
        bool _add_comment_license;
        bool has_tx_notes;
        TextType lbl_txt_type;
        string tx_notes_txt;
        /// <summary>
        /// Set when a column width of the displayed layout changes or the cache is cleared.
        /// RefreshLayout reads it and resets it.
        /// </summary>
        public bool LayoutDirty { get; set; }
        public event EventHandler<EventArgs> EntriesReloaded;
        /// <summary>
        /// Raised after a comment entry has been saved successfully.
        /// </summary>
        public event EventHandler<EventArgs> ReturnToTreatmentCard;
        /// <summary>
        /// Raised by OnRefreshTable, which is the view's cue to redraw the table from
        /// TreatmentCardEntries.
        /// </summary>
        public event EventHandler<EventArgs> Refresh;

        /// <summary>
        /// Lookup fields whose items are available. Fields already loaded are added at once and the
        /// others are added as their loads complete, so this order can differ from the layout's
        /// field order.
        /// </summary>
        public List<ITreatmentCardField> LookUpItems { get; protected set; }
        #endregion
        /// <summary>
        /// The comment license needs both the feature and the user's right. SetupTreatmentCard only
        /// starts the async load; the data arrives later through the callbacks.
        /// </summary>
        public TreatmentCardViewModel(string entity_id)
		{
            HasTxNotes = false;
            AddCommentLicense = Program.FeatureSupported(enumAppFeature.TreatmentCardEnhancements) && Program.HasRightsTo(global::MineVik.DataModel.AppRights.AvailableRightsEnumerations.AvailableRights.AddTxCardNote);
            SetupTreatmentCard(entity_id);
            //inline code on purpose
            ChangeLayoutCommand = new Command<ITreatmentCardLayout>((ITreatmentCardLayout card) =>
            {
                // Switches the displayed layout only. The width-editing page keeps its own layout,
                // and colors already loaded are reused.
                IsContentBusy = true;
                ContentIndicatorMessage = global::MineVik.MineVik.Resources.Strings.ai_loading_layout;
                TreatmentCardLayout = card;
                LayoutName = TreatmentCardLayout.Description;
                BuildLookupItemDictionary();
                LoadEntries();
            });
            ShowButtonClickedCommand = new Command((parameter) =>
            {
                // The button label names the other choice. While all rows show it reads "top ten",
                // otherwise "all".
                ShowAll = !ShowAll;
                if (ShowAll) { ShowButton = global::MineVik.MineVik.Resources.Strings.btn_top_ten; }
                else { ShowButton = global::MineVik.MineVik.Resources.Strings.btn_all;}
                RefreshTable();
            });
            LookUpItemSelectedCommand = new Command<Tuple<ITreatmentCardField, string>>((parameter) =>
            {
                //have to replace the ITreatmentCardField this way in case of the blank field
                LookUpItemsDictionary[parameter.Item1] = parameter.Item2;
            });
            SaveCommentCommand = new Command(() =>
            {
                // Uses the page-level indicator, which CommentEntryAdded clears whether or not the
                // save succeeded.
                PageIndicatorMessage = global::MineVik.MineVik.Resources.Strings.ai_saving_comment;
                IsPageBusy = true;
                SaveCommentEntry();
            });

            EditColumnChangeLayoutCommand = new Command<ITreatmentCardLayout>((ITreatmentCardLayout card) => {
                // Changes only the layout being edited for widths, not the layout shown in the
                // table.
                SetupEditWidthPage(card);
            });

            EditColumnChangeColumnCommand = new Command<ITreatmentCardField>((ITreatmentCardField field) => {
                selected_column = field;
                SelectedColumnText = selected_column.Description;
                ColumnText = selected_column.Code;
                // Shows the cached width when one exists, otherwise the field's own width.
                ColumnWidth = CachedColumnWidth(edit_width_cache, selected_column);
            });

            EditColumnChangeSliderCommand = new Command<int>((width) => {
                // With no column selected there is no width to edit.
                if (selected_column == null) {
                    return;
                }
                ColumnWidth = width;
                // Writes under the same key CachedColumnWidth reads. For example, setting field 7
                // to 120 stores 120 under "TreatmentCardField7".
                edit_width_cache.SetTreatmentCardData<int>("TreatmentCardField" + selected_column.ID, (int)ColumnWidth);
                // Layouts are matched by ID. Editing the widths of a layout that is not displayed
                // does not mark the table for redrawing.
                if (_EditWidthCurrentLayout.ID == TreatmentCardLayout.ID) {
                    LayoutDirty = true;
                }
            });
		}

        public System.Windows.Input.ICommand SaveCommentCommand { get; protected set; }
        public  System.Windows.Input.ICommand ChangeLayoutCommand { get; protected set; }
        public System.Windows.Input.ICommand ShowButtonClickedCommand { get; protected set; }
        public System.Windows.Input.ICommand LookUpItemSelectedCommand { get; protected set; }
        public System.Windows.Input.ICommand EditColumnChangeLayoutCommand { get; protected set; }
        public System.Windows.Input.ICommand EditColumnChangeColumnCommand { get; protected set; }
        public System.Windows.Input.ICommand EditColumnChangeSliderCommand { get; protected set; }
        public void EnteredTxNotes()
        {
            // Records a telemetry page view for the treatment notes page.
            RecordPageLoad(DoMoPageView.TxNotes, GetType().Name);
        }

        /// <summary>
        /// Requests entries for the current layout. LoadEntriesCallback later clears the busy
        /// indicator through RefreshTable.
        /// </summary>
        void LoadEntries()
        {
            IsContentBusy = true;
            ContentIndicatorMessage = global::MineVik.MineVik.Resources.Strings.ai_loading_entries;
            DataFactory.GetTreatmentCardEntriesAsync(Program.GetOcean(), _entity_id, TreatmentCardLayout.ID, LoadEntriesCallback);
        }

        /// <summary>
        /// Does nothing unless a width change or a cache clear marked the layout dirty. The flag is
        /// reset first, so a second call without a new change does nothing.
        /// </summary>
        public void RefreshLayout()
        {
            if (!LayoutDirty) {
                return;
            }
            LayoutDirty = false;
            IsContentBusy = true;
            ContentIndicatorMessage = global::MineVik.MineVik.Resources.Strings.ai_refreshing_layout;
            RefreshTable();
        }

        /// <summary>
        /// Marks the table dirty so the next RefreshLayout redraws it without cached widths. The
        /// selected column's shown width goes back to the field's own width, which may already have
        /// been raised to the minimum.
        /// </summary>
        public void ClearTreatmentCardCache()
        {
            LayoutDirty = true;
            if (selected_column != null) {
                ColumnWidth = selected_column.Width;
            }
            edit_width_cache.ClearTreatmentCardCache();
        }

        /// <summary>
        /// Resets the shown state to empty lists and defaults before the layouts request, so
        /// bindings have non-null collections while loading.
        /// </summary>
        void SetupTreatmentCard(string entity_id)
        {
            IsContentBusy = true;
            ContentIndicatorMessage = global::MineVik.MineVik.Resources.Strings.ai_loading_layout;
            _entity_id = entity_id;
            ShowAll = false;
            LayoutName = " ";
            ShowButton = global::MineVik.MineVik.Resources.Strings.btn_all;
            LookUpItemsDictionary = new Dictionary<ITreatmentCardField, string>();
            LookUpItems = new List<ITreatmentCardField>();
            TreatmentCardEntries = new List<ITreatmentCardEntry>();
            RowHeight = 30;
            ItemCount = 0;
            // The result arrives in LoadLayoutsCallback.
            DataFactory.GetTreatmentCardLayoutsAsync(Program.GetOcean(), entity_id, LoadLayoutsCallback);
        }

        /// <summary>
        /// A null or empty result only clears the busy indicator, leaving no layout selected.
        /// Otherwise the first layout drives both the table and the width page. Exceptions go to
        /// ExceptionHandler.
        /// </summary>
        void LoadLayoutsCallback(IOceanAsyncResult<List<ITreatmentCardLayout>> result)
        {
            try
            {
                if (result != null && result.Result != null && result.Result.Count > 0)
                {
                    ItemsSource = result.Result;
                    ItemCount = ItemsSource.Count;
                    TreatmentCardLayout = ItemsSource[0];
                    LayoutName = TreatmentCardLayout.Description;
                    BuildLookupItemDictionary();
                    SetupEditWidthPage(ItemsSource[0]);
                    // Colors are loaded first when the feature is on and none are held yet.
                    // TreatmentCardColorsLoaded then loads the entries. In every other case
                    // entries are requested directly.
                    if (Program.FeatureSupported(enumAppFeature.TreatmentCardEnhancements) && TreatmentCardColors == null) {
                        DataFactory.GetTreatmentCardColorsAsync(Program.GetOcean(), TreatmentCardColorsLoaded);
                    } else {
                        DataFactory.GetTreatmentCardEntriesAsync(Program.GetOcean(), _entity_id, TreatmentCardLayout.ID, LoadEntriesCallback);
                    }
                }
                else
                {
                    IsContentBusy = false;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Entries are requested even when the color result is empty, so a failed color load still
        /// shows the table, and TreatmentCardColors stays as it was.
        /// </summary>
        void TreatmentCardColorsLoaded(IOceanAsyncResult<Dictionary<enumTxCardEntryType, TreatmentCardColor>> result)
        {
            if (result != null && result.Result != null) {
                TreatmentCardColors = result.Result;
            }
            DataFactory.GetTreatmentCardEntriesAsync(Program.GetOcean(), _entity_id, TreatmentCardLayout.ID, LoadEntriesCallback);
        }

        /// <summary>
        /// The entries list is cleared and refilled in place, so TreatmentCardEntries raises no
        /// property change. The view learns of the new rows through the Refresh event.
        /// </summary>
        void LoadEntriesCallback(IOceanAsyncResult<List<ITreatmentCardEntry>> ar)
        {
            try
            {
                TreatmentCardEntries.Clear();
                if (ar != null && ar.Result != null && ar.Result.Count > 0)
                {
                    TreatmentCardEntries.AddRange(ar.Result);
                }
                RefreshTable();
                // Notes are requested after every entries load, including the reload after a
                // comment is saved. Guid.Parse throws for an ID that is not a GUID, and the catch
                // below handles that.
                if (Program.FeatureSupported(enumAppFeature.TxNotes))
                {
                    DataFactory.GetPatientTreatmentNotesAsync(Program.GetOcean(), Guid.Parse(_entity_id), PatientTreatmentNotesLoaded);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// A null or empty notes result leaves HasTxNotes and the text unchanged.
        /// </summary>
        void PatientTreatmentNotesLoaded(IOceanAsyncResult<string> result)
        {
            if (result != null)
            {
                try
                {
                    if (!String.IsNullOrEmpty(result.Result))
                    {
                        TxNotesTxt = result.Result;
                        LblTextType = TextType.Text;
                        // Text containing an RTF header is converted to HTML with RtfPipe and the
                        // label switched to HTML rendering. Anything else is shown as plain text.
                        if (TxNotesTxt.Contains("{\\rtf1\\"))
                        {
                            TxNotesTxt = Rtf.ToHtml(TxNotesTxt);
                            LblTextType = TextType.Html;
                        }
                        HasTxNotes = true;
                    }
                }
                catch (Exception ex)
                {
                    ExceptionHandler.HandleException(ex);
                }
            }
        }

        /// <summary>
        /// Clears the busy indicator before raising Refresh, so the redrawn table is no longer
        /// covered.
        /// </summary>
        void RefreshTable()
        {
            IsContentBusy = false;
            OnRefreshTable();
        }


        /// <summary>
        /// Rebuilds both lookup collections for the displayed layout. Fields whose items are not
        /// yet loaded are requested here and added later in LookUpItemsLoaded. A repeated field in
        /// the layout would make Dictionary.Add throw, and the catch below handles that.
        /// </summary>
        void BuildLookupItemDictionary()
        {
            try
            {
                LookUpItemsDictionary.Clear();
                LookUpItems.Clear();
                for (int i = 0; i < TreatmentCardLayout.Fields.Count(); i++)
                {
                    ITreatmentCardField field = TreatmentCardLayout.Fields[i];
                    // Only lookup-type fields ("A", "O", "E") are collected. A field of any other
                    // type is skipped, so lookup fields placed after it are still collected.
                    if (field.Type == "A" || field.Type == "O" || field.Type == "E")
                    {
                        LookUpItemsDictionary.Add(field, "");
                        if (!field.LookupItems.IsLoaded) {
                            DataFactory.GetTreatmentCardFieldLookupItemsAsync(Program.GetOcean(), field, LookUpItemsLoaded);
                        } else {
                            LookUpItems.Add(field);
                        }
                    } else {
                        continue;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Inserts a blank item at index 0 so an empty value can be picked for the field. Fields
        /// whose items were already loaded are added in BuildLookupItemDictionary without this
        /// insert.
        /// </summary>
        void LookUpItemsLoaded(IOceanAsyncResult<ITreatmentCardField> result)
        {
            if (result != null && result.Result != null) {
                ITreatmentCardField field = result.Result;
                field.LookupItems.Insert(0, new TreatmentCardFieldLookupItem() { Value = "" });
                LookUpItems.Add(field);
            }
        }

        /// <summary>
        /// Builds a new column list each time. It keeps only fields shown in DOMO that are not
        /// tooth chart fields.
        /// </summary>
        void SetupEditWidthPage(ITreatmentCardLayout layout) {
            _EditWidthCurrentLayout = layout;
            EditWidthLayoutName = _EditWidthCurrentLayout.Description;
            ColumnItemsSource = new List<ITreatmentCardField>();
            edit_width_cache = Program.GetOceanCache();

            foreach(ITreatmentCardField field in _EditWidthCurrentLayout.Fields) {
                if (field.ShowInDOMO && field.Type != TOOTHCHART_TYPE) {
                    // This changes the field object itself, so the raised width also holds
                    // wherever else that field is used.
                    if (field.Width < MINIMUM_COL_WIDTH) {
                        field.Width = MINIMUM_COL_WIDTH;
                    }
                    ColumnItemsSource.Add(field);
                }
            }

            // When the new layout has no such fields, selected_column and both column texts keep
            // their previous values.
            if (ColumnItemsSource.Count > 0) {
                selected_column = ColumnItemsSource[0];
                ColumnText = selected_column.Code;
                SelectedColumnText = selected_column.Description;
            }

            // Until some layout has had an editable column, no column is selected and there is no
            // width to show.
            if (selected_column != null) {
                ColumnWidth = CachedColumnWidth(edit_width_cache, selected_column);
            }
        }

        /// <summary>
        /// The width a column is edited and drawn in. A cached width of 0 counts as "not cached", so
        /// the field's own width is used instead. The cache key is "TreatmentCardField" plus the
        /// field ID, for example "TreatmentCardField7".
        /// </summary>
        public static int CachedColumnWidth(Data.Ocean.OceanFileCache cache, ITreatmentCardField field)
        {
            int cached_width = cache.GetTreatmentCardData<int>("TreatmentCardField" + field.ID);
            return (cached_width != 0) ? cached_width : field.Width;
        }

        /// <summary>
        /// Makes one TxCardFieldValue per lookup field, in the dictionary's enumeration order, and
        /// sends them with the current comment text.
        /// </summary>
        void SaveCommentEntry()
        {

            //gather values from the dictionary
            //field value part
            List<TxCardFieldValue> fieldvalues = new List<TxCardFieldValue>();
            foreach(ITreatmentCardField field in LookUpItemsDictionary.Keys)
            {
                string value = LookUpItemsDictionary[field];
                TxCardFieldValue fv = new TxCardFieldValue();
                fv.FieldID = field.ID;
                fv.Value = value;
                fieldvalues.Add(fv);
            }

            AddCommentEntry(fieldvalues.ToArray(), CommentText);
        }

        /// <summary>
        /// The entry is tied to the displayed layout, the authenticated employee and the Comment
        /// entry type. The result is handled in CommentEntryAdded.
        /// </summary>
        void AddCommentEntry(TxCardFieldValue[] fieldvalues, string comment)
        {
            try
            {
                TxCardEntry entry = new TxCardEntry();
                entry.PatientID = _entity_id;
                entry.Comment = comment;
                entry.EmployeeID = Data.Security.DataFactory.AuthenticatedEmpID;
                entry.EntryType = enumTxCardEntryType.Comment;
                entry.FieldValues = fieldvalues;
                entry.LayoutID = TreatmentCardLayout.ID;
                DataFactory.AddEntryAsync(Program.GetOcean(), entry, CommentEntryAdded);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Runs on the main thread because it sets bound properties and raises events the view
        /// handles.
        /// </summary>
        void CommentEntryAdded(IOceanAsyncResult<bool> result)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                IsPageBusy = false;
                // On success the comment is cleared, entries reload and the view returns to the
                // card. On failure a toast shows and the text is kept so the user can try again.
                if (result.Result)
                {
                    CommentText = "";
                    LoadEntries();
                    OnReturnToTreatmentCard();
                }
                else
                {
                    OnToastMessage(global::MineVik.MineVik.Resources.Strings.tm_treat_entry_not_saved);
                }
            });
        }

        /// <summary>
        /// Raised only when a handler is attached.
        /// </summary>
        void OnEntriesReloaded()
        {
            if (EntriesReloaded != null) EntriesReloaded(this, EventArgs.Empty);
        }

        private void OnReturnToTreatmentCard()
        {
            if (ReturnToTreatmentCard != null) {
                ReturnToTreatmentCard(this, EventArgs.Empty);
            }
        }

        #region Properties

        /// <summary>
        /// Set once in the constructor from the feature and rights checks.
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

        public string LayoutName
        {
            get
            {
                return layout_name;
            }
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
            get
            {
                return edit_width_layout_name;
            }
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
            get
            {
                return selected_column_text;
            }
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
            get
            {
                return column_text;
            }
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
        /// A double for binding, while the cache and the slider command work in whole ints.
        /// </summary>
        public double ColumnWidth
        {
            get
            {
                return column_width;
            }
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
            get
            {
                return show_button;
            }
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
            get
            {
                return row_height;
            }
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
            get
            {
                return item_count;
            }
            protected set
            {
                if (item_count != value)
                {
                    item_count = value;
                    OnPropertyChanged("ItemCount");
                }
            }
        }

        /// <summary>
        /// The layouts from the last load. ItemCount mirrors how many there are.
        /// </summary>
        public List<ITreatmentCardLayout> ItemsSource
        {
            get
            {
                return items_source;
            }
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
        /// <summary>
        /// The same list instance is reused across loads, so watch Refresh rather than this
        /// property's change notice.
        /// </summary>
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
            get
            {
                return column_items_source;
            }
            protected set
            {
                if (column_items_source != value)
                {
                    column_items_source = value;
                    OnPropertyChanged("ColumnItemsSource");
                }
            }
        }

        /// <summary>
        /// Public setter for two-way binding. CommentEntryAdded clears it after a successful save.
        /// </summary>
        public string CommentText
        {
            get
            {
                return comment_text;
            }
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

        public bool HasTxNotes
        {
            get { return has_tx_notes; }
            set
            {
                if (has_tx_notes != value)
                {
                    has_tx_notes = value;
                    OnPropertyChanged("HasTxNotes");
                }
            }
        }

        /// <summary>
        /// Holds HTML when LblTextType is Html, otherwise plain text.
        /// </summary>
        public string TxNotesTxt
        {
            get { return tx_notes_txt; }
            set
            {
                if (tx_notes_txt != value)
                {
                    tx_notes_txt = value;
                    OnPropertyChanged("TxNotesTxt");
                }
            }
        }

        public TextType LblTextType
        {
            get { return lbl_txt_type; }
            set
            {
                if (lbl_txt_type != value)
                {
                    lbl_txt_type = value;
                    OnPropertyChanged("LblTextType");
                }
            }
        }

        #endregion

        /// <summary>
        /// Raised only when a handler is attached.
        /// </summary>
        void OnRefreshTable()
        {
            if (Refresh != null)
                Refresh(this, EventArgs.Empty);
        }
    }
}
