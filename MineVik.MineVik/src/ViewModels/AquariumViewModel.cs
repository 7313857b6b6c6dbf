/*
 * Drives the patient education media screens. On the first Appearing, LoadAquarium fetches
 * presentations (syncing thumbnails), libraries, diagnoses, treatments and playlists off the UI
 * thread, then builds the option lists, loads the default playlist and filters on the main thread.
 * ApplyFilters rebuilds FilterItemsSource and BuildShareItems rebuilds the patient's list, both
 * from presentations and shared_ids. Share changes edit shared_ids and are saved by SaveShared,
 * which then reloads the patient's list from the server. Play fetches media sources and records
 * play history in the file cache before it hands off to the player.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using MineVik.Data.Core;
using MineVik.DataModel.Aquarium;
using MineVik.DataModel.Core.Aquarium;
using MineVik.DataModel.Core.Patients;
using MineVik.MineVik.Interfaces;
using MineVik.MineVik.Resources;
using MineVik.MobileShared;
using MineVik.MobileShared.Models;
using MineVik.Utility;
using Xamarin.Forms;
using AquariumData = MineVik.Data.Aquarium.DataFactory;

namespace MineVik.MineVik.ViewModels
{
    /// <summary>
    /// Patient education media: the presentation list filtered by library, diagnosis, treatment and
    /// search text, the server playlists, and the presentations shared with one patient.
    /// </summary>
    public class AquariumViewModel : BaseViewModel
    {
        /// <summary>
        /// These are keys in the server-scoped file cache. They hold refresh settings, the last
        /// chosen library ID (stored as a one-element list), and played presentation IDs with the
        /// most recent first.
        /// </summary>
        const string SettingsKey = "AquariumSettings", LibraryKey = "AquariumLibrary", PlayedKey = "AquariumRecentlyPlayed";

        readonly AquariumThumbnailLoader thumb_loader = new AquariumThumbnailLoader();
        List<AquariumPresentation> presentations = new List<AquariumPresentation>();
        List<AquariumDiagnosis> diagnoses = new List<AquariumDiagnosis>();
        List<AquariumTreatment> treatments = new List<AquariumTreatment>();
        List<AquariumPlaylistItem> playlist_items = new List<AquariumPlaylistItem>();
        List<AquariumLibraryPresentation> library_presentations = new List<AquariumLibraryPresentation>();
        /// <summary>
        /// Presentations checked in the current playlist; the list is cleared whenever another
        /// playlist is chosen.
        /// </summary>
        readonly List<AquariumPresentation> queued = new List<AquariumPresentation>();
        /// <summary>
        /// IDs shared with Patient. They set the check marks in FilterItemsSource and decide which
        /// rows share_items holds, in this order.
        /// </summary>
        List<string> shared_ids = new List<string>();
        /// <summary>
        /// The chosen AquariumDiagnosis and AquariumTreatment, or null when "all" is selected.
        /// </summary>
        object diagnosis_filter, treatment_filter;
        string search_filter;
        bool loaded, edit_shared;
        IPatient patient;
        /// <summary>
        /// library_id starts at EVERYTHING, which applies no library narrowing.
        /// </summary>
        string name, patient_name, birthday, age, library_id = "EVERYTHING", diagnosis_selection, treatment_selection, playlist_selection, search_text;
        ImageSource default_image;
        List<object> diagnosis_options, treatment_options, playlist_options;
        List<AquariumPresentationItem> filter_items, playlist_items_source;
        /// <summary>
        /// One instance serves the page's whole life; BuildShareItems clears and refills it in
        /// place.
        /// </summary>
        ObservableCollection<AquariumPresentationItem> share_items = new ObservableCollection<AquariumPresentationItem>();

        public event EventHandler<EventArgs> LoadedPage, SharedWithNoPatientSelected, BeginSearch, EndSearch, MediaFailedDownload, RefreshGrid;
        public event EventHandler<ContentEventArgs> ShowToast, MediaDownloaded;

        public AquariumViewModel(PopupWrapper layout) : this(layout, null)
        {
        }

        public AquariumViewModel(PopupWrapper layout, string patient_id)
        {
            // The patient tab exists only when the AquariumShare feature is supported, so
            // CarouselItems holds two or three pages.
            var pages = new List<AquariumPageItem>
            {
                new AquariumPageItem { PageTitle = Strings.aq_main_tab, PopupLayout = layout, VM = this },
                new AquariumPageItem { PageTitle = Strings.aq_playlist_tab, PopupLayout = layout, VM = this }
            };
            if (Program.FeatureSupported(enumAppFeature.AquariumShare))
                pages.Add(new AquariumPageItem { PageTitle = Strings.aq_patient_tab, PopupLayout = layout, VM = this });
            CarouselItems = pages;
            PatientShareItemTemplate = new AquariumPatientTemplateSelector();
            // Reads the cached one-element list; an empty or missing entry leaves library_id at
            // EVERYTHING.
            var saved_library = Program.GetOceanCache().GetData<List<string>>(FileCache.CacheScope.Server, LibraryKey).FirstOrDefault();
            if (!string.IsNullOrEmpty(saved_library))
                library_id = saved_library;

            // The settings and player flags reset on every appearance, while the loaded flag
            // limits the server load to the first appearance.
            AppearingCommand = new Command(() =>
            {
                ShowingAquariumSettings = false;
                ShowingAquariumPlayer = false;
                if (!loaded)
                {
                    loaded = true;
                    LoadAquarium();
                }
            });
            // Stores the current library ID so the next session opens on it.
            CachePageCommand = new Command(() =>
                Program.GetOceanCache().SetData(FileCache.CacheScope.Server, LibraryKey, new List<string> { library_id }));
            DiagnosisOptionSelectedCommand = new Command<object>(o =>
            {
                diagnosis_filter = o as AquariumDiagnosis;
                // ToString also covers the "all" string option, for which the as-cast above leaves
                // the filter null.
                DiagnosisSelection = o.ToString();
                // A diagnosis narrows the treatment choices to the ones linked to it.
                treatment_filter = null;
                TreatmentSelection = Strings.op_all;
                BuildTreatmentOptions();
                ApplyFilters();
            });
            TreatmentOptionSelectedCommand = new Command<object>(o =>
            {
                // Choosing "all" leaves the filter null, so only the diagnosis, library and search
                // text narrow the list.
                treatment_filter = o as AquariumTreatment;
                TreatmentSelection = o.ToString();
                ApplyFilters();
            });
            // The filter is reapplied on each search command; the empty-search command clears the
            // text and shows the unsearched list again.
            FilterSearchCommand = new Command<string>(text => { search_filter = text; ApplyFilters(); });
            EmptySearchCommand = new Command<string>(text => { search_filter = null; ApplyFilters(); });
            PresentationSelectedCommand = new Command<AquariumPresentation>(p => Play(new List<AquariumPresentation> { p }, false));
            SharedPresentationSelectedCommand = new Command<AquariumPresentationItem>(item =>
            {
                // Taps on the shared list are ignored while it is being edited.
                if (IsInEditSharedMode)
                    return;
                // Plays the shared list from the chosen item on, as the patient will see it.
                var shared = share_items.Select(x => x.Presentation).ToList();
                // Example: with shared rows A, B, C and B tapped, IndexOf gives 1 and Skip drops
                // A, so B and C play.
                Play(shared.Skip(shared.IndexOf(item.Presentation)).ToList(), true);
            });
            PlaylistOptionSelectedCommand = new Command<object>(o =>
            {
                PlaylistSelection = o.ToString();
                queued.Clear();
                // A choice that is not an AquariumPlaylist becomes null, and LoadPlaylist then
                // gives an empty list.
                LoadPlaylist(o as AquariumPlaylist);
            });
            AddRemoveVideoCommand = new Command<AquariumPresentation>(p =>
            {
                // Remove returns false when p was not queued, and in that case p is added, so each
                // call toggles p.
                if (!queued.Remove(p))
                    queued.Add(p);
                // IsShared is the check mark of a list row.
                PlaylistItemsSource.First(x => x.Presentation == p).IsShared = queued.Contains(p);
            });
            PlayAllPlaylistCommand = new Command(() => Play(PlaylistItemsSource?.Select(x => x.Presentation).ToList(), false));
            // The played order follows the playlist, not the order in which rows were checked.
            PlaySelectedCommand = new Command(() => Play(PlaylistItemsSource?.Select(x => x.Presentation).Where(queued.Contains).ToList(), false));

            // When a patient ID is given, the patient and their shared list load straight away,
            // before the media catalogue arrives on the first appearance.
            if (!string.IsNullOrEmpty(patient_id))
                LoadPatient(patient_id);
        }

        #region Loading
        /// <summary>
        /// Any call shows the busy indicator until the main-thread step finishes or an exception is
        /// handled.
        /// </summary>
        void LoadAquarium()
        {
            IsContentBusy = true;
            ContentIndicatorMessage = Strings.ai_loading;
            // Server calls run off the UI thread, and bound lists are replaced inside
            // BeginInvokeOnMainThread further down.
            ThreadPool.QueueUserWorkItem(() =>
            {
                try
                {
                    var ocean = Program.GetOcean();
                    var cache = Program.GetOceanCache();
                    var settings = cache.GetData<AquariumSettings>(FileCache.CacheScope.Server, SettingsKey);
                    // The time is taken before the request, so items changed during the download
                    // are asked for again next time.
                    var refreshed = DateTime.Now;
                    // Only thumbnails changed since the last refresh come from the server; the
                    // others are read back from the file cache.
                    var list = AquariumData.GetAquariumPresentations(ocean, cache, settings.LastRefresh, null);
                    // A null reply keeps the previous presentations and LastRefresh, so the next
                    // load asks again from the same point.
                    if (list != null)
                    {
                        AquariumData.SyncPresentationThumbnails(cache, list, null);
                        presentations = list;
                        settings.LastRefresh = refreshed;
                        cache.SetData(FileCache.CacheScope.Server, SettingsKey, settings);
                    }
                    // Each missing reply becomes an empty list, so the later Where, Find and
                    // Contains calls never meet null.
                    AquariumLibraries = AquariumData.GetLibraries(ocean) ?? new List<AquariumLibrary>();
                    library_presentations = AquariumData.GetLibrariesPresentations(ocean) ?? new List<AquariumLibraryPresentation>();
                    diagnoses = AquariumData.GetDiagnoses(ocean) ?? new List<AquariumDiagnosis>();
                    treatments = AquariumData.GetTreatments(ocean) ?? new List<AquariumTreatment>();
                    var playlists = AquariumData.GetPlaylists(ocean) ?? new List<AquariumPlaylist>();
                    playlist_items = AquariumData.GetPlaylistsItems(ocean) ?? new List<AquariumPlaylistItem>();

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // "all" is placed first, ahead of the diagnosis objects, and both
                        // selectors are reset to it.
                        DiagnosisOptionList = new List<object> { Strings.op_all }.Concat(diagnoses).ToList();
                        DiagnosisSelection = TreatmentSelection = Strings.op_all;
                        BuildTreatmentOptions();
                        PlaylistOptionList = playlists.Cast<object>().ToList();
                        // The playlist flagged IsDefault is preferred, otherwise the first one;
                        // with no playlists the playlist rows are left untouched.
                        var first = playlists.FirstOrDefault(x => x.IsDefault) ?? playlists.FirstOrDefault();
                        if (first != null)
                        {
                            PlaylistSelection = first.ToString();
                            LoadPlaylist(first);
                        }
                        ApplyFilters();
                        // The patient's shared list may have come before the presentations it names.
                        BuildShareItems();
                        IsContentBusy = false;
                    });
                }
                catch (Exception ex)
                {
                    // Clears the busy indicator so a failed load does not leave the page waiting.
                    IsContentBusy = false;
                    ExceptionHandler.HandleException(ex, true);
                }
            });
        }

        /// <summary>
        /// Example: a diagnosis whose TreatmentIDs are {2, 5} leaves "all" plus treatments 2 and 5;
        /// with no diagnosis every treatment is listed.
        /// </summary>
        void BuildTreatmentOptions()
        {
            var diagnosis = diagnosis_filter as AquariumDiagnosis;
            TreatmentOptionList = new List<object> { Strings.op_all }
                .Concat(treatments.Where(t => diagnosis == null || diagnosis.TreatmentIDs.Contains(t.ID))).ToList();
        }

        void LoadPlaylist(AquariumPlaylist playlist)
        {
            // Rows follow each entry's Index, and entries whose presentation is not in
            // presentations are dropped. A null playlist gives no rows.
            var items = playlist_items.Where(x => playlist != null && x.PlaylistID == playlist.ID).OrderBy(x => x.Index)
                .Select(x => presentations.Find(p => p.ID == x.PresentationID)).Where(p => p != null);
            PlaylistItemsSource = MakeItems(items, AquariumShareStatus.None);
        }

        List<AquariumPresentationItem> MakeItems(IEnumerable<AquariumPresentation> list, AquariumShareStatus status)
        {
            // Creates new row objects on every call and starts loading thumbnails for them, so
            // earlier rows are not reused.
            var items = list.Select(p => new AquariumPresentationItem { Presentation = p, Title = p.Description, Status = status }).ToList();
            thumb_loader.Run(null, items);
            return items;
        }

        /// <summary>
        /// Library, diagnosis, treatment and search text all narrow the list; hidden media shows only
        /// under the hidden library.
        /// </summary>
        void ApplyFilters()
        {
            if (BeginSearch != null) BeginSearch(this, EventArgs.Empty);
            // The first split is by visibility: every library except HIDDEN sees only non-hidden
            // media, and HIDDEN sees only hidden media.
            IEnumerable<AquariumPresentation> list = presentations.Where(p => p.IsHidden == (library_id == "HIDDEN"));
            switch (library_id)
            {
                case "EVERYTHING":
                case "HIDDEN":
                    break;
                case "MOVIES": list = list.Where(p => p.MediaType == enumPresentationMediaType.Movie); break;
                case "STILLS": list = list.Where(p => p.MediaType == enumPresentationMediaType.Image); break;
                case "MANUFACTURER": list = list.Where(p => p.IsVendorSupplied); break;
                case "USER": list = list.Where(p => p.IsCustomContent); break;
                // This case only reorders, newest first, and removes nothing.
                case "RECENTLYADDED": list = list.OrderByDescending(p => p.DateAdded); break;
                case "RECENTLYPLAYED":
                    var played = Program.GetOceanCache().GetData<List<string>>(FileCache.CacheScope.Server, PlayedKey);
                    // Join walks played first, so results follow play order with the most recent
                    // first, and IDs that are no longer present drop out.
                    list = played.Join(list, id => id, p => p.ID, (id, p) => p);
                    break;
                default:
                    // Any other ID is a server library, and its members come from
                    // library_presentations.
                    var ids = library_presentations.Where(x => x.LibraryID == library_id).Select(x => x.PresentationID).ToList();
                    list = list.Where(p => ids.Contains(p.ID));
                    break;
            }
            var diagnosis = diagnosis_filter as AquariumDiagnosis;
            if (diagnosis != null)
                list = list.Where(p => diagnosis.PresentationIDs.Contains(p.ID));
            var treatment = treatment_filter as AquariumTreatment;
            if (treatment != null)
                list = list.Where(p => treatment.PresentationIDs.Contains(p.ID));
            if (!string.IsNullOrWhiteSpace(search_filter))
                list = list.Where(p => (p.Description + " " + p.Keywords).IndexOf(search_filter, StringComparison.OrdinalIgnoreCase) >= 0);

            // Without the sharing feature, the rows show no share control.
            var status = Program.FeatureSupported(enumAppFeature.AquariumShare) ? AquariumShareStatus.Shareable : AquariumShareStatus.None;
            var items = MakeItems(list, status);
            foreach (var item in items)
            {
                item.IsShared = shared_ids.Contains(item.Presentation.ID);
                // The handler is attached after IsShared is set, so setting the initial value does
                // not trigger FilterItemShareChanged.
                item.PropertyChanged += (s, e) => { if (e.PropertyName == "IsShared") FilterItemShareChanged((AquariumPresentationItem)s); };
            }
            FilterItemsSource = items;
            if (EndSearch != null) EndSearch(this, EventArgs.Empty);
            if (RefreshGrid != null) RefreshGrid(this, EventArgs.Empty);
        }

        /// <summary>
        /// With no patient, at most one checked row is remembered for later, and unchecking clears
        /// it. With a patient, the check is mirrored into shared_ids and the shared list is rebuilt
        /// in edit mode.
        /// </summary>
        void FilterItemShareChanged(AquariumPresentationItem item)
        {
            if (Patient == null)
            {
                // Remembered so the share can be completed once a patient is chosen.
                PresentationItemSharedWithNoPatientSelected = item.IsShared ? item : null;
                if (item.IsShared && SharedWithNoPatientSelected != null)
                    SharedWithNoPatientSelected(this, EventArgs.Empty);
                return;
            }
            // Skips changes that already match shared_ids, such as rows rebuilt from the current
            // list.
            if (item.IsShared == shared_ids.Contains(item.Presentation.ID))
                return;
            if (item.IsShared)
                shared_ids.Add(item.Presentation.ID);
            else
                shared_ids.Remove(item.Presentation.ID);
            // The server is not told here; the change is saved only when SetSharedPresentations
            // runs.
            IsInEditSharedMode = true;
            BuildShareItems();
        }
        #endregion

        #region Playing
        /// <summary>
        /// Asks the server for each presentation's media sources, then hands the list to the player.
        /// </summary>
        void Play(List<AquariumPresentation> list, bool shared)
        {
            // A Play request made while content is busy, including during another fetch, is
            // dropped.
            if (list == null || list.Count == 0 || IsContentBusy)
                return;
            IsContentBusy = true;
            ContentIndicatorMessage = Strings.ai_downloading;
            ThreadPool.QueueUserWorkItem(() =>
            {
                bool failed = false;
                foreach (var p in list)
                {
                    // Every request names Android as the client OS, together with the actual
                    // runtime platform and the page size truncated to whole units.
                    p.Sources = AquariumData.GetMediaFileSource(Program.GetOcean(), p, enumClientOS.Android, Device.RuntimePlatform, (int)App.PageWidth, (int)App.PageHeight);
                    // If any presentation has no sources, the whole batch fails and nothing plays
                    // or enters the history.
                    failed |= p.Sources == null || p.Sources.Count == 0;
                }
                IsContentBusy = false;
                if (failed)
                {
                    if (MediaFailedDownload != null) MediaFailedDownload(this, EventArgs.Empty);
                    return;
                }
                var cache = Program.GetOceanCache();
                var played = cache.GetData<List<string>>(FileCache.CacheScope.Server, PlayedKey);
                // Example: with played [C, A, D] and list [A, B], removal leaves [C, D] and
                // insertion gives [A, B, C, D].
                played.RemoveAll(id => list.Any(p => p.ID == id));
                played.InsertRange(0, list.Select(p => p.ID));
                cache.SetData(FileCache.CacheScope.Server, PlayedKey, played);

                PlayingSharedVideos = shared;
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Android plays in its own activity, which records each shared presentation the
                    // patient views; elsewhere the page shows AquariumPlayerPage over this one.
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        // A patient ID is passed only for shared playback, so only those views are
                        // reported against the patient.
                        DependencyService.Get<IAquariumPlayer>().PlayVideo(list, shared ? Patient.ID : null);
                        return;
                    }
                    ShowingAquariumPlayer = true;
                    if (MediaDownloaded != null) MediaDownloaded(this, new ContentEventArgs { Content = list });
                });
            });
        }

        public bool PlayingSharedVideos { get; set; }

        /// <summary>
        /// Reports one view to the server without waiting for a reply; it does nothing when no
        /// patient is set.
        /// </summary>
        public void PatientPlayingSharedPresentation(AquariumPresentation presentation)
        {
            if (Patient != null)
                AquariumData.PatientViewedSharedPresentationAsync(Program.GetOcean(), Patient.ID, presentation.ID, null, null);
        }
        #endregion

        #region Patient sharing
        /// <summary>
        /// Fetches the patient, then fills the header fields on the main thread, raises LoadedPage
        /// and reloads the shared list. The 96 x 96 default image is requested from the same
        /// callback.
        /// </summary>
        public void LoadPatient(string patient_id)
        {
            IsLoadingSharedPresentations = true;
            global::MineVik.Data.Patients.DataFactory.GetPatientAsync(Program.GetOcean(), patient_id, ar =>
            {
                // On failure only the loading flag is cleared, and any earlier patient stays set.
                if (ar == null || ar.Result == null)
                {
                    IsLoadingSharedPresentations = false;
                    return;
                }
                Device.BeginInvokeOnMainThread(() =>
                {
                    var p = ar.Result;
                    Patient = p;
                    Name = PatientName = p.Name;
                    // MinValue stands for a missing birth date; both date fields then show a
                    // single space.
                    Birthday = p.BirthDate == DateTime.MinValue ? " " : p.BirthDate.ToString(App.Locale.DateTimeFormat.ShortDatePattern);
                    Age = p.BirthDate == DateTime.MinValue ? " " : ProfileMugshotViewModel.CalculateAge(p.BirthDate, DateTime.Today);
                    OnPropertyChanged("IsPatientSet");
                    OnPropertyChanged("ShowEditSharedIcon");
                    if (LoadedPage != null) LoadedPage(this, EventArgs.Empty);
                    ReloadSharedPresentationsForCurrentPatient();
                });
                global::MineVik.Data.Images.DataFactory.GetEntityDefaultImageAsync(Program.GetOcean(), patient_id, global::MineVik.DataModel.Core.enumEntityType.Patient, 96, 96, img =>
                {
                    // An empty or missing image leaves DefaultImageSource unchanged; each read of
                    // the source wraps the bytes in a new MemoryStream.
                    if (img != null && img.Result != null && img.Result.Length > 0)
                        DefaultImageSource = ImageSource.FromStream(() => new System.IO.MemoryStream(img.Result));
                });
            });
        }

        /// <summary>
        /// Resets every patient field and leaves edit mode without saving. The shared and filtered
        /// lists are then rebuilt so that no row shows as shared.
        /// </summary>
        public void ClearPatient()
        {
            Patient = null;
            Name = Birthday = Age = null;
            PatientName = string.Empty;
            DefaultImageSource = null;
            shared_ids = new List<string>();
            edit_shared = false;
            OnPropertyChanged("IsInEditSharedMode");
            OnPropertyChanged("IsPatientSet");
            OnPropertyChanged("ShowEditSharedIcon");
            BuildShareItems();
            ApplyFilters();
        }

        /// <summary>
        /// Replaces shared_ids with the server's list and merges in any share made before a patient
        /// was chosen. It then refilters, which refreshes check marks and, through
        /// IsInEditSharedMode, the patient's list.
        /// </summary>
        public void ReloadSharedPresentationsForCurrentPatient()
        {
            if (Patient == null)
                return;
            IsLoadingSharedPresentations = true;
            AquariumData.GetSharedPresentationIdsByPatientAsync(Program.GetOcean(), Patient.ID, ar =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // A failed reply is treated as nothing shared.
                    shared_ids = (ar != null && ar.Result != null) ? ar.Result.ToList() : new List<string>();
                    // A share made before the patient was chosen is added now and left for the user
                    // to save.
                    var pending = PresentationItemSharedWithNoPatientSelected;
                    if (pending != null && !shared_ids.Contains(pending.Presentation.ID))
                        shared_ids.Add(pending.Presentation.ID);
                    if (PlaylistSharedWithNoPatientSelected)
                        shared_ids.AddRange(PlaylistItemsSource.Select(x => x.Presentation.ID).Where(id => !shared_ids.Contains(id)));
                    // Edit mode is entered only when something pending was merged in, so the user
                    // still has to save it.
                    bool edit = pending != null || PlaylistSharedWithNoPatientSelected;
                    PresentationItemSharedWithNoPatientSelected = null;
                    PlaylistSharedWithNoPatientSelected = false;
                    IsLoadingSharedPresentations = false;
                    IsInEditSharedMode = edit;
                    ApplyFilters();
                });
            }, null);
        }

        /// <summary>
        /// Saves the rows still checked in the patient list, in that list's order, so unchecked
        /// rows are no longer shared.
        /// </summary>
        public void SetSharedPresentations()
        {
            if (Patient == null)
                return;
            var ids = share_items.Where(x => x.IsShared).Select(x => x.Presentation.ID).ToArray();
            SaveShared(ids);
        }

        /// <summary>
        /// Adds the whole playlist or only the checked rows to what the patient already has.
        /// </summary>
        public void SharePlaylist(bool all)
        {
            // Example: with shared [A], playlist [A, B, C] and B queued, all=false saves [A, B]
            // and all=true saves [A, B, C].
            var add = PlaylistItemsSource.Where(x => all || queued.Contains(x.Presentation)).Select(x => x.Presentation.ID);
            SaveShared(shared_ids.Concat(add.Where(id => !shared_ids.Contains(id))).ToArray());
        }

        /// <summary>
        /// Sends the patient's complete set, replacing whatever the server had. On success the list
        /// reloads from the server; on failure a toast is raised and the local lists stay as they
        /// are.
        /// </summary>
        void SaveShared(string[] ids)
        {
            IsContentBusy = true;
            ContentIndicatorMessage = Strings.ai_saving;
            AquariumData.SetSharedPresentationsForPatientAsync(Program.GetOcean(), Patient.ID, ids, ar =>
            {
                IsContentBusy = false;
                if (ar == null || !ar.Result)
                {
                    if (ShowToast != null) ShowToast(this, new ContentEventArgs { Content = Strings.error_occurred });
                    return;
                }
                Device.BeginInvokeOnMainThread(ReloadSharedPresentationsForCurrentPatient);
            }, null);
        }

        public bool QueuedPlaylist()
        {
            // True when any playlist row is checked.
            return queued.Count > 0;
        }

        /// <summary>
        /// Marks the whole current playlist to be shared once a patient is chosen;
        /// ReloadSharedPresentationsForCurrentPatient later merges all of its rows.
        /// </summary>
        public void OnSharedWithNoPatientSelected()
        {
            PlaylistSharedWithNoPatientSelected = true;
            if (SharedWithNoPatientSelected != null)
                SharedWithNoPatientSelected(this, EventArgs.Empty);
        }

        void BuildShareItems()
        {
            share_items.Clear();
            var status = edit_shared ? AquariumShareStatus.Shareable : AquariumShareStatus.None;
            // Rows follow shared_ids order, and IDs without a loaded presentation are skipped, so
            // the list stays empty until presentations arrive. Every row is checked, and rows are
            // shareable and movable only in edit mode.
            foreach (var item in MakeItems(shared_ids.Select(id => presentations.Find(p => p.ID == id)).Where(p => p != null), status))
            {
                item.IsShared = true;
                item.IsMovable = edit_shared;
                share_items.Add(item);
            }
            OnPropertyChanged("PatientHasSharedPresentations");
        }

        public IPatient Patient
        {
            get { return patient; }
            protected set { patient = value; }
        }

        public bool IsPatientSet { get { return Patient != null; } }

        public bool ShowEditSharedIcon { get { return Patient != null && !edit_shared; } }

        public bool IsInEditSharedMode
        {
            get { return edit_shared; }
            set
            {
                // Edit mode is refused without a patient, and every set rebuilds share_items
                // because row status and movability depend on it.
                edit_shared = value && Patient != null;
                OnPropertyChanged("IsInEditSharedMode");
                OnPropertyChanged("ShowEditSharedIcon");
                BuildShareItems();
            }
        }

        public bool IsLoadingSharedPresentations { get; protected set; }
        public AquariumPresentationItem PresentationItemSharedWithNoPatientSelected { get; set; }
        public bool PlaylistSharedWithNoPatientSelected { get; set; }
        public bool PatientHasSharedPresentations { get { return share_items.Count > 0; } }
        /// <summary>
        /// The setter ignores its value; the collection is only ever changed in place.
        /// </summary>
        public ObservableCollection<AquariumPresentationItem> PatientShareItemsSource { get { return share_items; } set { } }
        public DataTemplateSelector PatientShareItemTemplate { get; protected set; }
        #endregion

        #region Settings
        public List<AquariumLibrary> AquariumLibraries { get; protected set; } = new List<AquariumLibrary>();

        public string SelectedLibraryID { get { return library_id; } }

        public void LibrarySelected(string id)
        {
            // Switches library, saves the choice to the cache and refilters at once.
            library_id = id;
            CachePageCommand.Execute(null);
            ApplyFilters();
        }

        /// <summary>
        /// Drops cached thumbnails, media, refresh settings and play history, then loads everything
        /// again from the server.
        /// </summary>
        public void ClearAllCacheData()
        {
            var cache = Program.GetOceanCache();
            cache.ClearAquariumThumbnails();
            cache.ClearAquariumMedia();
            cache.ClearAquariumCustomMedia();
            cache.DeleteData(FileCache.CacheScope.Server, SettingsKey);
            cache.DeleteData(FileCache.CacheScope.Server, PlayedKey);
            LoadAquarium();
        }

        public bool ShowingAquariumSettings { get; set; }
        public bool ShowingAquariumPlayer { get; set; }
        #endregion

        #region Bound properties
        public List<AquariumPageItem> CarouselItems { get; protected set; }

        public ICommand AppearingCommand { get; protected set; }
        public ICommand CachePageCommand { get; protected set; }
        public ICommand DiagnosisOptionSelectedCommand { get; protected set; }
        public ICommand TreatmentOptionSelectedCommand { get; protected set; }
        public ICommand FilterSearchCommand { get; protected set; }
        public ICommand EmptySearchCommand { get; protected set; }
        public ICommand PresentationSelectedCommand { get; protected set; }
        public ICommand SharedPresentationSelectedCommand { get; protected set; }
        public ICommand PlaylistOptionSelectedCommand { get; protected set; }
        public ICommand AddRemoveVideoCommand { get; protected set; }
        public ICommand PlayAllPlaylistCommand { get; protected set; }
        public ICommand PlaySelectedCommand { get; protected set; }

        /// <summary>
        /// Detaches every handler of these three events; the other events keep theirs.
        /// </summary>
        public void ClearAquariumFilterEvents()
        {
            BeginSearch = null;
            EndSearch = null;
            MediaFailedDownload = null;
        }

        /// <summary>
        /// Tablets and other larger idioms use the grid, and phones use the list.
        /// </summary>
        public bool GridMode { get { return Device.Idiom != TargetIdiom.Phone; } }
        public bool ListMode { get { return !GridMode; } }

        public string Name { get { return name; } protected set { name = value; OnPropertyChanged("Name"); } }
        public string PatientName { get { return patient_name; } set { patient_name = value; OnPropertyChanged("PatientName"); } }
        public string Birthday { get { return birthday; } protected set { birthday = value; OnPropertyChanged("Birthday"); } }
        public string Age { get { return age; } protected set { age = value; OnPropertyChanged("Age"); } }
        public ImageSource DefaultImageSource { get { return default_image; } protected set { default_image = value; OnPropertyChanged("DefaultImageSource"); } }
        public string SearchBarText { get { return search_text; } set { search_text = value; OnPropertyChanged("SearchBarText"); } }
        public string DiagnosisSelection { get { return diagnosis_selection; } protected set { diagnosis_selection = value; OnPropertyChanged("DiagnosisSelection"); } }
        public string TreatmentSelection { get { return treatment_selection; } protected set { treatment_selection = value; OnPropertyChanged("TreatmentSelection"); } }
        public string PlaylistSelection { get { return playlist_selection; } protected set { playlist_selection = value; OnPropertyChanged("PlaylistSelection"); } }
        public List<object> DiagnosisOptionList { get { return diagnosis_options; } protected set { diagnosis_options = value; OnPropertyChanged("DiagnosisOptionList"); } }
        public List<object> TreatmentOptionList { get { return treatment_options; } protected set { treatment_options = value; OnPropertyChanged("TreatmentOptionList"); } }
        public List<object> PlaylistOptionList { get { return playlist_options; } protected set { playlist_options = value; OnPropertyChanged("PlaylistOptionList"); } }
        public List<AquariumPresentationItem> FilterItemsSource { get { return filter_items; } protected set { filter_items = value; OnPropertyChanged("FilterItemsSource"); } }
        /// <summary>
        /// The getter never returns null; until the property is set, each read returns a new empty
        /// list.
        /// </summary>
        public List<AquariumPresentationItem> PlaylistItemsSource { get { return playlist_items_source ?? new List<AquariumPresentationItem>(); } protected set { playlist_items_source = value; OnPropertyChanged("PlaylistItemsSource"); } }
        #endregion
    }
}
