/*
 * Drives a page where a user picks a questionnaire, a language style and a timepoint for one
 * patient, then loads the questionnaire layout with the patient's answer record attached.
 * Construction starts a chain of asynchronous fetches, and each callback starts the next one: the
 * patient's existing questionnaires, then all layouts, then on the first pass only language
 * styles, timepoints, signing employees and the patient's relationships. Picker commands set the
 * selection texts, and the setters of those texts re-check whether Load is enabled. Selecting a
 * questionnaire fetches or creates the PatientQuestionnaire that Load later stamps with the chosen
 * timepoint. Results reach the view through property-change notifications and the LoadedData and
 * LoadedQuestionnaire events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MineVik.Data.Core.Ocean;
using MineVik.MineVik.Resources;
using MineVik.DataModel.Questionnaire;
using Xamarin.Forms;
using MineVik.Data.Questionnaire;
using MineVik.DataModel.Images;
using MineVik.Data.Images;
using MineVik.DataModel.Core.Images;
using MineVik.DataModel.Entities;
using MineVik.Data.Entities;
using MineVik.Data.Security;
using MineVik.Utility;
using MineVik.DataModel.Core.Entities;
using static MineVik.Data.Core.FileCache;
using MineVik.DataModel.Core;
using MineVik.MobileShared;
using MineVik.MineVik.Models;
using System.Windows.Input;
using MineVik.MobileShared.Models;

namespace MineVik.MineVik.ViewModels
{
    public class QuestionnaireViewModel : BaseViewModel
    {
        /// <summary>
        /// Passed as given to every per-patient fetch; it goes through DataHelpers.InsertGUID when
        /// a new record is built.
        /// </summary>
        private string patient_id;

        private string patient_name;
        private string language_text;
        private string questionnaire_text;
        private string timepoint_text;

        private float questionnaire_opacity;
        private float timepoint_opacity;
        private float load_opacity;
        private bool questionnaire_enabled;
        private bool timepoint_enabled;
        private bool load_enabled;

        private int part_comp_height_request;
        private int new_ques_height_request;
        private int comp_height_request;
        private int num_questions;
        private int mode;

        /// <summary>
        /// Layout returned by the last successful Load; LoadedAllQuestionnaireData attaches
        /// PatientQuestionnaire to it before raising LoadedQuestionnaire.
        /// </summary>
        private Questionnaire Questionnaire;
        /// <summary>
        /// Answer record for the selected questionnaire: fetched for an existing one or built fresh
        /// for a new one in GetQuestionnaireDataCallback, and replaced by the returned copy after a
        /// two-way save or a refresh.
        /// </summary>
        private PatientQuestionnaire PatientQuestionnaire;

        private ObservableRangeCollection<Grouping<string, QuestionnaireItem>> questionnaire_items_source;
        private System.Collections.IList language_style_items_source;
        private List<ITimepoint> timepoint_items_source;

        /// <summary>
        /// Item picked in the questionnaire list; after a list reload it is re-pointed at the
        /// matching item of the new list, and it may then be null.
        /// </summary>
        private QuestionnaireItem selected_questionnaire;
        private string selected_lang_style_id;

        public event EventHandler<EventArgs> LoadedData;
        public event EventHandler<ContentEventArgs> LoadedQuestionnaire;

        /// <summary>
        /// Starts as the items for the patient's saved records; LoadedQuestionnairePageData appends
        /// new_questionnaires to it, so from then on it holds every item shown in the list.
        /// </summary>
        private List<QuestionnaireItem> patient_questionnaires;
        private List<QuestionnaireItem> new_questionnaires;

        /// <summary>
        /// Timepoint last picked; LoadQuestionnaireCommand copies its ID onto the record.
        /// </summary>
        ITimepoint timepoint;

        private List<IRelationship> items_source;
        private List<IRelationship> employees;

        /// <summary>
        /// Set once the timepoints callback runs. After that, a list reload skips the language,
        /// timepoint and employee fetches and takes the refresh branch in
        /// GetQuestionnaireLayoutsCallback.
        /// </summary>
        private bool loaded_languages_timepoints;

        /// <summary>
        /// Sets up the pickers, reads the paging settings, builds the commands and starts the load
        /// chain; Load stays disabled until EnableLoad sees all three selections made.
        /// </summary>
        public QuestionnaireViewModel(string p_id, string p_name)
        {
            patient_id = p_id;
            PatientName = p_name;

            loaded_languages_timepoints = false;

            // Each picker starts on Strings.btn_select, and EnableLoad treats that text as nothing
            // chosen.
            LanguageSelection = Resources.Strings.btn_select;
            QuestionnaireSelection = Resources.Strings.btn_select;
            TimepointSelection = Resources.Strings.btn_select;

            // These run after PatientName is assigned, so they override whatever the PatientName
            // setter chose.
            QuestionnaireEnabled = true;
            TimepointEnabled = true;
            LoadEnabled = false;

            QuestionnaireOpacity = 1f;
            TimepointOpacity = 1f;
            LoadOpacity = 0.5f;
            
            Persons = new List<IRelationship>();
            Employees = new List<IRelationship>();
            LanguageStyleItemsSource = new List<LanguageStyle>();

            QuestionnaireItemsSource = new ObservableRangeCollection<Grouping<string, QuestionnaireItem>>();

            var cache = Program.GetOceanCache();

            // A stored 0 falls back to 3 questions per page, and the Mode read below falls back to
            // 1 in the same way.
            NumQuestions = cache.GetEncryptedTempData<int>(CacheScope.Server, "NumQuestionsPerPage");
            if (NumQuestions == 0)
            {
                NumQuestions = 3;
            }

            Mode = cache.GetEncryptedTempData<int>(CacheScope.Server, "QuestionnaireMode");
            if (Mode == 0)
            {
                Mode = 1;
            }

            // For a saved record its answers are fetched. For a new questionnaire
            // GetQuestionnaireDataCallback runs with null, which takes its branch that builds a
            // fresh unsaved record.
            QuestionnaireOptionSelectedCommand  = new Command<QuestionnaireItem>(
                (parameter) =>
                { 
                    selected_questionnaire = parameter;
                    QuestionnaireSelection  = selected_questionnaire.Title;
                    if (selected_questionnaire.Type != QuestionnaireType.NewQuestionnaires)
                    {
                        IsContentBusy = true;
                        Data.Questionnaire.DataFactory.GetQuestionnaireDataAsync(Program.GetOcean(), selected_questionnaire.PatientQuestionnaireID, GetQuestionnaireDataCallback);
                    }
                    else
                    {
                        GetQuestionnaireDataCallback(null);
                    }
                });
            // Keeps the style ID in LanguageStyleID and shows its description; the description
            // setter is what re-checks Load.
            LanguageStyleOptionSelectedCommand  = new Command<LanguageStyle>(
                (parameter) =>
                {
                    LanguageStyleID  = parameter.ID;
                    LanguageSelection  = parameter.Description;

                });
            // Label example: a timepoint described Baseline shows as "<short date> - Baseline".
            // The inserted none entry has a default DateTime, so only its description shows.
            TimepointOptionSelectedCommand  = new Command<ITimepoint>(
                (parameter) =>
                {
                    timepoint  = parameter;
                    if (parameter.DateTime  != default(DateTime))
                    {
                        DateTime dt = parameter.DateTime;
                        this.TimepointSelection = dt.ToString( global::MineVik.MineVik.App.Locale.DateTimeFormat.ShortDatePattern) +  " - " + parameter.Description;
                    }
                    else
                    {
                        this.TimepointSelection = parameter.Description;
                    }
                });

            // EnableLoad turns the button on only once all three pickers have left their
            // placeholder. The command itself has no guard and expects timepoint and
            // selected_questionnaire to be set. The layout is requested for the record's
            // DateCreated, and the answer arrives in LoadQuestionnaireCallBack.
            LoadQuestionnaireCommand  = new Command(
                () =>
                {
                    // On success, this class still has the busy state set when it raises
                    // LoadedQuestionnaire; here only LoadFailed clears it.
                    IsContentBusy = true;
                    this.ContentIndicatorMessage = Resources.Strings.ai_loading_questionnaire;

                    // The chosen timepoint goes onto the record; an existing record's picker is
                    // locked on its own timepoint.
                    this.PatientQuestionnaire.TimePointID = timepoint.ID;

                    Data.Questionnaire.DataFactory.GetQuestionnaireLayoutAsync(Program.GetOcean(), selected_questionnaire.QuestionnaireID, PatientQuestionnaire.DateCreated, LoadQuestionnaireCallBack);
                });
            // With true, the current record's ID is copied onto the selected item and the list
            // load reruns; because the first pass has finished, GetQuestionnaireLayoutsCallback
            // then refetches that record. With false, an unsaved record loses its answers and a
            // saved one keeps them.
            RefreshQuestionnairePageCommand  = new Command<bool>(
                (parameter) =>
                {
                    if (parameter)
                    {
                        selected_questionnaire.PatientQuestionnaireID  = this.PatientQuestionnaire.ID;
                        IsContentBusy = true;
                        this.ContentIndicatorMessage = Resources.Strings.ai_loading;
                        Data.Questionnaire.DataFactory.GetQuestionnairesForPatientIDAsync(Program.GetOcean(), patient_id, GetQuestionnairesForPatientCallback);
                    }
                    else
                    {
                        if (!this.PatientQuestionnaire.ExistsInDatabase)
                        {
                            this.PatientQuestionnaire.PatientAnswers.Clear();
                        }
                    }

                });

            // This command and SetModeCommand write NumQuestions and Mode back under the same
            // server-scoped cache keys the constructor reads, so the choice carries over to the
            // next page.
            SetNumQuestionsCommand = new Command(
                () =>
                {
                    cache.SetEncryptedTempData(CacheScope.Server, "NumQuestionsPerPage", NumQuestions);
                });

            SetModeCommand = new Command(
                () =>
                {
                    cache.SetEncryptedTempData(CacheScope.Server, "QuestionnaireMode", Mode);
                });

            patient_questionnaires = new List<QuestionnaireItem>();
            new_questionnaires = new List<QuestionnaireItem>();

            // Start of the load chain; every later fetch is started from the previous callback.
            IsContentBusy = true;
            this.ContentIndicatorMessage = Resources.Strings.ai_loading;
            Data.Questionnaire.DataFactory.GetQuestionnairesForPatientIDAsync(Program.GetOcean(), patient_id, GetQuestionnairesForPatientCallback);

        }

        /// <summary>
        /// Rebuilds patient_questionnaires only when a result arrives, so a failed fetch leaves the
        /// old items. The layouts fetch starts in both cases, so the chain continues.
        /// </summary>
        private void GetQuestionnairesForPatientCallback(IOceanAsyncResult<List<PatientQuestionnaireInfo>> ar)
        {
            if (ar != null && ar.Result != null)
            {
                patient_questionnaires.Clear();

                foreach (PatientQuestionnaireInfo pq_info in ar.Result)
                {

                    // A record counts as submitted only when DateLocked is not default, not in
                    // December 1899 and not in January of year 1. Submitted records are listed as
                    // Completed with their lock date; all others are PartiallyCompleted with their
                    // creation date.
                    if (pq_info.DateLocked != default(System.DateTime) && !(pq_info.DateLocked.Date.Month == 12 && pq_info.DateLocked.Date.Year == 1899) && !(pq_info.DateLocked.Date.Month == 1 && pq_info.DateLocked.Date.Year == 1))
                    {
                        patient_questionnaires.Add(new QuestionnaireItem { Title = pq_info.Name, QuestionnaireID = pq_info.QuestionnaireID, PatientQuestionnaireID = pq_info.ID, Detail = Resources.Strings.ques_submitted + pq_info.DateLocked.ToString( global::MineVik.MineVik.App.Locale.DateTimeFormat.ShortDatePattern), Type = QuestionnaireType.Completed });
                    }
                    else
                    {
                        patient_questionnaires.Add(new QuestionnaireItem { Title = pq_info.Name, QuestionnaireID = pq_info.QuestionnaireID, PatientQuestionnaireID = pq_info.ID, Detail = Resources.Strings.ques_started + pq_info.DateCreated.ToString( global::MineVik.MineVik.App.Locale.DateTimeFormat.ShortDatePattern), Type = QuestionnaireType.PartiallyCompleted });
                    }
                }
            }

            Data.Questionnaire.DataFactory.GetQuestionnaireLayoutsAsync(Program.GetOcean(), GetQuestionnaireLayoutsCallback);
        }

        /// <summary>
        /// Each layout becomes a NewQuestionnaires item with an empty PatientQuestionnaireID. On
        /// the first pass the chain goes on to language styles. Later passes either refetch the
        /// selected saved record or only clear the busy state.
        /// </summary>
        private void GetQuestionnaireLayoutsCallback(IOceanAsyncResult<QuestionnaireLayouts> ar)
        {
            if (ar != null && ar.Result != null)
            {
                new_questionnaires.Clear();
                foreach(QuestionnaireLayout l in ar.Result.Layouts.Values)
                {
                    new_questionnaires.Add(new QuestionnaireItem { Title = l.Name, QuestionnaireID = l.ID, PatientQuestionnaireID = "", Type = QuestionnaireType.NewQuestionnaires });
                }
            }
            if (!loaded_languages_timepoints)
            {
                Data.Questionnaire.DataFactory.GetLanguageStylesAsync(Program.GetOcean(), GetLanguageStylesCallback);
            }
            else
            {

                // A selected item with a record ID means a saved record is open, so its timepoint
                // picker is locked again before the record is refetched.
                if (selected_questionnaire != null && !string.IsNullOrEmpty(selected_questionnaire.PatientQuestionnaireID))
                {
                    TimepointEnabled = false;
                    TimepointOpacity = 0.5f;
                    Data.Questionnaire.DataFactory.GetQuestionnaireDataAsync(Program.GetOcean(), selected_questionnaire.PatientQuestionnaireID, RefreshedQuestionnaireDataCallback);
                }
                else
                {
                    // This path does not call LoadedQuestionnairePageData, so the shown list is
                    // left as it was and LoadedData is not raised.
                    IsContentBusy = false;
                }
            }

        }

        /// <summary>
        /// If the refetch fails, the previous PatientQuestionnaire stays; the list is rebuilt
        /// either way.
        /// </summary>
        private void RefreshedQuestionnaireDataCallback(IOceanAsyncResult<PatientQuestionnaire> ar)
        {
            if (ar != null && ar.Result != null)
            {
                PatientQuestionnaire = ar.Result;
            }
            
            LoadedQuestionnairePageData();
        }

        /// <summary>
        /// The shared LanguageStyleCache is refreshed and then given the new styles before the
        /// picker source is replaced. Timepoints are requested whether or not styles arrived.
        /// </summary>
        private void GetLanguageStylesCallback(IOceanAsyncResult<List<LanguageStyle>> ar)
        {
            if (ar != null && ar.Result != null)
            {
                LanguageStyleCache.RefreshCache();
                LanguageStyleCache.SetLanguageStyles(ar.Result);
                LanguageStyleItemsSource = ar.Result;
            }
            Data.Images.DataFactory.GetPatientTimePointsAsync(Program.GetOcean(), patient_id, GetTimepointsCallBack); 
        }

        private void GetTimepointsCallBack(IOceanAsyncResult<List<ITimepoint>> ar)
        {
            if (ar != null && ar.Result != null)
            {
                TimepointItemsSource = ar.Result;
                // Slot 0 becomes a none entry with an empty ID and a default DateTime, and
                // GetQuestionnaireDataCallback uses that slot as its fallback. The insert changes
                // the list in place after the setter has already raised its change.
                TimepointItemsSource.Insert(0, new global::MineVik.DataModel.Images.Timepoint{ ID = string.Empty, Code = 0, Description = "<" + Resources.Strings.default_option_none + ">", DateTime = new DateTime(), DateTimeFormatted = string.Empty });
            }
            // Set, and the list shown, even when the timepoint fetch failed; signing employees are
            // requested only after the page data is out.
            loaded_languages_timepoints = true;
            LoadedQuestionnairePageData();
            Data.Questionnaire.DataFactory.GetEmployeesWithQuestionnaireSignatureRightAsync(Program.GetOcean(), LoadEmployeesCallback);
        }

        /// <summary>
        /// Turns each employee into a Relationship of type Employee. Relationships are requested
        /// only when employees arrive, so a failed employee fetch leaves Persons untouched.
        /// Employees is filled in place, so no PropertyChanged is raised for it.
        /// </summary>
        private void LoadEmployeesCallback(IOceanAsyncResult<List<Employee>> ar)
        {
            try
            {
                Employees.Clear();
                if (ar != null && ar.Result != null)
                {
                    foreach (Employee e in ar.Result)
                    {
                        Relationship employee = new Relationship { EntityID = e.ID, IndexName = e.ToString(), EntityType = enumEntityType.Employee };
                        Employees.Add(employee);
                    }
                    Data.Entities.DataFactory.GetEntityRelationshipsAsync(Program.GetOcean(), patient_id, enumEntityType.Client, LoadRelationshipsCallback);
                }
            }
            catch (Exception ex)
            {
                Utility.ExceptionHandler.HandleException(ex, true);
            }
        }

        /// <summary>
        /// Persons always starts with the patient, followed by the returned relationships in order;
        /// with no result it holds only the patient.
        /// </summary>
        private void LoadRelationshipsCallback(IOceanAsyncResult<List<IRelationship>> ar)
        {
            try
            {
                Persons.Clear();
                Relationship patient = new Relationship { EntityID = patient_id, IndexName = PatientName, EntityType = enumEntityType.Patient };
                Persons.Add(patient);
                if (ar != null && ar.Result != null)
                {
                    foreach (IRelationship r in ar.Result)
                    {
                        Persons.Add(r);
                    }
                }
            }
            catch (Exception ex)
            {
                Utility.ExceptionHandler.HandleException(ex, true);
            }
        }

        /// <summary>
        /// For a new questionnaire with the two-way feature on, the fresh record is stamped with
        /// the update time and employee and saved first, and the saved copy comes back through
        /// LoadTwoQuestionnaireDataCallback. Otherwise the layout is handed on at once.
        /// </summary>
        private void LoadQuestionnaireCallBack(IOceanAsyncResult<Questionnaire> ar)
        {
            // A failed fetch comes back as an empty questionnaire, which has no ID.
            if (ar != null && ar.Result != null && ar.Result.ID != null)
            {
                this.Questionnaire = ar.Result;
                if (selected_questionnaire.Type == QuestionnaireType.NewQuestionnaires && Program.FeatureSupported(enumAppFeature.TwoWayQuestionnaire))
                {
                    //set last updated/ by
                    PatientQuestionnaire.DateUpdated = Program.DateNow.Add(DateTime.Now.TimeOfDay);
                    PatientQuestionnaire.UpdatedByEmployeeID = Data.Security.DataFactory.AuthenticatedEmpID;

                    Data.Questionnaire.DataFactory.SetQuestionnaireDataAsync(Program.GetOcean(), PatientQuestionnaire, LoadTwoQuestionnaireDataCallback);
                }
                else
                {
                    LoadedAllQuestionnaireData();
                }
            }
            else
            {
                LoadFailed();
            }
        }

        /// <summary>
        /// Takes the saved record as PatientQuestionnaire and makes sure PatientAnswers is not null
        /// before raising LoadedQuestionnaire; a missing result counts as a failed load.
        /// </summary>
        private void LoadTwoQuestionnaireDataCallback(IOceanAsyncResult<PatientQuestionnaire> ar)
        {
            try
            {
                if (ar != null && ar.Result != null)
                {
                    PatientQuestionnaire = ar.Result;
                    if (PatientQuestionnaire.PatientAnswers == null)
                    {
                        PatientQuestionnaire.PatientAnswers = new Dictionary<string, Dictionary<string, PatientAnswer>>();
                    }
                    LoadedAllQuestionnaireData();
                }
                else
                {
                    LoadFailed();
                }
            }
            catch (Exception ex)
            {
                Utility.ExceptionHandler.HandleException(ex, true);
            }
        }

        /// <summary>
        /// No questionnaire came back after Load: the busy indicator is cleared and the user told,
        /// so Load can be pressed again.
        /// </summary>
        private void LoadFailed()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                IsContentBusy = false;
                OnToastMessage(Resources.Strings.error_occurred);
            });
        }

        /// <summary>
        /// Shared end of both Load paths: the record travels with the questionnaire passed as
        /// ContentEventArgs.Content.
        /// </summary>
        private void LoadedAllQuestionnaireData()
        {
            Questionnaire.PatientQuestionnaire = PatientQuestionnaire;
            OnLoadedQuestionnaire(Questionnaire);
        }

        /// <summary>
        /// With a result, a null PatientAnswers becomes an empty dictionary, and the picker is set
        /// to the record's timepoint through TimepointOptionSelectedCommand so its label matches;
        /// the picker is then locked. With null, as for new questionnaires, a fresh unsaved record
        /// is built and the picker is unlocked.
        /// </summary>
        private void GetQuestionnaireDataCallback(IOceanAsyncResult<PatientQuestionnaire> ar)
        {
            if (ar != null && ar.Result != null)
            {
                this.PatientQuestionnaire = ar.Result;

                if (PatientQuestionnaire.PatientAnswers == null)
                {
                    PatientQuestionnaire.PatientAnswers = new Dictionary<string, Dictionary<string, PatientAnswer>>();
                }
                //selecting the timepoint from timepoints list instead of setting it directly in case of error in timepoints list
                int itp = 1;
                // Index 0 holds the inserted none entry, so the search starts at 1. Example: for
                // the list [none, A, B], a record on B stops at 2; with no match the index reaches
                // 3, which equals Count, and falls back to 0. Both IDs go through InsertGUID, so
                // they are compared in the same form.
                while (itp < timepoint_items_source.Count && DataHelpers.InsertGUID(timepoint_items_source[itp].ID) != DataHelpers.InsertGUID(PatientQuestionnaire.TimePointID))
                {
                    itp++;
                }
                if (itp == timepoint_items_source.Count)
                {
                    itp = 0;
                }
                this.TimepointOptionSelectedCommand.Execute(timepoint_items_source[itp]);
                this.TimepointEnabled = false;
                this.TimepointOpacity = 0.5f;
                IsContentBusy = false;
            }
            else
            {
                // The ID is a new GUID wrapped in braces. ExistsInDatabase false and Dirty true
                // mark the record unsaved, and RefreshQuestionnairePageCommand(false) checks
                // ExistsInDatabase before clearing answers.
                PatientQuestionnaire = new PatientQuestionnaire
                {
                    DateCreated = Program.DateNow.Add(DateTime.Now.TimeOfDay),
                    CreatedByEmployeeID = Data.Security.DataFactory.AuthenticatedEmpID,
                    UpdatedByEmployeeID = Data.Security.DataFactory.AuthenticatedEmpID,
                    ExistsInDatabase = false,
                    ID = "{" + Guid.NewGuid().ToString() + "}",
                    QuestionnaireID = selected_questionnaire.QuestionnaireID,
                    PatientID = DataHelpers.InsertGUID(patient_id),
                    OnlineStatus = "None",
                    Deleted = false,
                    Dirty = true,
                    PatientAnswers = new Dictionary<string, Dictionary<string, PatientAnswer>>()
                };

                this.TimepointEnabled = true;
                this.TimepointOpacity = 1;
            }
        }

        /// <summary>
        /// Merges saved and new items, groups them by TypeSort and orders the groups. The bound
        /// collection is replaced on the main thread; after that the busy state is cleared and
        /// LoadedData is raised.
        /// </summary>
        private void LoadedQuestionnairePageData()
        {
            patient_questionnaires.AddRange(new_questionnaires);
            // Ordering example: a group keyed q_listheader_completed sorts as 1,
            // q_listheader_part_completed as 2, and any other key as 3. OrderBy is stable, so
            // groups with equal rank keep their grouping order.
            var sorted = (from questionnaire in patient_questionnaires
                         group questionnaire by questionnaire.TypeSort into questionnaireGroup
                         select new Grouping<string, QuestionnaireItem>(questionnaireGroup.Key, questionnaireGroup)).OrderBy(x => x.Key == Resources.Strings.q_listheader_completed ? 1 : (x.Key == Resources.Strings.q_listheader_part_completed ? 2 : 3)).ToList();

            Device.BeginInvokeOnMainThread(() =>
            {
                QuestionnaireItemsSource.Clear();
                QuestionnaireItemsSource.AddRange(sorted);
            });
            
            if (selected_questionnaire != null)
            {
                // Re-points the selection at the item in the rebuilt list; Find returns the first
                // item with the same QuestionnaireID, or null if none remains.
                selected_questionnaire = patient_questionnaires.Find(x => x.QuestionnaireID == selected_questionnaire.QuestionnaireID);
            }
            IsContentBusy = false;
            OnLoadedData();
        }

        private void OnLoadedData()
        {
            if (this.LoadedData != null)
            {
                this.LoadedData(this, EventArgs.Empty);
            }
        }

        private void OnLoadedQuestionnaire(object questionnaire)
        {
            if (this.LoadedQuestionnaire != null)
            {
                LoadedQuestionnaire(this, new ContentEventArgs{Content =questionnaire});
            }
        }

        /// <summary>
        /// Called from each selection setter. Example: with questionnaire and language chosen but
        /// the timepoint still on btn_select, Load stays false at opacity 0.5. A null or empty
        /// PatientName also keeps it off.
        /// </summary>
        private void EnableLoad()
        {
            if (!string.IsNullOrEmpty(PatientName) && QuestionnaireSelection != Resources.Strings.btn_select && TimepointSelection != Resources.Strings.btn_select && LanguageSelection != Resources.Strings.btn_select)
            {
                this.LoadEnabled = true;
                this.LoadOpacity = 1f;
            }
            else
            {
                this.LoadEnabled = false;
                this.LoadOpacity = 0.5f;
            }
        }

        /// <summary>
        /// This setter and the ones below raise PropertyChanged only when the value changes.
        /// Assigning the same list again raises nothing, so in-place edits to a list go unnotified.
        /// </summary>
        public ObservableRangeCollection<Grouping<string, QuestionnaireItem>> QuestionnaireItemsSource
        {
            get { return questionnaire_items_source; }
            protected set
            {
                if (questionnaire_items_source != value)
                {
                    questionnaire_items_source  = value;
                    this.OnPropertyChanged("QuestionnaireItemsSource");
                }
            }
        }

        public int PartCompHeightRequest
        {
            get { return part_comp_height_request; }
            protected set
            {
                if (part_comp_height_request != value)
                {
                    part_comp_height_request  = value;
                    this.OnPropertyChanged("PartCompHeightRequest");
                }
            }
        }

        public int NewQuesHeightRequest
        {
            get { return new_ques_height_request; }
            protected set
            {
                if (new_ques_height_request != value)
                {
                    new_ques_height_request  = value;
                    this.OnPropertyChanged("NewQuesHeightRequest");
                }
            }
        }

        public int CompHeightRequest
        {
            get { return comp_height_request; }
            protected set
            {
                if (comp_height_request != value)
                {
                    comp_height_request  = value;
                    this.OnPropertyChanged("CompHeightRequest");
                }
            }
        }

        public System.Collections.IList LanguageStyleItemsSource
        {
            get { return language_style_items_source; }
            protected set
            {
                if (language_style_items_source != value)
                {
                    language_style_items_source  = value;
                    this.OnPropertyChanged("LanguageStyleItemsSource");
                }
            }
        }

        public List<ITimepoint> TimepointItemsSource
        {
            get { return timepoint_items_source; }
            protected set
            {
                if (timepoint_items_source != value)
                {
                    timepoint_items_source  = value;
                    this.OnPropertyChanged("TimepointItemsSource");
                }
            }
        }

        /// <summary>
        /// Changing from an empty name enables and brightens the questionnaire and timepoint
        /// pickers, and changing to an empty name dims and disables them. Both checks compare with
        /// "" only, so a null name is not treated as empty.
        /// </summary>
        public string PatientName
        {
            get { return patient_name; }
            set
            {
                if (patient_name != value)
                {
                    if (patient_name == "")
                    {
                        QuestionnaireEnabled  = true;
                        QuestionnaireOpacity  = 1f;
                        TimepointEnabled  = true;
                        TimepointOpacity  = 1f;
                    }
                    else if (value == "")
                    {
                        QuestionnaireEnabled  = false;
                        QuestionnaireOpacity  = 0.5f;
                        TimepointEnabled  = false;
                        TimepointOpacity  = 0.5f;
                    }
                    patient_name  = value;
                    this.OnPropertyChanged("PatientName");
                }
            }
        }

        public string LanguageSelection
        {
            get { return this.language_text; }
            protected set
            {
                if (this.language_text != value)
                {
                    this.language_text  = value;
                    this.OnPropertyChanged("LanguageSelection");
                    EnableLoad();
                }
            }
        }

        /// <summary>
        /// Unlike the other selection properties, this setter raises no change notification and
        /// does not re-check Load.
        /// </summary>
        public string LanguageStyleID
        {
            get { return selected_lang_style_id; }
            protected set
            {
                if (selected_lang_style_id != value)
                {
                    selected_lang_style_id  = value;
                }
            }
        }

        public string QuestionnaireSelection
        {
            get { return this.questionnaire_text; }
            protected set
            {
                if (this.questionnaire_text != value)
                {
                    this.questionnaire_text  = value;
                    this.OnPropertyChanged("QuestionnaireSelection");
                    EnableLoad();
                }
            }
        }

        public string TimepointSelection
        {
            get { return timepoint_text; }
            protected set
            {
                if (timepoint_text != value)
                {
                    timepoint_text  = value;
                    this.OnPropertyChanged("TimepointSelection");
                    EnableLoad();
                }
            }
        }

        public bool QuestionnaireEnabled
        {
            get { return questionnaire_enabled; }
            protected set
            {
                if (questionnaire_enabled != value)
                {
                    questionnaire_enabled  = value;
                    this.OnPropertyChanged("QuestionnaireEnabled");
                }
            }
        }

        public bool TimepointEnabled
        {
            get { return timepoint_enabled; }
            protected set
            {
                if (timepoint_enabled != value)
                {
                    timepoint_enabled  = value;
                    this.OnPropertyChanged("TimepointEnabled");
                }
            }
        }

        public bool LoadEnabled
        {
            get { return load_enabled; }
            protected set
            {
                if (load_enabled != value)
                {
                    load_enabled  = value;
                    this.OnPropertyChanged("LoadEnabled");
                }
            }
        }

        public float QuestionnaireOpacity
        {
            get { return questionnaire_opacity; }
            protected set
            {
                if (questionnaire_opacity != value)
                {
                    questionnaire_opacity  = value;
                    this.OnPropertyChanged("QuestionnaireOpacity");
                }
            }
        }

        public float TimepointOpacity
        {
            get { return timepoint_opacity; }
            protected set
            {
                if (timepoint_opacity != value)
                {
                    timepoint_opacity  = value;
                    this.OnPropertyChanged("TimepointOpacity");
                }
            }
        }

        public float LoadOpacity
        {
            get { return load_opacity; }
            protected set
            {
                if (load_opacity != value)
                {
                    load_opacity  = value;
                    this.OnPropertyChanged("LoadOpacity");
                }
            }
        }

        public int NumQuestions
        {
            get
            {
                return num_questions;
            }

            set
            {
                if (num_questions != value)
                {
                    num_questions  = value;
                    OnPropertyChanged("NumQuestions");
                }
            }
        }

        public int Mode
        {
            get
            {
                return this.mode;
            }

            set
            {
                if (this.mode != value)
                {
                    this.mode  = value;
                    OnPropertyChanged("Mode");
                }
            }
        }

        /// <summary>
        /// Picker source of people: the patient first, then the patient's relationships, filled by
        /// LoadRelationshipsCallback.
        /// </summary>
        public List<IRelationship> Persons
        {
            get { return items_source; }
            protected set
            {
                if (items_source != value)
                {
                    items_source  = value;
                    this.OnPropertyChanged("Persons");
                }
            }
        }

        public List<IRelationship> Employees
        {
            get { return employees; }
            protected set
            {
                if (employees != value)
                {
                    employees  = value;
                    this.OnPropertyChanged("Employees");
                }
            }
        }

        public ICommand RefreshQuestionnairePageCommand { get; protected set; }
        public ICommand LoadQuestionnaireCommand { get; protected set; }
        public ICommand QuestionnaireOptionSelectedCommand { get; protected set; }
        public ICommand LanguageStyleOptionSelectedCommand { get; protected set; }
        public ICommand TimepointOptionSelectedCommand { get; protected set; }
        public ICommand SetNumQuestionsCommand { get; protected set; }
        public ICommand SetModeCommand { get; protected set; }
    }
}
