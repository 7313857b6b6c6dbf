/*
 * Pages through one patient questionnaire. The constructor loads the non-deleted questions with
 * their answers and builds commands. Each command first writes the page's answers into the
 * questionnaire through Apply, then moves, saves or checks completeness. Views get each page's
 * questions through AddQuestions and its progress through UpdateProgress, and the
 * required-question commands jump between pages that still hold unanswered required questions.
 * Submitting takes two steps: SubmitQuestionnaireCommand only reports through
 * RequiredQuestionsDialog whether every required question is answered, and SubmitQuestionnaire
 * then locks, saves and stores the signature. Once the questionnaire is locked or signed, disable
 * makes Apply ignore input and hides Save and Submit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using MineVik.Data.Core.Ocean;
using MineVik.DataModel.Core;
using MineVik.DataModel.Core.Entities;
using MineVik.DataModel.Questionnaire;
using MineVik.MineVik.Resources;
using MineVik.MobileShared;
using Xamarin.Forms;
using Answers = System.Collections.Generic.List<System.Tuple<string, System.Collections.Generic.Dictionary<string, MineVik.DataModel.Questionnaire.PatientAnswer>>>;
using QuestionnaireData = MineVik.Data.Questionnaire.DataFactory;

namespace MineVik.MineVik.ViewModels
{
    /// <summary>
    /// Fills in one patient questionnaire a page of questions at a time: paging (all questions or
    /// only the unanswered required ones), saving, and submitting with a signature. Mode 1 is staff
    /// mode (an employee signs), mode 2 patient mode (the patient or a relation signs).
    /// </summary>
    public class QuestionViewModel : BaseViewModel
    {
        readonly Questionnaire questionnaire;
        readonly List<Question> questions;
        readonly int page_size;
        readonly List<IRelationship> persons, employees;
        int page, mode;
        /// <summary>
        /// disable blocks every answer write; highlight_required switches on required-question
        /// highlighting and is only ever set to true.
        /// </summary>
        bool disable, highlight_required;
        /// <summary>
        /// Signer picked from SigningPartyList; null means the patient signs.
        /// </summary>
        IRelationship signer;
        string note_text, person_selection, patient_name;

        public event EventHandler<ContentEventArgs> AddQuestions, UpdateProgress, RequiredQuestionsDialog;
        public event EventHandler<EventArgs> SavedQuestionnaire, ErrorSavingQuestionnaire, SubmittedQuestionnaire, EmployeeSigned,
            ErrorSubmittingQuestionnaire, CloseQuestionnaire, PrevQuestions;

        public QuestionViewModel(Questionnaire ques, double num_questions, List<IRelationship> persons, List<IRelationship> employees, int mode, string patientName)
        {
            questionnaire = ques;
            // Deleted questions are dropped here, so paging, progress and the completeness check
            // never see them.
            questions = ques.GetQuestionsInOrder().Where(q => !q.Deleted).ToList();
            // Questions with no attached answers get them from the questionnaire, so IsAnswered
            // also sees answers saved earlier.
            foreach (var q in questions)
                if (q.PatientAnswers == null)
                    q.PatientAnswers = ques.GetPatientAnswersForQuestionID(q.ID);
            // num_questions is truncated and floored at 1: 5.9 gives 5 per page, and 0.5 gives 1.
            page_size = Math.Max(1, (int)num_questions);
            this.persons = persons;
            this.employees = employees;
            PatientName = patientName;
            QuestionnaireTitle = ques.Name;
            QuestionnaireInstructions = ques.Description;
            // A questionnaire locked on the server is shown read-only.
            var locked = ques.PatientQuestionnaire == null ? default(DateTime) : ques.PatientQuestionnaire.DateLocked;
            // A DateLocked left at default, or with a year of 1899 or earlier, counts as not
            // locked.
            disable = locked != default(DateTime) && locked.Year > 1899;
            PersonSelection = Strings.btn_select;
            SetMode(mode);

            // Each of the four paging commands applies the current page's answers first, so that
            // they are kept when the page changes.
            NextQuestionCommand = new Command<Answers>(a => { Apply(a); page = NextPage(); ShowPage(); });
            PrevQuestionCommand = new Command<Answers>(a => { Apply(a); if (page > 0) page--; ShowPage(); });
            ReqNextQuestionCommand = new Command<Answers>(a => { Apply(a); MoveToRequired(1); });
            ReqPrevQuestionCommand = new Command<Answers>(a => { Apply(a); MoveToRequired(-1); });
            SaveQuestionnaireCommand = new Command<Answers>(a =>
            {
                Apply(a);
                Save(ok => Raise(ok ? SavedQuestionnaire : ErrorSavingQuestionnaire));
            });
            SubmitQuestionnaireCommand = new Command<Answers>(a =>
            {
                Apply(a);
                // Complete when every required question passes IsAnswered; questions that are not
                // required are not checked.
                bool complete = questions.All(q => !q.Required || IsAnswered(q));
                if (!complete)
                {
                    highlight_required = true;
                    ShowPage();
                }
                // Raised whether or not the check passed; Content carries the result as a bool.
                if (RequiredQuestionsDialog != null)
                    RequiredQuestionsDialog(this, new ContentEventArgs { Content = complete });
            });
            // On the first page Back closes the questionnaire; on later pages it raises
            // PrevQuestions instead.
            BackButtonPressedCommand = new Command(() => Raise(page > 0 ? PrevQuestions : CloseQuestionnaire));
            ChangeModeCommand = new Command<int>(SetMode);
            PersonSelectedCommand = new Command<IRelationship>(r =>
            {
                signer = r;
                // IndexName is shown when it is set, and Name otherwise.
                PersonSelection = r.IndexName ?? r.Name;
            });
            NoteChangedCommand = new Command<string>(text => NoteText = text);
        }

        /// <summary>
        /// Ceiling division: 11 questions at 5 per page gives (11 + 4) / 5 = 3 pages, and no
        /// questions still gives 1 page.
        /// </summary>
        int PageCount { get { return Math.Max(1, (questions.Count + page_size - 1) / page_size); } }

        /// <summary>
        /// The first page; its progress is left to the binding, as the page has no bar yet.
        /// </summary>
        public void ShowFirstQuestions()
        {
            page = 0;
            ShowQuestions();
        }

        /// <summary>
        /// The four navigation flags are notified before AddQuestions sends the page's slice, and
        /// ProgressRatio after it; on page 2 with 5 per page the slice is questions 10 to 14.
        /// </summary>
        void ShowQuestions()
        {
            OnPropertyChanged("PrevVisible");
            OnPropertyChanged("NextVisible");
            OnPropertyChanged("ReqPrevVisible");
            OnPropertyChanged("ReqNextVisible");
            if (AddQuestions != null)
                AddQuestions(this, new ContentEventArgs { Content = questions.Skip(page * page_size).Take(page_size).ToList() });
            OnPropertyChanged("ProgressRatio");
        }

        /// <summary>
        /// Like ShowQuestions, but it also pushes the ratio through UpdateProgress; every page
        /// change after the first uses it.
        /// </summary>
        void ShowPage()
        {
            ShowQuestions();
            if (UpdateProgress != null)
                UpdateProgress(this, new ContentEventArgs { Content = ProgressRatio });
        }

        void Apply(Answers answers)
        {
            // Null answers, or a locked or signed questionnaire, leave the stored answers
            // untouched.
            if (answers == null || disable)
                return;
            // Item1 is the question id and Item2 holds that question's answers, both handed to
            // SetPatientAnswersForQuestionID.
            foreach (var answer in answers)
                questionnaire.SetPatientAnswersForQuestionID(answer.Item1, answer.Item2);
        }

        static bool IsAnswered(Question q)
        {
            // Answered means at least one non-deleted answer with a choice id, text, number or
            // date set; a question with no answers is unanswered.
            return q.PatientAnswers != null && q.PatientAnswers.Values.Any(a => !a.Deleted &&
                (!string.IsNullOrEmpty(a.AnswerID) || !string.IsNullOrEmpty(a.ValueStr) || a.ValueDec.HasValue || a.ValueDate != default(DateTime)));
        }

        int RequiredPage(int step)
        {
            return FindPage(step, q => q.Required && !IsAnswered(q));
        }

        int FindPage(int step, Func<Question, bool> match)
        {
            // Scans from the next page in the step direction, skipping the current page, and
            // returns the first page with a match, or -1 if none has one; on page 1 with step -1
            // only page 0 is checked.
            for (int p = page + step; p >= 0 && p < PageCount; p += step)
                if (questions.Skip(p * page_size).Take(page_size).Any(match))
                    return p;
            return -1;
        }

        /// <summary>
        /// The next page; with the skip-to-unanswered setting on, the next page holding a question
        /// still unanswered (the last page when none is).
        /// </summary>
        int NextPage()
        {
            // On the last page, or with the setting off, the result is page + 1 capped at the last
            // page.
            if (page >= PageCount - 1 || !Program.GetQuestionnaireSkipToUnansweredSetting())
                return Math.Min(page + 1, PageCount - 1);
            // Label controls take no answer and are not counted; with 4 pages, on page 0, with
            // pages 1 and 2 fully answered and page 3 not, the result is 3.
            int p = FindPage(1, q => q.ControlType != eQuestionnaireControlType.Label && !IsAnswered(q));
            return p >= 0 ? p : PageCount - 1;
        }

        void MoveToRequired(int step)
        {
            int p = RequiredPage(step);
            // When no required question is left in that direction the page stays the same, but
            // highlighting is still switched on and the page is redrawn.
            if (p >= 0)
                page = p;
            highlight_required = true;
            ShowPage();
        }

        /// <summary>
        /// A required question left unanswered is highlighted once the user has looked for them.
        /// </summary>
        public bool HighlightCard(Question q)
        {
            return highlight_required && q.Required && !IsAnswered(q);
        }

        void Save(Action<bool> done)
        {
            var pq = questionnaire.PatientQuestionnaire;
            // The stamp combines the app's current date with the device's time of day.
            pq.DateUpdated = Program.DateNow.Add(DateTime.Now.TimeOfDay);
            pq.UpdatedByEmployeeID = Data.Security.DataFactory.AuthenticatedEmpID;
            pq.Dirty = true;
            IsContentBusy = true;
            ContentIndicatorMessage = Strings.ai_saving;
            // The callback clears the spinner whatever the result; success means a non-null reply
            // with a non-null Result, and only then is the record marked as existing in the
            // database.
            QuestionnaireData.SetQuestionnaireDataAsync(Program.GetOcean(), pq, ar =>
            {
                IsContentBusy = false;
                if (ar != null && ar.Result != null)
                {
                    questionnaire.PatientQuestionnaire.ExistsInDatabase = true;
                    done(true);
                }
                else
                    done(false);
            });
        }

        /// <summary>
        /// Locks and saves the answers, then stores the signature of the chosen signer.
        /// </summary>
        public void SubmitQuestionnaire(byte[] signature)
        {
            var pq = questionnaire.PatientQuestionnaire;
            // The lock date and locking employee are set before Save so that they are stored
            // together with the answers.
            pq.DateLocked = Program.DateNow.Add(DateTime.Now.TimeOfDay);
            pq.LockedByEmployeeID = Data.Security.DataFactory.AuthenticatedEmpID;
            Save(saved =>
            {
                // A failed save stops here, so no signature is stored.
                if (!saved)
                {
                    Raise(ErrorSubmittingQuestionnaire);
                    return;
                }
                // With no signer chosen the patient signs, and RecordID is the questionnaire's
                // PatientID.
                var type = signer == null ? enumEntityType.Patient : signer.EntityType;
                var sig = new QuestionnaireSignature
                {
                    ID = "{" + Guid.NewGuid().ToString().ToUpper() + "}",
                    SignatureDate = Program.DateNow.Add(DateTime.Now.TimeOfDay),
                    RecordID = signer == null ? pq.PatientID : signer.EntityID,
                    SignatureBytes = signature,
                    Note = NoteText,
                    SignerType = type == enumEntityType.Employee ? eSignatureType.Employee_Signature
                        : type == enumEntityType.Patient ? eSignatureType.Patient_Signature : eSignatureType.Billing_Party_Signature,
                    PatientQuestionnaireID = pq.ID
                };
                QuestionnaireData.SetQuestionnaireSignatureAsync(Program.GetOcean(), sig, ar =>
                {
                    // Once the signature is stored, an employee signer raises EmployeeSigned and
                    // any other signer raises SubmittedQuestionnaire.
                    if (ar == null || !ar.Result)
                        Raise(ErrorSubmittingQuestionnaire);
                    else
                        Raise(type == enumEntityType.Employee ? EmployeeSigned : SubmittedQuestionnaire);
                });
            });
        }

        /// <summary>
        /// After signing the questionnaire can no longer be changed; the page is shown again read-only.
        /// </summary>
        public void SignedRefresh()
        {
            // Apply ignores answers from now on; SaveVisible and SubmitVisible are notified
            // because both read disable.
            disable = true;
            OnPropertyChanged("SaveVisible");
            OnPropertyChanged("SubmitVisible");
            ShowPage();
        }

        void SetMode(int m)
        {
            Mode = m;
            // Any mode other than QuestionnaireMode.Patient is treated as staff mode.
            ModeSelection = m == QuestionnaireMode.Patient ? Strings.patient_mode : Strings.staff_mode;
            ModeIcon = m == QuestionnaireMode.Patient ? "patient_mode.png" : "staff_mode.png";
            // Patient mode offers persons as signers, and staff mode offers employees.
            SigningPartyList = m == QuestionnaireMode.Patient ? persons : employees;
            SignInstructions = m == QuestionnaireMode.Patient ? Strings.lbl_signer_patient : Strings.lbl_signer_staff;
            foreach (var name in new[] { "ModeSelection", "ModeIcon", "SigningPartyList", "SignInstructions" })
                OnPropertyChanged(name);
        }

        void Raise(EventHandler<EventArgs> handler)
        {
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        public ICommand NextQuestionCommand { get; protected set; }
        public ICommand PrevQuestionCommand { get; protected set; }
        public ICommand ReqNextQuestionCommand { get; protected set; }
        public ICommand ReqPrevQuestionCommand { get; protected set; }
        public ICommand SaveQuestionnaireCommand { get; protected set; }
        public ICommand SubmitQuestionnaireCommand { get; protected set; }
        public ICommand BackButtonPressedCommand { get; protected set; }
        public ICommand ChangeModeCommand { get; protected set; }
        public ICommand PersonSelectedCommand { get; protected set; }
        public ICommand NoteChangedCommand { get; protected set; }

        public int Mode { get { return mode; } protected set { mode = value; OnPropertyChanged("Mode"); } }
        public bool Disable { get { return disable; } }
        public bool SaveVisible { get { return !disable; } }
        public bool SubmitVisible { get { return !disable; } }
        public bool PrevVisible { get { return page > 0; } }
        public bool NextVisible { get { return page < PageCount - 1; } }
        /// <summary>
        /// Both flags scan the pages again through RequiredPage each time they are read.
        /// </summary>
        public bool ReqPrevVisible { get { return RequiredPage(-1) >= 0; } }
        public bool ReqNextVisible { get { return RequiredPage(1) >= 0; } }
        /// <summary>
        /// Page index 1 of 4 pages gives (1 + 1) / 4 = 0.5.
        /// </summary>
        public double ProgressRatio { get { return (page + 1) / (double)PageCount; } }
        public string QuestionnaireTitle { get; protected set; }
        public string QuestionnaireInstructions { get; protected set; }
        public string ModeSelection { get; protected set; }
        public string ModeIcon { get; protected set; }
        public string SignInstructions { get; protected set; }
        public List<IRelationship> SigningPartyList { get; protected set; }
        public string PatientName { get { return patient_name; } protected set { patient_name = value; OnPropertyChanged("PatientName"); } }
        public string PersonSelection { get { return person_selection; } protected set { person_selection = value; OnPropertyChanged("PersonSelection"); } }

        public string NoteText
        {
            get { return note_text; }
            protected set
            {
                note_text = value;
                OnPropertyChanged("NoteText");
                // NoteButton is derived from note_text, so it is notified as well.
                OnPropertyChanged("NoteButton");
            }
        }

        public string NoteButton { get { return string.IsNullOrEmpty(note_text) ? "note_add.png" : "note_edit.png"; } }
    }
}
