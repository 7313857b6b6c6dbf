/*
 * Loads a patient's comments along with the lookup lists that label and filter them, and edits,
 * saves and deletes single comments through asynchronous Data.Patients.DataFactory calls. The
 * constructor starts a chain of requests. Each callback fills one set of picker collections and
 * then issues the next request: billing parties and policies, then comment types, then
 * specialties, and last the comments. The comments are resolved against the three lookup lists
 * kept by the earlier callbacks. PatientCommentList keeps every loaded comment, while ItemsSource
 * holds the filtered subset shown to the view. The edit methods write straight into
 * selected_patient_comment, so SelectedPatientCommentItem must run before them; saving or deleting
 * reloads the comments and raises SavedOrDeleted.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using MineVik.Data.Core.Ocean;
using MineVik.DataModel.Core;
using MineVik.DataModel.Patients;
using MineVik.MineVik.Models;
using MineVik.MineVik.Resources;
using MineVik.MobileShared.Models;
using MineVik.Utility;
using Xamarin.Forms;

namespace MineVik.MineVik.ViewModels
{
    public class PatientCommentsViewModel : BaseViewModel
    {
        /// <summary>
        /// Backing field for Dirty; it becomes true once the edit page holds a change, and is
        /// cleared by SelectedPatientCommentItem, ResetEditPage and DeletePatientComment.
        /// </summary>
        bool dirty;

        /// <summary>
        /// Raised at the end of every comment load, including the first load started by the
        /// constructor, not only after a save or delete.
        /// </summary>
        public event EventHandler<EventArgs> SavedOrDeleted;

        /// <summary>
        /// Raw lookup lists kept from the load callbacks, used to map comment IDs and picker titles
        /// back to descriptions and IDs. Each one is assigned only when its request returns at
        /// least one row.
        /// </summary>
        protected List<PatientCommentType> _CommentTypes;
        protected List<BillingPartyOrPolicy> _BillingPartyOrPolicies;
        protected List<PatientSpecialty> _PatientSpecialties;

        /// <summary>
        /// Unfiltered master copy of every loaded comment; FilterComments rebuilds ItemsSource from
        /// it, and it changes only on a full reload.
        /// </summary>
        public List<PatientCommentItem> PatientCommentList { get; protected set; }
        public bool Dirty
        {
            get { return dirty; }
            protected set
            {
                if (dirty == value) return;
                dirty = value;
                OnPropertyChanged("Dirty");
            }
        }
        /// <summary>
        /// The filter pickers (BpInsSource, PatSpSource) and the edit pickers (the EditSource ones)
        /// hold separate SelectableIdItem instances built from the same data, so IsSelected flags
        /// set while editing never move the filter selection, and the reverse.
        /// </summary>
        private ObservableCollection<SelectableIdItem> comment_type_source;
        private ObservableCollection<SelectableIdItem> bp_ins_source;
        private ObservableCollection<SelectableIdItem> bp_ins_edit_source;
        private ObservableCollection<SelectableIdItem> pat_sp_source;
        private ObservableCollection<SelectableIdItem> pat_sp_edit_source;
        private ObservableRangeCollection<PatientCommentItem> items_source;
        /// <summary>
        /// The comment being edited. It holds the same reference as the item passed to
        /// SelectedPatientCommentItem, so edits change that list entry in place before any save.
        /// </summary>
        public PatientCommentItem selected_patient_comment;
        private bool has_comments;
        private bool multi_spec_visible;

        public ObservableRangeCollection<PatientCommentItem> ItemsSource
        {
            get { return items_source; }
            protected set
            {
                if (items_source == value) return;

                items_source = value;
                OnPropertyChanged("ItemsSource");
            }
        }
        public bool HasComments
        {
            get { return has_comments; }
            protected set
            {
                if (has_comments == value) return;

                has_comments = value;
                OnPropertyChanged("HasComments");
            }
        }

        string patient_id;

        string pat_sp_selection;
        public string PatSpecialtySelection
        {
            get { return pat_sp_selection; }
            protected set
            {
                if (pat_sp_selection == value) return;

                pat_sp_selection = value;
                OnPropertyChanged("PatSpecialtySelection");
            }
        }

        string bp_ins_selection;
        public string BpInsSelection
        {
            get { return bp_ins_selection; }
            protected set
            {
                if (bp_ins_selection == value) return;

                bp_ins_selection = value;
                OnPropertyChanged("BpInsSelection");
            }
        }

        string edit_type_selection;
        public string EditTypeSelection
        {
            get { return edit_type_selection; }
            protected set
            {
                if (edit_type_selection == value) return;

                edit_type_selection = value;
                OnPropertyChanged("EditTypeSelection");
            }
        }

        string edit_bp_ins_selection;
        public string EditBpInsSelection
        {
            get { return edit_bp_ins_selection; }
            protected set
            {
                if (edit_bp_ins_selection == value) return;

                edit_bp_ins_selection = value;
                OnPropertyChanged("EditBpInsSelection");
            }
        }

        string edit_pat_sp_selection;
        public string EditPatSpecialtySelection
        {
            get { return edit_pat_sp_selection; }
            protected set
            {
                if (edit_pat_sp_selection == value) return;

                edit_pat_sp_selection = value;
                OnPropertyChanged("EditPatSpecialtySelection");
            }
        }

        string comment;
        public string Comment
        {
            get { return comment; }
            // Writes through to selected_patient_comment, which must already be set, and marks the
            // page dirty; SelectedPatientCommentItem therefore assigns the field first and clears
            // Dirty afterward.
            set
            {
                if (comment == value) return;

                comment = value;
                OnPropertyChanged("Comment");
                selected_patient_comment.Comment = comment;
                Dirty = true;
            }
        }

        public ObservableCollection<SelectableIdItem> CommentTypes
        {
            get { return comment_type_source; }
            protected set
            {
                if (comment_type_source == value) return;

                comment_type_source = value;
                OnPropertyChanged("CommentTypes");
            }
        }
        public ObservableCollection<SelectableIdItem> BpInsSource
        {
            get { return bp_ins_source; }
            protected set
            {
                if (bp_ins_source == value) return;

                bp_ins_source = value;
                OnPropertyChanged("BpInsSource");
            }
        }
        public ObservableCollection<SelectableIdItem> BpInsEditSource
        {
            get { return bp_ins_edit_source; }
            protected set
            {
                if (bp_ins_edit_source == value) return;

                bp_ins_edit_source = value;
                OnPropertyChanged("BpInsEditSource");
            }
        }
        public ObservableCollection<SelectableIdItem> PatSpSource
        {
            get { return pat_sp_source; }
            protected set
            {
                if (pat_sp_source == value) return;

                pat_sp_source = value;
                OnPropertyChanged("PatSpSource");
            }
        }
        public ObservableCollection<SelectableIdItem> PatSpEditSource
        {
            get { return pat_sp_edit_source; }
            protected set
            {
                if (pat_sp_edit_source == value) return;

                pat_sp_edit_source = value;
                OnPropertyChanged("PatSpEditSource");
            }
        }

        /// <summary>
        /// True when nothing is selected or the selection has no ID yet; SavePatientComment sends
        /// Guid.Empty as PcID for such a comment.
        /// </summary>
        public bool NewComment
        {
            get { return (selected_patient_comment == null || String.IsNullOrEmpty(selected_patient_comment.ID)); }
        }

        /// <summary>
        /// True only when the MultiSpecialty feature is supported and the patient has more than one
        /// specialty; it also decides whether SpecialtyName shows a looked-up description.
        /// </summary>
        public bool MultiSpecVisible
        {
            get { return multi_spec_visible; }
            protected set
            {
                if (multi_spec_visible == value)
                {
                    return;
                }

                multi_spec_visible = value;
                OnPropertyChanged("MultiSpecVisible");
            }
        }

        /// <summary>
        /// The collections are created before SetUpPatientComments because the load callbacks clear
        /// and fill them in place rather than replacing them. HasComments starts true and is only
        /// recomputed when the comments arrive.
        /// </summary>
        public PatientCommentsViewModel(string pat_id)
        {
            patient_id = pat_id;
            PatientCommentList = new List<PatientCommentItem>();
            ItemsSource = new ObservableRangeCollection<PatientCommentItem>();
            CommentTypes = new ObservableCollection<SelectableIdItem>();
            BpInsSource = new ObservableCollection<SelectableIdItem>();
            BpInsEditSource = new ObservableCollection<SelectableIdItem>();
            PatSpSource = new ObservableCollection<SelectableIdItem>();
            PatSpEditSource = new ObservableCollection<SelectableIdItem>();
            HasComments = true;
            SetUpPatientComments();
        }

        void SetUpPatientComments()
        {
            // The busy flag stays on across the whole four-request chain and is cleared only at
            // the end of PatientCommentsCallback.
            this.IsContentBusy = true;
            this.ContentIndicatorMessage = Strings.ai_loading;

            Data.Patients.DataFactory.GetPatientBillingPartiesAndPoliciesByPatientIdAsync(Program.GetOcean(), patient_id, PatientBillingPartiesAndPoliciesCallback);
        }
        /// <summary>
        /// First link of the load chain. Both billing pickers get a placeholder first entry built
        /// from Strings.op_all with an empty Id, which the filter and edit methods treat as no
        /// billing restriction. Real entries follow in result order, each added to both pickers.
        /// </summary>
        void PatientBillingPartiesAndPoliciesCallback(IOceanAsyncResult<List<BillingPartyOrPolicy>> result)
        {
            try
            {
                BpInsSource.Clear();
                BpInsSource.Add(new SelectableIdItem { Title = "<" + Strings.op_all + ">", IsSelected = true, Id = "" });
                BpInsSelection = BpInsSource[0].Title;

                BpInsEditSource.Clear();
                BpInsEditSource.Add(new SelectableIdItem { Title = "<" + Strings.op_all + ">", IsSelected = true, Id = "" });
                EditBpInsSelection = BpInsEditSource[0].Title;

                if (result.Result != null && result.Result.Count > 0)
                {
                    _BillingPartyOrPolicies = result.Result;

                    foreach (var item in _BillingPartyOrPolicies)
                    {
                        SelectableIdItem siitem = new SelectableIdItem
                        {
                            Id = item.billingPartyOrPolicyID,
                            Title = item.billingPartyOrPolicyDescr,
                            IsSelected = false
                        };
                        BpInsSource.Add(siitem);

                        SelectableIdItem ebiitem = new SelectableIdItem
                        {
                            Id = item.billingPartyOrPolicyID,
                            Title = item.billingPartyOrPolicyDescr,
                            IsSelected = false
                        };
                        BpInsEditSource.Add(ebiitem);
                    }
                }

                // Requested only after the billing lists are built, because the final comments
                // callback looks up every lookup list.
                Data.Patients.DataFactory.GetPatientCommentTypesAsync(Program.GetOcean(), PatientCommentTypesCallback);
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e, true);
            }
        }

        /// <summary>
        /// Second link: fills CommentTypes, which has no placeholder entry. Each type's PctID
        /// becomes a string Id so it can be matched against PatientCommentItem.CommentTypeID.
        /// </summary>
        void PatientCommentTypesCallback(IOceanAsyncResult<List<PatientCommentType>> result)
        {
            try
            {
                CommentTypes.Clear();
                if (result.Result != null && result.Result.Count > 0)
                {
                    _CommentTypes = result.Result;

                    foreach (var item in _CommentTypes)
                    {
                        SelectableIdItem siitem = new SelectableIdItem
                        {
                            Id = item.PctID.ToString(),
                            Title = item.PctDescription,
                            IsSelected = false
                        };
                        CommentTypes.Add(siitem);
                    }
                }

                Data.Patients.DataFactory.GetPatientSpecialtiesByPatIdAsync(Program.GetOcean(), patient_id, GetPatientSpecialtiesCallback);
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e, true);
            }
        }

        /// <summary>
        /// Third link: the specialty pickers follow the same placeholder-first layout as the
        /// billing ones. For example, two specialties with the feature on give MultiSpecVisible
        /// true, while one specialty gives false.
        /// </summary>
        void GetPatientSpecialtiesCallback(IOceanAsyncResult<List<PatientSpecialty>> result)
        {
            try
            {
                PatSpSource.Clear();
                PatSpSource.Add(new SelectableIdItem { Title = "<" + Strings.op_all + ">", IsSelected = true, Id = "" });
                PatSpecialtySelection = PatSpSource[0].Title;

                PatSpEditSource.Clear();
                PatSpEditSource.Add(new SelectableIdItem { Title = "<" + Strings.op_all + ">", IsSelected = true, Id = "" });
                EditPatSpecialtySelection = PatSpEditSource[0].Title;
                MultiSpecVisible = Program.FeatureSupported(enumAppFeature.MultiSpecialty) && result.Result.Count > 1;

                if (result.Result != null && result.Result.Count > 0)
                {
                    _PatientSpecialties = result.Result;
                    foreach (var item in _PatientSpecialties)
                    {
                        SelectableIdItem siitem = new SelectableIdItem
                        {
                            Id = item.specialtyID,
                            Title = item.specialtyDescr,
                            IsSelected = false
                        };
                        PatSpSource.Add(siitem);

                        SelectableIdItem esiitem = new SelectableIdItem
                        {
                            Id = item.specialtyID,
                            Title = item.specialtyDescr,
                            IsSelected = false
                        };
                        PatSpEditSource.Add(esiitem);
                    }   
                }

                // Last request of the chain; its callback also runs again after every successful
                // save or delete.
                Data.Patients.DataFactory.GetPatientCommentsByPatIdAsync(Program.GetOcean(), patient_id, PatientCommentsCallback, null);
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e, true);
            }
        }
        /// <summary>
        /// Rebuilds both comment collections from scratch. Each row's type, billing entry and
        /// specialty are looked up by ID in the lists kept by the earlier callbacks. An ID with no
        /// match leaves the matching name null.
        /// </summary>
        void PatientCommentsCallback(IOceanAsyncResult<List<PatientCommentView>> result)
        {
            try
            {
                ItemsSource.Clear();
                PatientCommentList.Clear();

                if (result.Result != null && result.Result.Count > 0)
                {
                    foreach (var item in result.Result)
                    {
                        var ctype = _CommentTypes.FirstOrDefault(x => x.PctID == item.PctID);
                        var  bp_ins_policy = _BillingPartyOrPolicies.FirstOrDefault(x => x.billingPartyOrPolicyID == item.BillingPartyOrPolicyID);
                        var pat_sp = _PatientSpecialties.FirstOrDefault(x => x.specialtyID == item.StID);
						// An empty StID is stored as int.MaxValue.ToString(), which the filters
						// and the save path treat as a comment tied to no specialty. SpecialtyName
						// shows the looked-up description only while MultiSpecVisible is on and
						// StID is below that marker; otherwise it shows the placeholder title.
						// Absent optional Guid fields become empty strings.
						PatientCommentList.Add(new PatientCommentItem
						{
							ID = item.PcID.ToString(),
                            PatID = item.PatID.ToString(),
							Date = item.PcDate.ToString("M/dd/yyyy h:mm tt"),
							CommentTypeID = item.PctID.ToString(),
							CommentType = ctype != null ? ctype.PctDescription : null,
							Comment = item.PcText,
                            InsurenceID = item.PinsID != null ? item.PinsID.ToString() : string.Empty,
                            BillingPartyID = item.BillID != null ? item.BillID.ToString() : string.Empty,
							BillingPartyOrPolicyID = bp_ins_policy != null ? bp_ins_policy.billingPartyOrPolicyID : null,
							BillingPartyOrPolicyName = bp_ins_policy != null ? bp_ins_policy.billingPartyOrPolicyDescr : null,
                            LdgsCode = item.LdgsCode != null ? item.LdgsCode : "",
                            LocID = item.LocID.ToString(),
                            DlyID = item.DlyID != null ? item.DlyID.ToString() : string.Empty,
                            MonthID = item.MonthID != null ? item.MonthID.ToString() : string.Empty,
                            EmpID = item.EmpID.ToString(),
                            StID = !string.IsNullOrEmpty(item.StID) ? item.StID : int.MaxValue.ToString(),
                            SpecialtyName = MultiSpecVisible && int.Parse(item.StID) < int.MaxValue ? pat_sp != null ? pat_sp.specialtyDescr : null : "<" + Strings.op_all + ">",
                            IsEditable = item.IsEditable,
                            ViewModel = this,
                            IsAddFromPatientComments = false,
                            IsFinancial = false,
                            IsTreatment = false
						});
                    }
                    // After each load ItemsSource holds every comment; the current filter picker
                    // selections are not consulted here.
                    ItemsSource.AddRange(PatientCommentList);
                }
                HasComments = ItemsSource.Count > 0;
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e, true);
            }

            // Runs even when the try block failed, so the busy indicator is cleared and
            // SavedOrDeleted still fires.
            this.IsContentBusy = false;
			OnSavedOrDeleted();
        }

        /// <summary>
        /// Indexes [0] of the edit sources, so it needs the load callbacks to have added the
        /// placeholder entries first. It returns both edit pickers to that placeholder and clears
        /// every comment-type selection.
        /// </summary>
        public void ResetEditPage()
        {
            Dirty = false;
            EditBpInsSelection = BpInsEditSource[0].Title;
            EditPatSpecialtySelection = PatSpEditSource[0].Title;

            foreach (var ct in CommentTypes)
            {
                ct.IsSelected = false;
            }

            foreach (var bp in BpInsEditSource)
            {
                bp.IsSelected = false;
            }
            BpInsEditSource[0].IsSelected = true;

            foreach (var sp in PatSpEditSource)
            {
                sp.IsSelected = false;
            }
            PatSpEditSource[0].IsSelected = true;
        }

		/// <summary>
		/// Passing null starts a new comment: a fresh item with no ID makes NewComment true.
		/// selected_patient_comment is assigned before Comment because the Comment setter writes
		/// into it, and Dirty is cleared last because that setter sets it.
		/// </summary>
		public void SelectedPatientCommentItem(PatientCommentItem item)
		{
            if (item != null)
			{
				selected_patient_comment = item;
				Comment = item.Comment;
                EditBpInsSelection = !string.IsNullOrEmpty(item.BillingPartyOrPolicyName) ? item.BillingPartyOrPolicyName : "<" + Strings.op_all + ">";
                EditTypeSelection = item.CommentType;
                EditPatSpecialtySelection = !string.IsNullOrEmpty(item.SpecialtyName) ? item.SpecialtyName : "<" + Strings.op_all + ">";

                // Marks the comment type entries whose Id equals the item's CommentTypeID; other
                // entries keep whatever IsSelected they had.
                foreach (var ct in CommentTypes)
				{
                    if (item.CommentTypeID.Equals(ct.Id))
					{
						ct.IsSelected = true;
					}
				}
			}

            else
            {
                selected_patient_comment = new PatientCommentItem();
                Comment = string.Empty;
                EditBpInsSelection = "<" + Strings.op_all + ">";
                EditTypeSelection = Strings.drop_down_select_one;
                EditPatSpecialtySelection = "<" + Strings.op_all + ">";
            }

            Dirty = false;
		}

        /// <summary>
        /// An unchanged id returns before Dirty is touched. Otherwise the matching entry is
        /// selected and copied into the edited comment, and all other entries are deselected. An id
        /// that matches no entry leaves every entry deselected and the comment's type unchanged,
        /// yet still marks the page dirty.
        /// </summary>
        public void SelectedEditCommentType(string id)
        {
            if (selected_patient_comment.CommentTypeID == id)
            {
                return;
            }

            Dirty = true;

            foreach (var item in CommentTypes)
            {
                if (item.Id.Equals(id))
                {
                    item.IsSelected = true;
                    EditTypeSelection = item.Title;
                    selected_patient_comment.CommentTypeID = item.Id;
                    selected_patient_comment.CommentType = item.Title;
                    Dirty = true;
                }
                else
                {
                    item.IsSelected = false;
                }
            }
        }

        /// <summary>
        /// Same pattern as SelectedEditCommentType, applied to the edit billing picker. Choosing
        /// the placeholder, whose Id is empty, stores an empty BillingPartyOrPolicyID, which
        /// SavePatientComment turns into null PinsID and BillID.
        /// </summary>
        public void SelectedEditBpInsPolicy(string id)
        {
            if (selected_patient_comment.BillingPartyOrPolicyID == id)
            {
                return;
            }

            Dirty = true;

            foreach (var item in BpInsEditSource)
            {
                if (item.Id == id)
                {
                    item.IsSelected = true;
                    EditBpInsSelection = item.Title;
                    selected_patient_comment.BillingPartyOrPolicyID = item.Id;
                    selected_patient_comment.BillingPartyOrPolicyName = item.Title;
                }
                else
                {
                    item.IsSelected = false;
                }
            }
        }

        /// <summary>
        /// Same pattern for the specialty edit picker; an empty StID chosen through the placeholder
        /// is saved as the int.MaxValue marker.
        /// </summary>
        public void SelectedEditPatSpecialty(string id)
        {
            if (selected_patient_comment.StID == id)
            {
                return;
            }

            Dirty = true;

            foreach (var item in PatSpEditSource)
            {
                if (item.Id == id)
                {
                    item.IsSelected = true;
                    EditPatSpecialtySelection = item.Title;
                    selected_patient_comment.StID = item.Id;
                    selected_patient_comment.SpecialtyName = item.Title;
                }
                else
                {
                    item.IsSelected = false;
                }
            }
        }

        /// <summary>
        /// Updates the filter billing picker, then recovers the current specialty filter ID by
        /// matching the displayed PatSpecialtySelection title against the _PatientSpecialties
        /// descriptions, taking the first match. The placeholder title yields an empty ID, meaning
        /// no specialty filter. Choosing the placeholder here passes its empty Id, so the billing
        /// filter is dropped.
        /// </summary>
        public void FilterByBpInsPolicy(string bp_id)
        {
            foreach (var item in BpInsSource)
            {
                if (item.Id == bp_id)
                {
                    item.IsSelected = true;
                    BpInsSelection = item.Title;
                }
                else
                {
                    item.IsSelected = false;
                }
            }

            string sp_id = string.Empty;
            if (PatSpecialtySelection != "<" + Strings.op_all + ">")
            {
                sp_id = _PatientSpecialties.Where(x => x.specialtyDescr == PatSpecialtySelection).Select(x => x.specialtyID).FirstOrDefault();
            }

            FilterComments(sp_id, bp_id);
        }

        /// <summary>
        /// Mirror of FilterByBpInsPolicy: the billing filter ID is recovered from BpInsSelection by
        /// description, and the first match wins when two billing entries share a description.
        /// </summary>
        public void FilterByPatSpecialty(string sp_id)
        {
            foreach (var item in PatSpSource)
            {
                if (item.Id == sp_id)
                {
                    item.IsSelected = true;
                    PatSpecialtySelection = item.Title;
                }
                else
                {
                    item.IsSelected = false;
                }
            }

            string bp_id = string.Empty;
            if (BpInsSelection != "<" + Strings.op_all + ">")
            {
                bp_id = _BillingPartyOrPolicies.Where(x => x.billingPartyOrPolicyDescr == BpInsSelection).Select(x => x.billingPartyOrPolicyID).FirstOrDefault();
            }

            FilterComments(sp_id, bp_id);
        }

        /// <summary>
        /// Rebuilds ItemsSource from PatientCommentList for the four combinations of empty and
        /// non-empty filter IDs; an empty ID means that filter is off.
        /// </summary>
        public void FilterComments(string sp_id, string bpId)
        {
            ItemsSource.Clear();

            // Billing picker IDs carry a one-character prefix ahead of the Guid text, which
            // SavePatientComment reads as P or B. Dropping it lets the rest be compared with
            // PatientCommentItem.BillingPartyID, which holds BillID as text.
            if (!string.IsNullOrEmpty(bpId))
            {
                bpId = bpId.Substring(1);
            }

            // Both filters set: a comment with the chosen specialty is kept whatever its billing
            // party. A comment with the no-specialty marker is kept when its BillingPartyID equals
            // bpId or is empty.
            if (!string.IsNullOrEmpty(sp_id) && !string.IsNullOrEmpty(bpId))
            {
                var items = PatientCommentList
                    .Where(x => x.StID == sp_id || ((x.StID == int.MaxValue.ToString() && ((x.BillingPartyID == bpId) || string.IsNullOrEmpty(x.BillingPartyID)))))
                    .ToArray();
                
                ItemsSource.AddRange(items);
                return;
            }
            // Specialty only: keeps comments with that specialty plus those marked as having none.
            if (!string.IsNullOrEmpty(sp_id) && string.IsNullOrEmpty(bpId))
            {
                var items = PatientCommentList
                   .Where(x => x.StID == sp_id || x.StID == int.MaxValue.ToString())
                   .ToArray();
                
                ItemsSource.AddRange(items);
                return;
            }

            // Billing only: keeps comments whose BillingPartyID equals bpId or is empty, or whose
            // StID parses to a number above zero, which includes the int.MaxValue marker.
            if (string.IsNullOrEmpty(sp_id) && !string.IsNullOrEmpty(bpId))
            {
                var items = PatientCommentList
                    .Where(x => x.BillingPartyID == bpId || string.IsNullOrEmpty(x.BillingPartyID) || int.Parse(x.StID) > 0 || x.StID == int.MaxValue.ToString())
                    .ToArray();
   
                ItemsSource.AddRange(items);
                return;
            }

            // Neither filter set: every loaded comment is shown.
            if (string.IsNullOrEmpty(sp_id) && string.IsNullOrEmpty(bpId))
            {
                ItemsSource.AddRange(PatientCommentList);
                return;
            }   
        }

        /// <summary>
        /// Does nothing for a comment that was never saved. Otherwise it sends the comment back
        /// with IsRemoved set, through the same call used for saving, and the shared completion
        /// callback reloads the list.
        /// </summary>
        public void DeletePatientComment()
        {
            try
            {
                if (string.IsNullOrEmpty(selected_patient_comment.ID))
                {
                    return;
                }

                Dirty = false;
                
                PatientCommentView pc_view = new PatientCommentView();
                // The first character of BillingPartyOrPolicyID picks the target field: P fills
                // PinsID and B fills BillID from the remaining Guid text, and any other prefix
                // leaves both unset.
                if (!string.IsNullOrEmpty(selected_patient_comment.BillingPartyOrPolicyID))
                {
                    switch (selected_patient_comment.BillingPartyOrPolicyID.Substring(0, 1))
                    {
                        case "P":
                            pc_view.PinsID = Guid.Parse(selected_patient_comment.BillingPartyOrPolicyID.Substring(1));
                            pc_view.BillID = null;
                            break;
                        case "B":
                            pc_view.BillID = Guid.Parse(selected_patient_comment.BillingPartyOrPolicyID.Substring(1));
                            pc_view.PinsID = null;
                            break;
                    }
                }

                pc_view.PcID = new Guid(selected_patient_comment.ID);
                pc_view.IsRemoved = true;
                pc_view.PatID = new Guid(patient_id);
                // The date is read back from the M/dd/yyyy h:mm tt text produced by
                // PatientCommentsCallback.
                pc_view.PcDate = DateTime.Parse(selected_patient_comment.Date);
                pc_view.PctID = new Guid(selected_patient_comment.CommentTypeID);
                pc_view.PcText = selected_patient_comment.Comment;
                pc_view.EmpID = new Guid(Data.Security.DataFactory.AuthenticatedEmpID);
                // An empty StID is sent as the int.MaxValue marker, matching what
                // PatientCommentsCallback produces on load.
                pc_view.StID = !string.IsNullOrEmpty(selected_patient_comment.StID) ? selected_patient_comment.StID : int.MaxValue.ToString();
                
                this.IsContentBusy = true;
                this.ContentIndicatorMessage = Strings.ai_deleting;
                Data.Patients.DataFactory.AddOrUpdateOrDeletePatientCommentAsync(Program.GetOcean(), pc_view, PatientCommentAddedOrUpdatedOrDeleted);
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e, true);
            }
        }

        /// <summary>
        /// Builds a PatientCommentView from selected_patient_comment. An empty ID sends Guid.Empty
        /// as PcID, otherwise the existing PcID is sent, and IsDirty is set in both cases.
        /// CommentTypeID must hold Guid text, since new Guid throws on anything else and the
        /// exception handler then runs without any request being sent.
        /// </summary>
        public void SavePatientComment()
        {
            try
            {
                PatientCommentView pc_view = new PatientCommentView();
                if (string.IsNullOrEmpty(selected_patient_comment.ID))
				{
                    pc_view.PcID = Guid.Empty;
                    pc_view.IsDirty = true;
				}
				else
				{
                    pc_view.PcID = new Guid(selected_patient_comment.ID);
                    pc_view.IsDirty = true;
				}
                // Decoded as in DeletePatientComment; with no BillingPartyOrPolicyID both links
                // are sent as null.
                if (!string.IsNullOrEmpty(selected_patient_comment.BillingPartyOrPolicyID))
                {
                    switch (selected_patient_comment.BillingPartyOrPolicyID.Substring(0, 1))
                    {
                        case "P":
                            pc_view.PinsID = Guid.Parse(selected_patient_comment.BillingPartyOrPolicyID.Substring(1));
                            pc_view.BillID = null;
                            break;
                        case "B":
                            pc_view.BillID = Guid.Parse(selected_patient_comment.BillingPartyOrPolicyID.Substring(1));
                            pc_view.PinsID = null;
                            break;
                    }
                }
                else
                {
                    pc_view.PinsID = null;
                    pc_view.BillID = null;
                }

                pc_view.PatID = new Guid(patient_id);
                // Every save, edits included, stamps the current time in UTC instead of keeping
                // the loaded date.
                pc_view.PcDate = Program.DateNow.ToUniversalTime();
                pc_view.PctID = new Guid(selected_patient_comment.CommentTypeID);
                pc_view.PcText = selected_patient_comment.Comment;
                pc_view.EmpID = new Guid(Data.Security.DataFactory.AuthenticatedEmpID);
                pc_view.BillingPartyOrPolicyID = selected_patient_comment.BillingPartyOrPolicyID;
                pc_view.PcAddFromPatientComments = 0;
                pc_view.PcIsFinancial = 0;
                pc_view.PcIsTreatment = 0;
                pc_view.StID = !string.IsNullOrEmpty(selected_patient_comment.StID) ? selected_patient_comment.StID : int.MaxValue.ToString();

                this.IsContentBusy = true;
                this.ContentIndicatorMessage = Strings.ai_saving;
                Data.Patients.DataFactory.AddOrUpdateOrDeletePatientCommentAsync(Program.GetOcean(), pc_view, PatientCommentAddedOrUpdatedOrDeleted);
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e, true);
            }
        }

        /// <summary>
        /// Completion for both save and delete; its work runs on the main thread through
        /// Device.BeginInvokeOnMainThread. Success reloads only the comments, not the lookup lists,
        /// and that reload clears the busy flag and raises SavedOrDeleted. Failure shows a toast
        /// instead.
        /// </summary>
        void PatientCommentAddedOrUpdatedOrDeleted(IOceanAsyncResult<bool> result)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (result.Result)
                {
                    Data.Patients.DataFactory.GetPatientCommentsByPatIdAsync(Program.GetOcean(), patient_id, PatientCommentsCallback, null);
                }
                else
                {
                    OnToastMessage(Strings.tm_pat_comment_not_saved);
                }
            });
        }

        /// <summary>
        /// Raises SavedOrDeleted only when a handler is attached; being virtual, a derived view
        /// model can add its own reaction to each reload.
        /// </summary>
        protected virtual void OnSavedOrDeleted()
        {
            if (SavedOrDeleted != null)
                SavedOrDeleted(this, EventArgs.Empty);
        }
    }
}
