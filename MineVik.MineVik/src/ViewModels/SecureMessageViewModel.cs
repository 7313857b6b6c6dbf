/*
 * A view model for secure messaging that drives three screens: the group inbox with its list of
 * conversation entities, one entity's message thread, and a three-slot image preview carousel.
 * Every server call goes through Data.SecureMessage.DataFactory with a callback, and that callback
 * advances the flow: business rules, then groups, then unread counts, then templates, and on the
 * thread side thread info, then paged messages, then thumbnails. Business rules and groups are
 * stored encrypted in the Ocean cache so they can be shown before fresh copies arrive. Sending
 * adds a local message item at once, keeps the post for resending, and uploads attachments one at
 * a time. Timers batch read and unread marks, throttle thumbnail downloads and poll the inbox
 * count. MessagingCenterInit or MessagingCenterEntityInit must run first so rules and mime types
 * are loaded, and OnExit stops the recurring timers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Multimedia = Xamarin.Essentials;
using MemoryStream = System.IO.MemoryStream;
using CacheScope = MineVik.Data.Core.FileCache.CacheScope;

using MineVik.DataModel.Core;
using MineVik.DataModel.SecureMessage;
using MineVik.DataModel.Settings;
using MineVik.Data.Core.Ocean;
using MineVik.MobileShared;
using MineVik.MineVik.Models;
using MineVik.MobileShared.Models;
using MineVik.MobileShared.Interfaces;
using MineVik.MobileShared.SecureMessage;
using MineVik.MobileShared.Utils;
using MineVik.Utility.IO;
using MineVik.Telemetry;


namespace MineVik.MineVik.ViewModels
{
    /// <summary>
    /// Holds all thread, draft and preview state for one message center page. Many members read
    /// fields that earlier callbacks filled, such as mime_types, selected_entity_id and
    /// thread_info, so the order of calls matters.
    /// </summary>
    public class SecureMessageViewModel : BaseViewModel
    {
        /// <summary>
        /// Set once a page request returns fewer than page_amount messages, or none at all. After
        /// that GetMessages does nothing until SelectedGroupEntity resets it for a new thread.
        /// </summary>
        private bool got_all_previous_messages;
        /// <summary>
        /// Allows only one GetRecentMessages request at a time. It is set before the request and
        /// cleared at the end of GetRecentSecureMessagesCallback.
        /// </summary>
        private bool getting_latest_messages;

        /// <summary>
        /// Kept in brace ("B") format. Code that builds DTOs parses it back with Guid.Parse, while
        /// GetSecureMessagesAsync receives the string as it is.
        /// </summary>
        private string selected_entity_id;
        /// <summary>
        /// An entity type code. The code compares it without regard to case against "phone",
        /// "BILL", "PAT", "DOC" and "EMP" to pick the send mode and the header layout.
        /// </summary>
        private string selected_entity_type;

        /// <summary>
        /// Images chosen in the gallery picker that have no matching camera-roll thumbnail.
        /// DeleteNewAttachment finds them again by reference equality of their thumbnail byte
        /// array.
        /// </summary>
        private List<GalleryPreviewItem> selected_non_preview_items;

        /// <summary>
        /// Backing list for GalleryPreviewThumbnails, the strip of recent camera-roll images.
        /// </summary>
        private ObservableCollection<GalleryPreviewItem> preview_items;
        /// <summary>
        /// Selected thumbnails in the order they were selected. A thumbnail's position here,
        /// counted from 1, becomes its Number label.
        /// </summary>
        private ObservableCollection<GalleryPreviewItem> selected_preview_items;

        /// <summary>
        /// Extensions taken from mime_types. DocumentPicker passes them to the document browser as
        /// its filter.
        /// </summary>
        private string[] attachable_extensions;

        /// <summary>
        /// Page number for GetMessages, starting at 1. It goes up after each full page, and
        /// GetRecentSecureMessagesCallback recomputes it.
        /// </summary>
        private int messages_page_number;
        /// <summary>
        /// A UTC time sent with every page request. SelectedGroupEntity and GetRecentMessages reset
        /// it, and paging leaves it unchanged.
        /// </summary>
        private DateTime messages_fetched_time;

        /// <summary>
        /// The message being written. Its Attachments collection holds attachments not yet sent,
        /// and SendMessage copies that collection before ResetChat clears it.
        /// </summary>
        private SecureMessageItem new_message;
        private ObservableCollection<SecureMessageItem> messages;

        private string entity_type;
        private string entity_name;
        private ObservableCollection<SelectableItem> entity_types;

        /// <summary>
        /// One list that each send clears and refills, then hands to the secure post as its
        /// Attachments.
        /// </summary>
        private List<SecureMessageAttachmentPost> attachments_to_send;
        
        /// <summary>
        /// Attachments still to upload, keyed by the id of the local message.
        /// AddSecureMessageCallback checks that a key exists before it starts uploading. The
        /// attachment callback removes items one by one and deletes the key once the queue is
        /// empty.
        /// </summary>
        private Dictionary<Guid, ObservableCollection<SecureMessageAttachmentItem>> attachments_to_upload;

        /// <summary>
        /// Business rules read from the encrypted cache in the constructor, and replaced when a
        /// fresh copy is fetched. MaxAttachmentCount limits the draft, and MimeTypes feeds
        /// mime_types.
        /// </summary>
        private SecureMessageRules rules;

        /// <summary>
        /// Null until rules with mime types are loaded. GetExtensionOfMimeType and
        /// GetMimeTypeFromFileName depend on it, so attachment handling needs one of the init paths
        /// to have run first.
        /// </summary>
        private List<MimeType> mime_types;

        /// <summary>
        /// A delay timer for each visible attachment whose thumbnail is missing, keyed by
        /// attachment id. An entry lives only from ItemAppearing until the timer fires or
        /// ItemDisappearing cancels it.
        /// </summary>
        private Dictionary<Guid, Timer> thumbnails_to_download;

        private string text_message;
        private string placeholder;

        private string group_title;

        private bool has_new_attachments;

        private bool template_list_vis;
        private bool list_refresh;

        private bool show_additional_info;

        // For Image Preview
        private ImageSource preview_image_one;
        private ImageSource preview_image_two;
        private ImageSource preview_image_three;

        /// <summary>
        /// Which of the three preview slots shows the current image. Navigation moves it around the
        /// ring One, Two, Three, so the slot that falls two steps behind is loaded with the next
        /// neighbour.
        /// </summary>
        private PreviewImageIndex preview_image_current;

        /// <summary>
        /// The attachment id each slot is waiting for, or Guid.Empty if none.
        /// GetSecureMessageImageAttachmentCallback uses these ids to find which slot a finished
        /// download belongs to.
        /// </summary>
        private Guid image_one_attach_guid;
        private Guid image_two_attach_guid;
        private Guid image_three_attach_guid;

        private string preview_message_owner;
        private string preview_message_date;

        private bool preview_enable_swiping;

        /// <summary>
        /// 1 when the current slot's image data is present and can be saved by ImageDownload, 0
        /// while it is still loading.
        /// </summary>
        private double image_downloadable;

        /// <summary>
        /// Index of the current image within currently_previewed_attachments.
        /// </summary>
        private int pa_index;
        private bool preview_image_one_loading;
        private bool preview_image_two_loading;
        private bool preview_image_three_loading;

        /// <summary>
        /// Exposes the slot that currently shows the focused image, so the page can tell which of
        /// the three image views is active.
        /// </summary>
        public PreviewImageIndex CurrentImage
        {
            get { return this.preview_image_current; }
        }

        /// <summary>
        /// Page size for thread requests: 15 messages on phones and 20 on other devices. Set in the
        /// constructor.
        /// </summary>
        private int page_amount;
        /// <summary>
        /// Side length of the square thumbnails made from camera-roll, picker, camera and document
        /// images.
        /// </summary>
        private int thumbnail_dimen;

        /// <summary>
        /// Polls every 10 ms and drains pending_thumbnail_downloads one request at a time while the
        /// shared thread pool queue is idle.
        /// </summary>
        private Timer pending_thumbnail_timer;
        /// <summary>
        /// Thumbnail requests made while the thread pool was busy, served oldest first by
        /// pending_thumbnail_timer.
        /// </summary>
        private List<PendingThumbnailDownload> pending_thumbnail_downloads;

        /// <summary>
        /// Every 5000 ms this timer posts the ids in read_message_ids as read. Only
        /// SelectedGroupEntity starts it, and SelectGroup and RefreshEntitySearch stop it.
        /// </summary>
        private Timer read_message_timer;
        private List<Guid> read_message_ids;

        /// <summary>
        /// Ids the server already has as read, either because they were loaded that way or because
        /// a read post succeeded. They keep ItemAppearing from queuing the same message again.
        /// </summary>
        private List<Guid> messages_ids_cached_read;

        /// <summary>
        /// The unread counterpart of read_message_timer. It posts ids that AddMessageToUnreadList
        /// queued.
        /// </summary>
        private Timer unread_message_timer;
        private List<Guid> unread_message_ids;

        /// <summary>
        /// Ids the server has confirmed as unread. Their presence keeps ItemAppearing from queuing
        /// them as read.
        /// </summary>
        private List<Guid> messages_ids_cached_unread;

        private string age_label;
        private string provider_label;
        private string location_label;
        private string next_appointment_label;
        private string phone_selection;
        private string recall_label;

        private bool pat_status_vis;

        private string pat_status_label;
        private string pat_dd_selection;

        private Color pat_status_txt_color;
        private Color pat_status_bg_color;

        private Color pat_spec_txt_color;
        private Color pat_spec_bg_color;

        private bool is_secure_enabled;

        private bool more_than_one_pnumber;

        /// <summary>
        /// Thread info from the last GetEntityThreadInfoCallback. SelectedSpecialtyEntity searches
        /// its specialty and next-appointment selections.
        /// </summary>
        private EntityThreadInfo thread_info;

        private Timer refresh_groups_timer;

        private SecureMessageAttachmentItem new_message_attachment;

        /// <summary>
        /// Image attachments of the open thread in display order. This is the swipe set when the
        /// preview is opened from a sent or received message.
        /// </summary>
        private ObservableCollection<SecureMessageAttachmentItem> previewable_attachments;
        /// <summary>
        /// Image attachments of the draft added through AddImageToMessage. This is the swipe set
        /// when the preview is opened from the draft.
        /// </summary>
        private ObservableCollection<SecureMessageAttachmentItem> new_previewable_attachments;

        /// <summary>
        /// Points to whichever of the two swipe sets the preview was opened with, so navigation and
        /// ImageDownload index the right list.
        /// </summary>
        private ObservableCollection<SecureMessageAttachmentItem> currently_previewed_attachments;

        private ObservableCollection<SecureMessageGroupEntityItem> group_entities;

        private ObservableCollection<SMSTemplate> sms_templates;

        private string selected_phone_number;
        private ObservableCollection<SelectableIdSubTitleItem> phone_numbers;
        private ObservableCollection<SelectableIdTextColorItem> spec_entities;

        private ICommand attachment_selected;

        public event EventHandler<EventArgs> ShowPreviewPage;
        public event EventHandler<ContentEventArgs> FileDownloaded;
        public event EventHandler<ContentEventArgs> ScrollToItem;
        public event EventHandler<EventArgs> AttachmentLimitReached;
        public event EventHandler<ContentEventArgs> ShowDownloadConfirmation;
        public event EventHandler<EventArgs> DoneGettingLatestMessages;
        public event EventHandler<ContentEventArgs> RefreshGroups;
        public event EventHandler<EventArgs> SecureMessageModeUpdated;
        public event EventHandler DidCompleteInitialLoad;
        public event EventHandler DidInsertNextPage;
        public event EventHandler WillInsertNextPage;
        public event EventHandler FinishedLoadingTemplate;
        public event EventHandler MessagingNotPossible;

        /// <summary>
        /// The selected group. GetSecureMessageGroupEntitiesCallback compares it with the group in
        /// a response and drops replies for any other group.
        /// </summary>
        private Guid group_id;

        private bool pull_enabled;
        private bool has_messages;
        /// <summary>
        /// Cleared by MessagingCenterInit so that only the first GetGroupsCallback afterwards
        /// selects the first group by itself.
        /// </summary>
        private bool first_group_load;
        private bool group_list_vis;

        private bool secure_message_mode;
        private bool got_entity_image;
        private byte[] entity_thumb_image;

        /// <summary>
        /// Patient id picked in the specialty dropdown of a "BILL" entity. SelectedTemplate merges
        /// templates against it.
        /// </summary>
        private Guid bp_self_pat_id;

        /// <summary>
        /// Posts kept by their generated id until the server accepts them, so ResendMessage can
        /// post the same object again.
        /// </summary>
        private Dictionary<Guid, SecureMessageBase> messages_sent;

        /// <summary>
        /// Stops the four timers the constructor creates. Each of their callbacks restarts its own
        /// timer, so without this call they keep running after the page closes.
        /// </summary>
        public void OnExit()
        {
            this.pending_thumbnail_timer.Stop();

            this.read_message_timer.Stop();

            this.unread_message_timer.Stop();

            this.refresh_groups_timer.Stop();
        }

        /// <summary>
        /// Sets up empty collections, the draft message and the shared attachment command. It then
        /// starts the thumbnail and inbox timers; the read and unread timers start only when a
        /// thread is opened. Rules come from the encrypted cache here, so the cache must hold them
        /// or the init methods must refresh them.
        /// </summary>
        public SecureMessageViewModel()
        {
            this.HasMessages = true;

            this.PullEnabled = true;

            this.ListRefreshing = true;

            this.Placeholder = Resources.Strings.ph_text_message;

            this.PhoneNumbers = new ObservableCollection<SelectableIdSubTitleItem>();
            this.SpecialtyEntities = new ObservableCollection<SelectableIdTextColorItem>();

            this.more_than_one_pnumber = false;

            this.got_all_previous_messages = false;
            this.getting_latest_messages = false;

            // The 100-unit size is converted by Size.DeviceDimensionSize and truncated to int. The
            // result is used as both width and height.
            this.thumbnail_dimen = (int)Size.DeviceDimensionSize(100);
            // A phone shows 15 messages per page and other devices show 20. GetMessagesCallback
            // treats a shorter page as the end of the thread.
            this.page_amount = (Device.Idiom == TargetIdiom.Phone) ? 15 : 20;
            this.messages_page_number = 1;
            // The first page's anchor time is the construction time in UTC, until
            // SelectedGroupEntity sets a new one.
            this.messages_fetched_time = DateTime.Now.ToUniversalTime();

            this.messages_sent = new Dictionary<Guid, SecureMessageBase>();

            this.preview_items = new ObservableCollection<GalleryPreviewItem>();
            this.selected_preview_items = new ObservableCollection<GalleryPreviewItem>();
            this.selected_non_preview_items = new List<GalleryPreviewItem>();

            this.attachments_to_send = new List<SecureMessageAttachmentPost>();

            this.messages = new ObservableCollection<SecureMessageItem>();

            this.previewable_attachments = new ObservableCollection<SecureMessageAttachmentItem>();
            this.new_previewable_attachments = new ObservableCollection<SecureMessageAttachmentItem>();

            this.attachments_to_upload = new Dictionary<Guid, ObservableCollection<SecureMessageAttachmentItem>>();

            this.thumbnails_to_download = new Dictionary<Guid, Timer>();

            this.messages_ids_cached_read = new List<Guid>();
            this.messages_ids_cached_unread = new List<Guid>();

            this.pending_thumbnail_downloads = new List<PendingThumbnailDownload>();

            this.sms_templates = new ObservableCollection<SMSTemplate>();

            // Every message item shares this one command, so tapping any attachment, in the draft
            // or in the thread, reaches SelectedAttachment.
            this.attachment_selected = new Command<SecureMessageAttachmentItem>((data) =>
            {
                this.SelectedAttachment(data);
            });

            // The draft is outgoing and starts with an empty attachment list. Code elsewhere adds
            // to and clears this list and never replaces it.
            this.NewMessage = new SecureMessageItem
            {
                IsIncoming = false,
                Attachments = new ObservableCollection<SecureMessageAttachmentItem>(),
                AttachmentSelected = attachment_selected
            };

            // Every 10 ms, if the thread pool is idle and the queue is not empty, it removes the
            // oldest pending item and requests that thumbnail. That is at most one request per
            // tick. Guid.Parse accepts both the braced and the plain id forms stored in the queue
            // and turns both into "B" format.
            this.pending_thumbnail_timer = new Timer(TimeSpan.FromMilliseconds(10), new Action(() =>
            {
                if (!Utility.ThreadPool.QueueRunning() && pending_thumbnail_downloads.Count > 0)
                {
                    PendingThumbnailDownload pending = pending_thumbnail_downloads[0];
                    this.pending_thumbnail_downloads.Remove(pending);

                    Data.SecureMessage.DataFactory.GetSecureMessageThumbnailAttachmentAsync(
                        Program.GetOcean(),
                        Program.GetOceanCache(),
                        pending.FileExtension,
                        Guid.Parse(pending.MessageId).ToString("B"),
                        Guid.Parse(pending.AttachmentId).ToString("B"),
                        GetSecureMessageThumbnailImageCallback);
                }

                // The callback restarts its own timer at the end, so polling keeps going until
                // OnExit stops it.
                this.pending_thumbnail_timer.Start();
            }));
            this.pending_thumbnail_timer.Start();

            // Every 30 seconds it refreshes the inbox unread count through RefreshInboxCount, then
            // restarts itself.
            this.refresh_groups_timer = new Timer(TimeSpan.FromSeconds(30), new Action(() =>
            {
                this.RefreshInboxCount();

                this.refresh_groups_timer.Start();
            }));
            this.refresh_groups_timer.Start();

            this.read_message_ids = new List<Guid>();
            // Batches read marks. Each tick builds a single DTO for the selected entity and the
            // signed-in employee, posts it and restarts the timer.
            this.read_message_timer = new Timer(TimeSpan.FromMilliseconds(5000), new Action(() =>
            {
                if (read_message_ids.Count > 0)
                {
                    ReadUnreadDto message_dto = new ReadUnreadDto
                    {
                        EntityId = Guid.Parse(this.selected_entity_id),
                        CurrentEmpId = Guid.Parse(Data.Security.DataFactory.AuthenticatedEmpID),
                        MessageIds = new Dictionary<Guid,bool>()
                    };
                    foreach (Guid read_id in read_message_ids)
                    {
                        // ContainsKey skips an id queued twice, for example by
                        // RemoveMessageFromUnreadList and ItemAppearing. Adding the same key twice
                        // would throw.
                        if (!message_dto.MessageIds.ContainsKey(read_id))
                        {
                            // The value stored for each id is the IsSecureMessage flag of the
                            // matching message in Messages, so the server can tell the two message
                            // kinds apart.
                            bool is_sms = this.Messages.Where(x => x.MessageId == read_id).First().IsSecureMessage;
                            message_dto.MessageIds.Add(read_id, is_sms);
                        }
                    }

                    Data.SecureMessage.DataFactory.PostSecureMessageReadAsync(
                        Program.GetOcean(),
                        message_dto,
                        SecureMessagesReadCallback);

                    // The queue is cleared right after posting, before the reply.
                    // SecureMessagesReadCallback puts the ids back if the server reports failure.
                    this.read_message_ids.Clear();
                }

                this.read_message_timer.Start();
            }));

            this.unread_message_ids = new List<Guid>();
            // Mirrors read_message_timer but posts ids that AddMessageToUnreadList queued through
            // PostSecureMessageUnreadAsync.
            this.unread_message_timer = new Timer(TimeSpan.FromMilliseconds(5000), new Action(() =>
            {
                if (unread_message_ids.Count > 0)
                {
                    ReadUnreadDto message_dto = new ReadUnreadDto
                    {
                        EntityId = Guid.Parse(this.selected_entity_id),
                        CurrentEmpId = Guid.Parse(Data.Security.DataFactory.AuthenticatedEmpID),
                        MessageIds = new Dictionary<Guid, bool>()
                    };
                    foreach (Guid unread_id in unread_message_ids)
                    {
                        if (!message_dto.MessageIds.ContainsKey(unread_id))
                        {
                            bool is_sms = this.Messages.Where(x => x.MessageId == unread_id).First().IsSecureMessage;
                            message_dto.MessageIds.Add(unread_id, is_sms);
                        }
                    }

                    Data.SecureMessage.DataFactory.PostSecureMessageUnreadAsync(
                        Program.GetOcean(),
                        message_dto,
                        SecureMessagesUnreadCallback);

                    this.unread_message_ids.Clear();
                }

                this.unread_message_timer.Start();
            }));

            // Reads rules cached by an earlier session. The init methods check rules.MimeTypes to
            // decide whether to fetch fresh rules.
            this.rules = Program.GetOceanCache().GetEncryptedData<SecureMessageRules>(CacheScope.Server, "SecureMessageBusinessRules");

            RecordPageLoad(DoMoPageView.MessageCenter, this.GetType().Name);
        }

        /// <summary>
        /// Opens one entity's thread directly without the group inbox. It stores the id and type,
        /// marks the view busy, loads rules if needed, then templates, and
        /// GetSMSTemplatesEntityCallback finally calls SelectedGroupEntity to load the thread.
        /// </summary>
        public void MessagingCenterEntityInit(Guid entity_id, string entity_type, string entity_name)
        {
            this.selected_entity_id = entity_id.ToString("B");
            this.selected_entity_type = entity_type;

            this.EntityName = entity_name;

            this.IsContentBusy = true;

            if (this.rules.MimeTypes == null || this.rules.MimeTypes.Count == 0)
            {
                // Rules not cached yet: they are fetched as the inbox fetches them, and the thread
                // then opens as it does with cached rules.
                Data.SecureMessage.DataFactory.GetSecureMessageBusinessRulesAsync(
                    Program.GetOcean(),
                    result =>
                    {
                        // The rules callback runs first so mime_types is set before templates and
                        // messages load. The template request still goes out if the rules request
                        // returned nothing.
                        GetSecureMessageBusinessRulesCallback(result);
                        Data.SecureMessage.DataFactory.GetSMSTemplatesAsync(Program.GetOcean(), string.Empty, 1, null, null, GetSMSTemplatesEntityCallback);
                    });
            }
            else
            {
                // The rules are already cached, so mime types and attachable extensions are taken
                // from them without a server call.
                this.mime_types = this.rules.MimeTypes;
                this.attachable_extensions = this.mime_types.Select(x => x.Extension).ToArray();

                Data.SecureMessage.DataFactory.GetSMSTemplatesAsync(
                    Program.GetOcean(),
                    string.Empty,
                    1,
                    null,
                    null,
                    GetSMSTemplatesEntityCallback);
            }
        }
        /// <summary>
        /// Fills the template list for a thread opened directly, then opens the thread.
        /// SelectedGroupEntity runs even if no templates came back. TemplateListVis is only ever
        /// set to true here.
        /// </summary>
        private void GetSMSTemplatesEntityCallback(IOceanAsyncResult<List<SMSTemplate>> result)
        {
            if (result != null)
            {
                this.SMSTemplates.Clear();

                if (result.Result != null && result.Result.Count > 0)
                {
                    foreach (SMSTemplate template in result.Result)
                    {
                        this.SMSTemplates.Add(template);
                    }

                    this.TemplateListVis = true;
                }
            }

            // selected_entity_id was stored in "B" format, so it is parsed back into a Guid for
            // SelectedGroupEntity.
            this.SelectedGroupEntity(
                Guid.Parse(this.selected_entity_id),
                this.selected_entity_type,
                this.EntityName);
        }

        /// <summary>
        /// Prepares the inbox. It sets the title, offers four entity types with the patient type
        /// selected, and shows cached groups at once when rules exist before fetching fresh groups.
        /// GetGroupsCallback then selects the first group, which loads its entities.
        /// </summary>
        public void MessagingCenterInit()
        {
            this.GroupTitle = Resources.Strings.sm_group_inbox_title;
            this.GroupListVis = true;

            // Lets the next GetGroupsCallback select the first group by itself, once.
            this.first_group_load = false;

            this.EntityType = Resources.Strings.title_patient_prof;

            // The titles of these four items are what SelectSearchEntityType matches when it
            // updates IsSelected.
            this.EntityTypeItemSource = new ObservableCollection<SelectableItem>();
            this.EntityTypeItemSource.Add(new SelectableItem {
                Title = Resources.Strings.title_patient_prof,
                IsSelected = true
            });
            this.EntityTypeItemSource.Add(new SelectableItem
            {
                Title = Resources.Strings.title_billingparty_prof,
                IsSelected = false
            });
            this.EntityTypeItemSource.Add(new SelectableItem
            {
                Title = Resources.Strings.title_doctor_prof,
                IsSelected = false
            });
            this.EntityTypeItemSource.Add(new SelectableItem
            {
                Title = Resources.Strings.title_employee,
                IsSelected = false
            });

            // Creates the collection that RefreshEntities and the entities callback clear and
            // fill. This method must run before them.
            this.group_entities = new ObservableCollection<SecureMessageGroupEntityItem>();

            if (this.rules.MimeTypes == null || this.rules.MimeTypes.Count == 0)
            {
                Data.SecureMessage.DataFactory.GetSecureMessageBusinessRulesAsync(
                    Program.GetOcean(),
                    GetSecureMessageBusinessRulesCallback);
            }
            else
            {
                this.mime_types = this.rules.MimeTypes;
                this.attachable_extensions = this.mime_types.Select(x => x.Extension).ToArray();

                // Shows the cached group list right away, then GetGroups replaces it with fresh
                // data.
                List<SecureMessageGroup> secure_message_groups = Program.GetOceanCache().GetEncryptedData<List<SecureMessageGroup>>(CacheScope.Server, "SecureMessageGroups");
                this.OnRefreshGroups(secure_message_groups);

                this.GetGroups();
            }
        }

        /// <summary>
        /// Stores the fetched rules, rebuilds the mime lookup, writes the rules back to the
        /// encrypted cache, shows cached groups and fetches fresh ones. On a null result nothing
        /// changes and no groups are requested.
        /// </summary>
        private void GetSecureMessageBusinessRulesCallback(IOceanAsyncResult<SecureMessageRules> result)
        {
            if (result != null && result.Result != null)
            {
                this.rules = result.Result;
                this.mime_types = this.rules.MimeTypes;
                this.attachable_extensions = this.mime_types.Select(x => x.Extension).ToArray();

                // Caching the rules lets the next constructor and init call skip this request.
                Program.GetOceanCache().SetEncryptedData<SecureMessageRules>(CacheScope.Server, "SecureMessageBusinessRules", this.rules);

                List<SecureMessageGroup> secure_message_groups = Program.GetOceanCache().GetEncryptedData<List<SecureMessageGroup>>(CacheScope.Server, "SecureMessageGroups");
                this.OnRefreshGroups(secure_message_groups);

                this.GetGroups();
            }
        }

        /// <summary>
        /// Requests the groups of the signed-in employee. GetGroupsCallback continues the inbox
        /// flow.
        /// </summary>
        public void GetGroups()
        {
            Data.SecureMessage.DataFactory.GetSecureMessagingGroupsAsync(
                Program.GetOcean(),
                Data.Security.DataFactory.AuthenticatedEmpID,
                GetGroupsCallback);
        }

        /// <summary>
        /// Sorts the groups by Index and caches them. On the first load after init it selects the
        /// first group, then asks for the total unread count. An empty or null list does nothing,
        /// and exceptions are swallowed.
        /// </summary>
        private void GetGroupsCallback(IOceanAsyncResult<List<SecureMessageGroup>> result)
        {
            try
            {
                if (result != null && result.Result != null && result.Result.Count > 0)
                {
                    // Sorting puts the group at index 0 first. The unread-count callbacks write
                    // the total to that group.
                    List<SecureMessageGroup> secure_message_groups = result.Result.OrderBy(x => x.Index).ToList();
                    Program.GetOceanCache().SetEncryptedData<List<SecureMessageGroup>>(CacheScope.Server, "SecureMessageGroups", secure_message_groups);
                    // Only the first load selects a group, so later refreshes keep the user's
                    // choice.
                    if (!this.first_group_load)
                    {
                        this.first_group_load = true;
                        this.SelectGroup(secure_message_groups[0].Name, secure_message_groups[0].Id);
                    }

                    Data.SecureMessage.DataFactory.GetTotalUnreadMessageCountAsync(
                        Program.GetOcean(),
                        Data.Security.DataFactory.AuthenticatedEmpID,
                        GetTotalUnreadMessageCountCallback);
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Writes the employee's total unread count into the first cached group, saves it again and
        /// rebroadcasts the list. It then loads the SMS templates, even if the count result was
        /// null.
        /// </summary>
        private void GetTotalUnreadMessageCountCallback(IOceanAsyncResult<int> result)
        {
            if (result != null)
            {
                List<SecureMessageGroup> secure_message_groups = Program.GetOceanCache().GetEncryptedData<List<SecureMessageGroup>>(CacheScope.Server, "SecureMessageGroups");
                // This requires cached groups with at least one entry, which GetGroupsCallback
                // ensures before it asks for the count.
                secure_message_groups[0].UnreadCount = result.Result;
                Program.GetOceanCache().SetEncryptedData<List<SecureMessageGroup>>(CacheScope.Server, "SecureMessageGroups", secure_message_groups);
                this.OnRefreshGroups(secure_message_groups);
            }

            // Templates load last in the inbox chain, after groups and counts.
            Data.SecureMessage.DataFactory.GetSMSTemplatesAsync(
                    Program.GetOcean(),
                    string.Empty,
                    1,
                    null,
                    null,
                    GetSMSTemplatesCallback);
        }

        //Doing this also because of the recent message selection even though we don't have message Id!
        public void RefreshInboxCount()
        {
            // Called every 30 seconds by refresh_groups_timer. Only the unread count is requested,
            // not the group list.
            Data.SecureMessage.DataFactory.GetTotalUnreadMessageCountAsync(
                        Program.GetOcean(),
                        Data.Security.DataFactory.AuthenticatedEmpID,
                        GetRefreshTotalUnreadMessageCountCallback);
        }

        /// <summary>
        /// Like GetTotalUnreadMessageCountCallback, but with no template request, because the
        /// periodic refresh changes only the count badge.
        /// </summary>
        private void GetRefreshTotalUnreadMessageCountCallback(IOceanAsyncResult<int> result)
        {
            if (result != null)
            {
                List<SecureMessageGroup> secure_message_groups = Program.GetOceanCache().GetEncryptedData<List<SecureMessageGroup>>(CacheScope.Server, "SecureMessageGroups");
                secure_message_groups[0].UnreadCount = result.Result;
                Program.GetOceanCache().SetEncryptedData<List<SecureMessageGroup>>(CacheScope.Server, "SecureMessageGroups", secure_message_groups);
                this.OnRefreshGroups(secure_message_groups);
            }
        }

        /// <summary>
        /// Replaces the template list and shows it when there are templates. A null result leaves
        /// the current list as it is.
        /// </summary>
        private void GetSMSTemplatesCallback(IOceanAsyncResult<List<SMSTemplate>> result)
        {
            if (result != null)
            {
                this.SMSTemplates.Clear();

                if (result.Result != null && result.Result.Count > 0)
                {
                    foreach (SMSTemplate template in result.Result)
                    {
                        this.SMSTemplates.Add(template);
                    }

                    this.TemplateListVis = true;
                }
            }
        }

        /// <summary>
        /// Switches to another group. Read and unread ids queued for the previous thread are
        /// dropped and both timers stopped before the entity list reloads. SelectedGroupEntity
        /// starts the timers again.
        /// </summary>
        public void SelectGroup(string title, Guid id)
        {
            this.GroupTitle = title;

            this.EntityName = string.Empty;

            this.group_id = id;

            this.read_message_ids.Clear();
            this.unread_message_ids.Clear();

            this.read_message_timer.Stop();
            this.unread_message_timer.Stop();

            this.RefreshEntities();
        }

        /// <summary>
        /// Shows the busy indicator, empties the list and requests the entities of group_id. The
        /// callback fills the list again.
        /// </summary>
        public void RefreshEntities()
        {
            this.GroupListVis = true;

            this.ListRefreshing = true;

            this.GroupEntities.Clear();

            Data.SecureMessage.DataFactory.GetSecureMessagingGroupEntitiesAsync(
                Program.GetOcean(),
                Data.Security.DataFactory.AuthenticatedEmpID,
                this.group_id.ToString("B"),
                GetSecureMessageGroupEntitiesCallback);
        }

        /// <summary>
        /// Rebuilds the entity list on the main thread. Entities without DateUpdated are skipped.
        /// Each name becomes "DisplayName - CODE" with the record type code in upper case, and an
        /// unread count of zero shows as blank.
        /// </summary>
        private void GetSecureMessageGroupEntitiesCallback(IOceanAsyncResult<SecureMessageGroupResult> result)
        {
            // Drops replies for a group the user has left. ListRefreshing then stays as it is
            // until the current group's reply arrives.
            if (result.Result.GroupId == this.group_id)
            {
                // GroupEntities is bound to the UI, so it is changed on the main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    this.GroupEntities.Clear();

                    // An empty group hides the list instead of showing an empty one.
                    if (result.Result.Groups.Count == 0)
                    {
                        this.GroupListVis = false;
                    }
                    else
                    {
                        foreach (SecureMessageGroupEntity entity in result.Result.Groups)
                        {
                            if (entity.DateUpdated.HasValue)
                            {
                                SecureMessageGroupEntityItem item = new SecureMessageGroupEntityItem
                                {
                                    Name = entity.DisplayName + " - " + entity.RecordTypeCode.ToUpper(),
                                    EntityId = entity.EntityId.HasValue ? entity.EntityId.Value : Guid.Empty,
                                    EntityTypeId = entity.EntityTypeId.HasValue ? entity.EntityTypeId.Value : Guid.Empty,
                                    EntityTypeCode = entity.RecordTypeCode,
                                    UnreadCount = (entity.UnreadCount > 0) ? entity.UnreadCount.ToString() : string.Empty
                                };
                                if (entity.DateUpdated.HasValue)
                                {
                                    // An update from today shows as the today label plus the time,
                                    // for example the today label followed by " 2:05 PM". Older
                                    // dates use the locale's short date pattern followed by " h:mm
                                    // tt".
                                    if (entity.DateUpdated.Value.Date == DateTime.Now.Date)
                                    {
                                        item.MsgTime = Resources.Strings.label_today + " " + entity.DateUpdated.Value.ToString("h:mm tt");
                                    }
                                    else
                                    {
                                        item.MsgTime = entity.DateUpdated.Value.ToString(App.Locale.DateTimeFormat.ShortDatePattern + " h:mm tt");
                                    }
                                }
                                this.GroupEntities.Add(item);
                            }
                        }
                    }

                    this.ListRefreshing = false;
                });
            }
        }

        /// <summary>
        /// Used when entity search opens. It clears the entity name and stops the read and unread
        /// batching, so nothing is posted for a thread that is no longer shown.
        /// </summary>
        public void RefreshEntitySearch()
        {
            this.EntityName = string.Empty;

            this.read_message_timer.Stop();
            this.unread_message_timer.Stop();
            
            this.read_message_ids.Clear();
            this.unread_message_ids.Clear();
        }

        public void SelectSearchEntity(RecentEntity entity)
        {
            this.EntityName = entity.IndexName;
        }

        /// <summary>
        /// Switching to another type clears the chosen entity name. Choosing the same type again
        /// keeps it.
        /// </summary>
        public void SelectSearchEntityType(SelectableItem item)
        {
            if (this.EntityType != item.Title)
            {
                this.EntityType = item.Title;

                this.EntityName = string.Empty;
            }

            // Exactly the items whose title matches end up selected, and the rest are cleared.
            foreach (SelectableItem entityType in this.EntityTypeItemSource)
            {
                entityType.IsSelected = entityType.Title == item.Title;
            }
        }

        /// <summary>
        /// Called when a message row appears. Each attachment lacking a thumbnail whose type is a
        /// supported image gets a 1000 ms delay timer. If the row is still visible when the timer
        /// fires, the thumbnail is requested. An incoming message not already tracked in any read
        /// or unread list is queued as read.
        /// </summary>
        public void ItemAppearing(SecureMessageItem message)
        {
            foreach (SecureMessageAttachmentItem attachment in message.Attachments)
            {
                if (attachment.ThumbnailData == null || attachment.ThumbnailData.Length == 0)
                {
                    // The dictionary check stops a second timer for the same attachment when a row
                    // appears again before its timer fires.
                    if (!this.thumbnails_to_download.ContainsKey(attachment.Id.Value) && this.SupportedThumbFormat(GetExtensionOfMimeType(attachment.MimeTypeId)))
                    {
                        Timer thumbnail_timer = new Timer(TimeSpan.FromMilliseconds(1000), new Action(() =>
                        {
                            // If ItemDisappearing already removed the entry, the row scrolled away
                            // within the 1000 ms and nothing is downloaded. For example, a row
                            // visible for 400 ms causes no request.
                            if (this.thumbnails_to_download.ContainsKey(attachment.Id.Value))
                            {
                                this.thumbnails_to_download[attachment.Id.Value].Stop();
                                this.thumbnails_to_download.Remove(attachment.Id.Value);

                                // While the shared thread pool is busy, the request waits in
                                // pending_thumbnail_downloads, which the 10 ms timer drains.
                                if (!Utility.ThreadPool.QueueRunning())
                                {
                                    Data.SecureMessage.DataFactory.GetSecureMessageThumbnailAttachmentAsync(
                                        Program.GetOcean(),
                                        Program.GetOceanCache(),
                                        Path.GetExtension(attachment.Path),
                                        attachment.SecureMessageId.Value.ToString("B"),
                                        attachment.Id.Value.ToString("B"),
                                        GetSecureMessageThumbnailImageCallback);
                                }
                                else
                                {
                                    // The message id is stored in "B" format and the attachment id
                                    // in the default format. The draining timer parses both with
                                    // Guid.Parse.
                                    pending_thumbnail_downloads.Add(new PendingThumbnailDownload
                                    {
                                        FileExtension = Path.GetExtension(attachment.Path),
                                        MessageId = attachment.SecureMessageId.Value.ToString("B"),
                                        AttachmentId = attachment.Id.Value.ToString()
                                    });
                                }
                            }
                        }));

                        this.thumbnails_to_download.Add(attachment.Id.Value, thumbnail_timer);

                        thumbnail_timer.Start();
                    }
                }
            }

            // All four lists are checked, so a message the server already knows as read, or one
            // the user marked unread, is not queued as read again.
            if (message.IsIncoming && !this.read_message_ids.Contains(message.MessageId) && !this.messages_ids_cached_read.Contains(message.MessageId)
                && !this.unread_message_ids.Contains(message.MessageId) && !this.messages_ids_cached_unread.Contains(message.MessageId))
            {
                this.read_message_ids.Add(message.MessageId);
            }
        }

        /// <summary>
        /// Cancels the row's pending thumbnail timers and takes an incoming message out of the read
        /// queue. An incoming message is marked read only if it is still visible when the 5000 ms
        /// read timer fires.
        /// </summary>
        public void ItemDisappearing(SecureMessageItem message)
        {
            foreach (SecureMessageAttachmentItem attachment in message.Attachments)
            {
                if (this.thumbnails_to_download.ContainsKey(attachment.Id.Value))
                {
                    this.thumbnails_to_download[attachment.Id.Value].Stop();
                    this.thumbnails_to_download.Remove(attachment.Id.Value);
                }
            }

            if (message.IsIncoming)
            {
                this.read_message_ids.Remove(message.MessageId);
            }
        }

        /// <summary>
        /// Stores the downloaded thumbnail on its attachment in Messages, found by message id and
        /// then attachment id, and ends that attachment's loading state.
        /// </summary>
        private void GetSecureMessageThumbnailImageCallback(IOceanAsyncResult<AttachmentData> result)
        {
            if (result != null && result.Result != null)
            {
                AttachmentData attachment_data = result.Result;

                SecureMessageAttachmentItem attachment = this.Messages.Where(x => x.MessageId == attachment_data.MessageId).First().Attachments.Where(x => x.Id == attachment_data.AttachmentId).First();
                attachment.ThumbnailData = attachment_data.Data;
                attachment.IsLoading = false;
            }
        }

        /// <summary>
        /// Image attachments open the preview carousel over the thread's previewable attachments.
        /// Any other type raises ShowDownloadConfirmation, and the page can answer with
        /// DocumentDownload.
        /// </summary>
        public void SelectedAttachment(SecureMessageAttachmentItem attachment)
        {
            if (this.SupportedAttachmentPreview(attachment.MimeTypeId))
            {
                SecureMessageItem message = this.messages.Where(x => x.MessageId == attachment.SecureMessageId).First();

                this.SetupPreviewPage(attachment, message, this.previewable_attachments);

                this.OnShowPreviewPage();
            }
            else
            {
                this.OnShowDownloadConfirmation(attachment);
            }
        }

        /// <summary>
        /// Saves the focused preview image to the downloads folder. The name is the attachment path
        /// with '/' replaced by '_'. On iOS, once the photo-library permission is granted, the
        /// saved file is also added to an album. It needs the attachment's Data, which
        /// ImageDownloadable reports.
        /// </summary>
        public void ImageDownload()
        {
            SecureMessageAttachmentItem img = this.currently_previewed_attachments[this.pa_index];

            string path = Path.Combine(
                                DependencyService.Get<IDirectoryWrapper>().GetDownloadsDir(), img.Path.Replace('/', '_'));
            File.WriteAllBytes(path, img.Data);

            if (Device.RuntimePlatform == Device.iOS && DependencyService.Get<IiOSPhotosApp>().RequestPermission())
            {
                DependencyService.Get<IiOSPhotosApp>().AddImageUrlToPhotosAlbum(path, "MineVik");
            }
        }

        /// <summary>
        /// Shows a download notification first, then requests the full attachment. Both ids use the
        /// default Guid format here.
        /// </summary>
        public void DocumentDownload(SecureMessageAttachmentItem attachment)
        {
            DependencyService.Get<IPushNotifications>().DisplayNotification(
                attachment.Id.ToString(), attachment.Path, attachment.FileSize, NotificationAlertType.FileDownload, string.Empty);

            Data.SecureMessage.DataFactory.GetSecureMessageAttachmentResourceAsync(
                Program.GetOcean(),
                attachment.SecureMessageId.Value.ToString(),
                attachment.Id.Value.ToString(),
                DocumentDownloadCallback);
        }

        /// <summary>
        /// Stores the downloaded bytes on the attachment, writes them to the downloads folder under
        /// the attachment's path, and turns the notification into one that opens the saved file.
        /// </summary>
        private void DocumentDownloadCallback(IOceanAsyncResult<AttachmentData> result)
        {
            if (result != null && result.Result != null)
            {
                AttachmentData attachment_data = result.Result;

                SecureMessageAttachmentItem attachment = this.Messages.Where(x => x.MessageId == attachment_data.MessageId).First().Attachments.Where(x => x.Id == attachment_data.AttachmentId).First();
                attachment.Data = attachment_data.Data;

                string path = Path.Combine(
                                    DependencyService.Get<IDirectoryWrapper>().GetDownloadsDir(), attachment.Path);
                File.WriteAllBytes(path, attachment.Data);

                DependencyService.Get<IPushNotifications>().OpenFileNotification(
                    attachment.Id.ToString(), attachment.Path, Resources.Strings.lbl_download_complete + " - " + attachment.FileSize, path);
            }
        }

        /// <summary>
        /// Previews a draft attachment using the draft's own swipe set. Attachment types that
        /// cannot be previewed do nothing here.
        /// </summary>
        public void NewSelectedAttachment(SecureMessageAttachmentItem attachment)
        {
            if (this.SupportedAttachmentPreview(attachment.MimeTypeId))
            {
                this.SetupPreviewPage(attachment, this.NewMessage, this.new_previewable_attachments);
                
                this.OnShowPreviewPage();
            }
        }

        //This also handled previously downloaded attachments
        private void SetupPreviewPage(SecureMessageAttachmentItem attachment, SecureMessageItem message, ObservableCollection<SecureMessageAttachmentItem> attachments)
        {
            // Clears all three slots and their pending ids first, so images or downloads from an
            // earlier preview cannot show up in this one.
            this.PreviewImageOne = null;
            this.PreviewImageTwo = null;
            this.PreviewImageThree = null;

            this.image_one_attach_guid = Guid.Empty;
            this.image_two_attach_guid = Guid.Empty;
            this.image_three_attach_guid = Guid.Empty;

            // The chosen image always goes into slot two, the one before it into slot one and the
            // one after it into slot three. For example, picking C in [A,B,C,D] gives pa_index 2,
            // slot one B, slot two C and slot three D.
            if (SupportedThumbFormat(GetExtensionOfMimeType(attachment.MimeTypeId)))
            {
                this.PreviewEnableSwiping = true;
                // IndexOf finds the attachment by reference within the swipe set chosen by the
                // caller.
                this.pa_index = attachments.IndexOf(attachment);
                this.currently_previewed_attachments = attachments;

                // Attachments downloaded earlier keep their Data, so they show at once without a
                // request.
                if (attachment.Data != null)
                {
                    this.ImageDownloadable = 1;

                    this.PreviewImageTwoLoading = false;
                    this.PreviewImageTwo = ImageSource.FromStream(() => { return new MemoryStream(attachment.Data); });
                }
                else
                {
                    // The slot shows as loading, and its id is remembered so the image callback
                    // can fill slot two when the bytes arrive.
                    this.ImageDownloadable = 0;

                    this.PreviewImageTwoLoading = true;
                    this.image_two_attach_guid = attachment.Id.Value;
                    Data.SecureMessage.DataFactory.GetSecureMessageAttachmentResourceAsync(
                        Program.GetOcean(),
                        attachment.SecureMessageId.ToString(),
                        attachment.Id.ToString(),
                        GetSecureMessageImageAttachmentCallback);
                }

                // Slot two is always the current slot right after setup. Navigation rotates from
                // here.
                this.preview_image_current = PreviewImageIndex.PreviewImageTwo;

                this.PreviewImageOneLoading = false;
                this.PreviewImageThreeLoading = false;

                // The slot before the current one is filled only if the image is not first in the
                // list. Otherwise slot one stays empty.
                if (this.pa_index > 0)
                {
                    if (this.currently_previewed_attachments[this.pa_index - 1].Data != null)
                    {
                        this.PreviewImageOne = ImageSource.FromStream(() => { return new MemoryStream(this.currently_previewed_attachments[this.pa_index - 1].Data); });
                    }
                    else
                    {
                        this.image_one_attach_guid = this.currently_previewed_attachments[this.pa_index - 1].Id.Value;
                        Data.SecureMessage.DataFactory.GetSecureMessageAttachmentResourceAsync(
                            Program.GetOcean(),
                            this.currently_previewed_attachments[this.pa_index - 1].SecureMessageId.ToString(),
                            this.currently_previewed_attachments[this.pa_index - 1].Id.ToString(),
                            GetSecureMessageImageAttachmentCallback);
                    }
                }

                // The slot after the current one is filled only if the image is not last in the
                // list.
                if (this.pa_index < this.currently_previewed_attachments.Count - 1)
                {
                    if (this.currently_previewed_attachments[this.pa_index + 1].Data != null)
                    {
                        this.PreviewImageThree = ImageSource.FromStream(() => { return new MemoryStream(this.currently_previewed_attachments[this.pa_index + 1].Data); });
                    }
                    else
                    {
                        this.image_three_attach_guid = this.currently_previewed_attachments[this.pa_index + 1].Id.Value;
                        Data.SecureMessage.DataFactory.GetSecureMessageAttachmentResourceAsync(
                            Program.GetOcean(),
                            this.currently_previewed_attachments[this.pa_index + 1].SecureMessageId.ToString(),
                            this.currently_previewed_attachments[this.pa_index + 1].Id.ToString(),
                            GetSecureMessageImageAttachmentCallback);
                    }
                }
            }
            else
            {
                // Attachment types without thumbnails get no carousel: swiping is disabled and all
                // slots stay empty.
                this.PreviewEnableSwiping = false;
            }

            // The owner and date labels are updated even when swiping is disabled.
            UpdatePreviewMessageDate(message);
        }

        /// <summary>
        /// Moves forward one image. The slot after the current one becomes current, and the slot
        /// now two steps behind is reused for the new next neighbour. For example, with slot two
        /// current at index 2 of [A..E], moving forward gives index 3 (D) in slot three and loads E
        /// into slot one.
        /// </summary>
        public void NextPreviewImage()
        {
            if (this.pa_index < this.currently_previewed_attachments.Count - 1)
            {
                this.pa_index++;

                SecureMessageItem post;

                bool send = false;
                // Subscribers to "UpdatePreviewImage" receive "False" here and "True" from
                // PreviousPreviewImage, so the string tells them the direction.
                MessagingCenter.Send(send.ToString(), "UpdatePreviewImage");

                post = null;

                // A draft attachment carries the draft's MessageId, so the owner and date come
                // from NewMessage rather than from a thread message.
                if (this.currently_previewed_attachments[this.pa_index].SecureMessageId == this.NewMessage.MessageId)
                {
                    post = this.NewMessage;
                }
                else
                {
                    post = this.Messages.Where(x => x.MessageId == this.currently_previewed_attachments[this.pa_index].SecureMessageId).First();
                }

                this.UpdatePreviewMessageDate(post);

                // The look-ahead slot is loaded only if there is an image after the new current
                // one. At the end of the list the reused slot keeps its old content.
                if ((this.pa_index + 1) <= (this.currently_previewed_attachments.Count - 1))
                {
                    SecureMessageAttachmentItem img = this.currently_previewed_attachments[this.pa_index + 1];

                    // The branch follows the slot that was current before the move. Old One means
                    // Three is reused, old Two means One, and old Three means Two.
                    if (this.preview_image_current == PreviewImageIndex.PreviewImageOne)
                    {
                        if (img.Data != null)
                        {
                            this.image_three_attach_guid = Guid.Empty;
                            this.PreviewImageThree = ImageSource.FromStream(() => { return new MemoryStream(img.Data); });
                        }
                        else
                        {
                            this.image_three_attach_guid = img.Id.Value;
                            this.PreviewImageThree = null;
                        }
                    }
                    else if (this.preview_image_current == PreviewImageIndex.PreviewImageTwo)
                    {
                        if (img.Data != null)
                        {
                            this.image_one_attach_guid = Guid.Empty;
                            this.PreviewImageOne = ImageSource.FromStream(() => { return new MemoryStream(img.Data); });
                        }
                        else
                        {
                            this.image_one_attach_guid = img.Id.Value;
                            this.PreviewImageOne = null;
                        }
                    }
                    else if (this.preview_image_current == PreviewImageIndex.PreviewImageThree)
                    {
                        if (img.Data != null)
                        {
                            this.image_two_attach_guid = Guid.Empty;
                            this.PreviewImageTwo = ImageSource.FromStream(() => { return new MemoryStream(img.Data); });
                        }
                        else
                        {
                            this.image_two_attach_guid = img.Id.Value;
                            this.PreviewImageTwo = null;
                        }
                    }

                    // A missing image is downloaded. The callback matches the pending id set just
                    // above and fills the slot only if that slot is current by then.
                    if (img.Data == null)
                    {
                        Data.SecureMessage.DataFactory.GetSecureMessageAttachmentResourceAsync(
                            Program.GetOcean(),
                            img.SecureMessageId.ToString(),
                            img.Id.ToString(),
                            GetSecureMessageImageAttachmentCallback);
                    }
                }

                // All loading flags are reset, then only the new current slot may show as loading
                // again.
                this.PreviewImageOneLoading = false;
                this.PreviewImageTwoLoading = false;
                this.PreviewImageThreeLoading = false;

                // The new current image may have arrived while its slot was off-screen. In that
                // case the callback only stored its Data, so each branch below rebuilds the slot
                // from cur_img when Data exists.
                SecureMessageAttachmentItem cur_img = this.currently_previewed_attachments[this.pa_index];

                if (this.preview_image_current == PreviewImageIndex.PreviewImageOne)
                {
                    this.preview_image_current = PreviewImageIndex.PreviewImageTwo;

                    this.ImageDownloadable = (this.PreviewImageTwo != null) ? 1 : 0;

                    this.PreviewImageTwoLoading = (this.PreviewImageTwo == null);

                    // ImageDownloadable and the loading flag are worked out from the slot before
                    // this rebuild.
                    if (cur_img.Data != null)
                    {
                        this.PreviewImageTwo = ImageSource.FromStream(() => { return new MemoryStream(cur_img.Data); });
                    }
                }
                else if (this.preview_image_current == PreviewImageIndex.PreviewImageTwo)
                {
                    this.preview_image_current = PreviewImageIndex.PreviewImageThree;

                    this.ImageDownloadable = (this.PreviewImageThree != null) ? 1 : 0;

                    this.PreviewImageThreeLoading = (this.PreviewImageThree == null);

                    if (cur_img.Data != null)
                    {
                        this.PreviewImageThree = ImageSource.FromStream(() => { return new MemoryStream(cur_img.Data); });
                    }
                }
                else if (this.preview_image_current == PreviewImageIndex.PreviewImageThree)
                {
                    this.preview_image_current = PreviewImageIndex.PreviewImageOne;

                    this.ImageDownloadable = (this.PreviewImageOne != null) ? 1 : 0;

                    this.PreviewImageOneLoading = (this.PreviewImageOne == null);

                    if (cur_img.Data != null)
                    {
                        this.PreviewImageOne = ImageSource.FromStream(() => { return new MemoryStream(cur_img.Data); });
                    }
                }
            }
        }

        /// <summary>
        /// Moves back one image, the mirror of NextPreviewImage. The slot before the current one
        /// becomes current, and the slot two steps ahead is reused for the new previous neighbour.
        /// For example, with slot two current at index 2, moving back gives index 1 in slot one and
        /// loads index 0 into slot three.
        /// </summary>
        public void PreviousPreviewImage()
        {
            if (this.pa_index >= 1)
            {
                this.pa_index--;

                SecureMessageItem post;

                bool send = true;
                // bool.ToString() gives "True", the backward signal for "UpdatePreviewImage"
                // subscribers.
                MessagingCenter.Send(send.ToString(), "UpdatePreviewImage");

                post = null;

                if (this.currently_previewed_attachments[this.pa_index].SecureMessageId == this.NewMessage.MessageId)
                {
                    post = this.NewMessage;
                }
                else
                {
                    post = this.Messages.Where(x => x.MessageId == this.currently_previewed_attachments[this.pa_index].SecureMessageId).First();
                }

                this.UpdatePreviewMessageDate(post);

                // There is no look-behind load once the new current image is first in the list.
                if ((this.pa_index - 1) >= 0)
                {
                    SecureMessageAttachmentItem img = this.currently_previewed_attachments[this.pa_index - 1];

                    // Old One means Two is reused, old Two means Three, and old Three means One.
                    // Each of these is the slot just behind the new current slot in the ring.
                    if (this.preview_image_current == PreviewImageIndex.PreviewImageOne)
                    {
                        if (img.Data != null)
                        {

                            this.image_two_attach_guid = Guid.Empty;
                            this.PreviewImageTwo = ImageSource.FromStream(() => { return new MemoryStream(img.Data); });
                        }
                        else
                        {
                            this.image_two_attach_guid = img.Id.Value;
                            this.PreviewImageTwo = null;
                        }
                    }
                    else if (this.preview_image_current == PreviewImageIndex.PreviewImageTwo)
                    {
                        if (img.Data != null)
                        {
                            this.image_three_attach_guid = Guid.Empty;
                            this.PreviewImageThree = ImageSource.FromStream(() => { return new MemoryStream(img.Data); });
                        }
                        else
                        {
                            this.image_three_attach_guid = img.Id.Value;
                            this.PreviewImageThree = null;
                        }
                    }
                    else if (this.preview_image_current == PreviewImageIndex.PreviewImageThree)
                    {
                        if (img.Data != null)
                        {
                            this.image_one_attach_guid = Guid.Empty;
                            this.PreviewImageOne = ImageSource.FromStream(() => { return new MemoryStream(img.Data); });
                        }
                        else
                        {
                            this.image_one_attach_guid = img.Id.Value;
                            this.PreviewImageOne = null;
                        }
                    }

                    if (img.Data == null)
                    {
                        Data.SecureMessage.DataFactory.GetSecureMessageAttachmentResourceAsync(
                            Program.GetOcean(),
                            img.SecureMessageId.ToString(),
                            img.Id.ToString(),
                            GetSecureMessageImageAttachmentCallback);
                    }
                }

                this.PreviewImageOneLoading = false;
                this.PreviewImageTwoLoading = false;
                this.PreviewImageThreeLoading = false;

                SecureMessageAttachmentItem cur_img = this.currently_previewed_attachments[this.pa_index];

                // Unlike NextPreviewImage, this does not rebuild the new current slot from stored
                // Data. It only reads whether the slot already holds an image.
                if (this.preview_image_current == PreviewImageIndex.PreviewImageOne)
                {
                    this.preview_image_current = PreviewImageIndex.PreviewImageThree;

                    this.ImageDownloadable = (this.PreviewImageThree != null) ? 1 : 0;

                    this.PreviewImageThreeLoading = (this.PreviewImageThree == null);
                }
                else if (this.preview_image_current == PreviewImageIndex.PreviewImageTwo)
                {
                    this.preview_image_current = PreviewImageIndex.PreviewImageOne;

                    this.ImageDownloadable = (this.PreviewImageOne != null) ? 1 : 0;

                    this.PreviewImageOneLoading = (this.PreviewImageOne == null);
                }
                else if (this.preview_image_current == PreviewImageIndex.PreviewImageThree)
                {
                    this.preview_image_current = PreviewImageIndex.PreviewImageTwo;

                    this.ImageDownloadable = (this.PreviewImageTwo != null) ? 1 : 0;

                    this.PreviewImageTwoLoading = (this.PreviewImageTwo == null);
                }
            }
        }

        /// <summary>
        /// Stores the downloaded bytes on the attachment, so later navigation can show them without
        /// a request. The download is then matched to a waiting slot by attachment id. The slot's
        /// image is set, and loading ends, only if that slot is current; otherwise the bytes wait
        /// on the attachment.
        /// </summary>
        private void GetSecureMessageImageAttachmentCallback(IOceanAsyncResult<AttachmentData> result)
        {
            if (result != null && result.Result != null)
            {
                AttachmentData attachment_data = result.Result;

                // The attachment is looked up in Messages by message id and then attachment id.
                SecureMessageAttachmentItem attachment = this.Messages.Where(x => x.MessageId == attachment_data.MessageId).First().Attachments.Where(x => x.Id == attachment_data.AttachmentId).First();
                attachment.Data = attachment_data.Data;

                // The slot's pending id is cleared whether or not the slot is shown, so a second
                // download of the same attachment cannot be matched to it.
                if (attachment_data.AttachmentId == this.image_one_attach_guid)
                {
                    this.image_one_attach_guid = Guid.Empty;

                    if (this.preview_image_current == PreviewImageIndex.PreviewImageOne)
                    {
                        this.PreviewImageOne = ImageSource.FromStream(() => { return new MemoryStream(attachment_data.Data); });

                        this.ImageDownloadable = 1;
                        this.PreviewImageOneLoading = false;
                    }
                }
                else if (attachment_data.AttachmentId == this.image_two_attach_guid)
                {
                    this.image_two_attach_guid = Guid.Empty;

                    if (this.preview_image_current == PreviewImageIndex.PreviewImageTwo)
                    {
                        this.PreviewImageTwo = ImageSource.FromStream(() => { return new MemoryStream(attachment_data.Data); });

                        this.ImageDownloadable = 1;
                        this.PreviewImageTwoLoading = false;
                    }
                }
                else if (attachment_data.AttachmentId == this.image_three_attach_guid)
                {
                    this.image_three_attach_guid = Guid.Empty;

                    if (this.preview_image_current == PreviewImageIndex.PreviewImageThree)
                    {
                        this.PreviewImageThree = ImageSource.FromStream(() => { return new MemoryStream(attachment_data.Data); });

                        this.ImageDownloadable = 1;
                        this.PreviewImageThreeLoading = false;
                    }
                }
            }
        }

        /// <summary>
        /// Sets the preview header for a message. The draft shows the "now" label, a message from
        /// today shows only its time in short ("{0:t}") format, and older messages show the short
        /// date plus " h:mm tt". The owner is the entity name for incoming messages and the
        /// signed-in user otherwise.
        /// </summary>
        private void UpdatePreviewMessageDate(SecureMessageItem message)
        {
            if (message == null)
            {
                return;
            }

            // A reference check. The draft has no Time, so it must be handled before the date
            // branches read message.Time.Value.
            if (message == this.NewMessage)
            {
                this.PreviewMessageDate = Resources.Strings.sm_time_now;
            }
            else if (DateTime.Now.Date == message.Time.Value.Date)
            {
                this.PreviewMessageDate = string.Format("{0:t}", message.Time);
            }
            else
            {
                this.PreviewMessageDate = message.Time.Value.ToString(App.Locale.DateTimeFormat.ShortDatePattern + " h:mm tt");
            }

            if (message.IsIncoming)
            {
                this.PreviewMessageOwner = this.EntityName;
            }
            else
            {
                this.PreviewMessageOwner = Data.Security.DataFactory.AuthenticatedUsername;
            }
        }

        /// <summary>
        /// Handles tapping a camera-roll thumbnail. Selecting it adds an attachment if the draft is
        /// below MaxAttachmentCount; deselecting removes it. Afterwards the selected thumbnails are
        /// numbered again from 1.
        /// </summary>
        public void PreviewSelectedImage(GalleryPreviewItem item)
        {
            if (item.Selected)
            {
                // For example, with MaxAttachmentCount 5 and 5 attachments the difference is 0, so
                // the tap is undone and AttachmentLimitReached fires. The early return skips
                // renumbering.
                if ((this.rules.MaxAttachmentCount - this.NewMessage.Attachments.Count) > 0)
                {
                    this.selected_preview_items.Add(item);

                    this.AddImageToMessage(item);
                }
                else
                {
                    item.Selected = false;
                    this.OnAttachmentLimitReached();
                    return;
                }
            }
            else
            {
                this.selected_preview_items.Remove(item);

                this.RemoveImageFromMessage(item);

                if (this.NewMessage.Attachments.Count == 0)
                {
                    this.Placeholder = Resources.Strings.ph_text_message;
                    this.HasNewAttachments = false;
                }
            }

            // Numbers follow selection order. Deselecting item 2 of 3 makes the old item 3 number
            // 2.
            for (int x = 0; x < this.selected_preview_items.Count; x++)
            {
                this.selected_preview_items[x].Number = (x + 1).ToString();
            }
        }

        /// <summary>
        /// Turns a gallery item into a draft attachment with a new id. The mime type comes from the
        /// file extension; an unknown extension leaves MimeTypeId null and Extension empty. The
        /// attachment is also added to the draft's swipe set, and the placeholder switches to the
        /// attachment prompt.
        /// </summary>
        private void AddImageToMessage(GalleryPreviewItem item)
        {
            Guid new_guid = Guid.NewGuid();

            // The lookup needs mime_types, so rules must already be loaded.
            int? mime_type_id = GetMimeTypeFromFileName(item.Path);

            SecureMessageAttachmentItem attachment = new SecureMessageAttachmentItem
            {
                Id = new_guid,
                SecureMessageId = this.NewMessage.MessageId,
                MimeTypeId = mime_type_id,
                Data = item.Image,
                ThumbnailData = item.ThumbImage,
                Path = item.Path,
                Extension = GetExtensionOfMimeType(mime_type_id),
            };

            this.NewMessage.Attachments.Add(attachment);
            // Items added here are part of the draft preview. DocumentPicker attachments are not
            // added to this set.
            this.new_previewable_attachments.Add(attachment);

            this.Placeholder = Resources.Strings.ph_text_message_v2;
            this.HasNewAttachments = true;
        }

        /// <summary>
        /// Finds the draft attachment for a gallery item and removes it from the draft and its
        /// swipe set. Nothing happens if none matches.
        /// </summary>
        private void RemoveImageFromMessage(GalleryPreviewItem item)
        {
            // == on byte arrays compares references. The match works because AddImageToMessage
            // stored this same ThumbImage array as ThumbnailData.
            SecureMessageAttachmentItem attachment = this.NewMessage.Attachments.Where(x => x.ThumbnailData == item.ThumbImage).FirstOrDefault();

            if (attachment != null)
            {
                this.NewMessage.Attachments.Remove(attachment);
                this.new_previewable_attachments.Remove(attachment);
            }
        }

        /// <summary>
        /// Removes a draft attachment picked from any source. Gallery items that share the
        /// attachment's thumbnail array are deselected or dropped, the remaining selection is
        /// renumbered, and when the draft is empty the placeholder goes back to the plain text
        /// prompt.
        /// </summary>
        public void DeleteNewAttachment(SecureMessageAttachmentItem attachment)
        {
            // Items picked outside the camera roll are matched by the same thumbnail array
            // reference.
            GalleryPreviewItem item = this.selected_non_preview_items.Where((x) => { return x.ThumbImage == attachment.ThumbnailData; }).FirstOrDefault();

            if (item != null)
            {
                this.selected_non_preview_items.Remove(item);
            }

            item = this.selected_preview_items.Where((x) => { return x.ThumbImage == attachment.ThumbnailData; }).FirstOrDefault();

            if (item != null)
            {
                item.Selected = false; // This is to remove highlight
                this.selected_preview_items.Remove(item);

                for (int x = 0; x < this.selected_preview_items.Count; x++)
                {
                    this.selected_preview_items[x].Number = (x + 1).ToString();
                }
            }

            this.NewMessage.Attachments.Remove(attachment);
            this.new_previewable_attachments.Remove(attachment);

            if (this.NewMessage.Attachments.Count == 0)
            {
                this.Placeholder = Resources.Strings.ph_text_message;
                this.HasNewAttachments = false;
            }
        }

        /// <summary>
        /// The selected entity's type code as stored by the last init or selection.
        /// </summary>
        public string EntityTypeStr
        {
            get { return this.selected_entity_type; }
        }

        /// <summary>
        /// The selected entity's id in braced ("B") format.
        /// </summary>
        public string EntityIDStr
        {
            get { return this.selected_entity_id; }
        }

        /// <summary>
        /// Opens a thread and resets everything tied to the previous one: draft, messages, paging,
        /// preview set, header labels and read caches. "phone" entities load messages straight
        /// away. Other types first fetch thread info, whose callback sets the send mode and header
        /// and then loads messages.
        /// </summary>
        public void SelectedGroupEntity(Guid id, string entity_type, string entity_name)
        {
            this.selected_entity_id = id.ToString("B");
            this.selected_entity_type = entity_type;
            this.selected_phone_number = string.Empty;

            // Phone-number threads have no entity header details to show.
            this.ShowAdditionalInfo = (entity_type.ToLower() != "phone");

            // ResetChat runs before Messages is cleared, so the draft and gallery selection never
            // carry over to another thread.
            this.ResetChat();

            this.Placeholder = Resources.Strings.ph_text_message;

            this.Messages.Clear();
            this.HasMessages = true;

            this.got_all_previous_messages = false;
            this.getting_latest_messages = false;
            this.got_entity_image = false;

            this.PullEnabled = true;

            this.messages_page_number = 1;
            // Paging starts again at page 1, anchored at the current UTC time.
            this.messages_fetched_time = DateTime.Now.ToUniversalTime();

            this.previewable_attachments.Clear();

            this.IsContentBusy = true;

            // SMS mode is the default until thread info reports secure messaging. Phone threads
            // never change it.
            this.SecureMessagingMode = false;

            this.EntityName = entity_name;
            this.EntityThumbImage = null;

            // Only opening a thread starts read and unread batching, because their DTOs need
            // selected_entity_id.
            this.read_message_timer.Start();
            this.unread_message_timer.Start();

            this.PatientStatusLabel = string.Empty;
            this.PatientStatusVis = true;

            this.ProviderLabel = string.Empty;
            this.LocationLabel = string.Empty;
            this.RecallLabel = string.Empty;
            this.NextAppointmentLabel = string.Empty;

            this.PatientStatusTextColor = Color.White;
            this.PatientStatusBGColor = Color.FromHex(Resources.Colors.primary);

            this.messages_ids_cached_read.Clear();
            this.messages_ids_cached_unread.Clear();

            this.IsSecureEnabled = false;

            // The type code is compared without regard to case. A phone thread has no thread info,
            // so the header stays as reset above.
            if (this.selected_entity_type.ToLower() == "phone")
            {
                this.GetMessages();
            }
            else
            {
                Data.SecureMessage.DataFactory.GetEntityThreadInfoAsync(
                    Program.GetOcean(),
                    Guid.Parse(this.selected_entity_id),
                    this.selected_entity_type,
                    GetEntityThreadInfoCallback);
            }
        }

        /// <summary>
        /// Fills the header and send options from thread info. It sets the name, age and secure
        /// mode, chooses the phone number (the last one used, or else the first), and builds the
        /// specialty dropdown or status chip by entity type. It then loads messages. The only early
        /// exit is an entity with no phone numbers and no secure messaging.
        /// </summary>
        private void GetEntityThreadInfoCallback(IOceanAsyncResult<EntityThreadInfo> result)
        {
            this.PhoneNumbers.Clear();
            this.SpecialtyEntities.Clear();

            if (result != null && result.Result != null)
            {
                this.thread_info = result.Result;

                this.EntityName = this.thread_info.DisplayName;

                this.AgeLabel = Resources.Strings.lbl_age + ": " + this.thread_info.Age;

                // Both the mode and the capability come from IsSecureEnabled, with null taken as
                // false. Setting SecureMessagingMode raises SecureMessageModeUpdated.
                this.SecureMessagingMode = this.IsSecureEnabled = this.thread_info.IsSecureEnabled.HasValue ? this.thread_info.IsSecureEnabled.Value : false;

                if (this.thread_info.PhoneNumbers != null && this.thread_info.PhoneNumbers.Count > 0)
                {
                    // Only updated when numbers exist, so with no numbers it keeps its earlier
                    // value.
                    MoreThanOnePNumber = (this.thread_info.PhoneNumbers.Count > 1);

                    foreach (PhoneNumberPersonDto phone in this.thread_info.PhoneNumbers)
                    {
                        SelectableIdSubTitleItem item = new SelectableIdSubTitleItem
                        {
                            Id = phone.PhoneId.Value.ToString("B"),
                            Title = phone.PhoneNumber,
                            SubTitle = phone.PhoneTypeDisplay,
                            IsSelected = false
                        };

                        // For example, numbers P1 and P2 with LastPhoneId equal to P2 select P2.
                        // Without LastPhoneId, the fallback below selects P1.
                        if (this.thread_info.LastPhoneId.HasValue)
                        {
                            if (this.thread_info.LastPhoneId == phone.PhoneId)
                            {
                                item.IsSelected = true;
                                this.selected_phone_number = phone.PhoneId.Value.ToString("B");
                                this.PhoneSelection = phone.PhoneNumber + "\r\n" + phone.PhoneTypeDisplay;
                            }
                        }

                        this.PhoneNumbers.Add(item);
                    }

                    // SelectedGroupEntity set selected_phone_number to string.Empty, so this is
                    // true only if no number matched LastPhoneId.
                    if (this.selected_phone_number == string.Empty)
                    {
                        this.selected_phone_number = this.PhoneNumbers[0].Id;
                        this.PhoneNumbers[0].IsSelected = true;
                        this.PhoneSelection = this.PhoneNumbers[0].Title + "\r\n" + this.PhoneNumbers[0].SubTitle;
                    }
                }
                else if (!this.IsSecureEnabled)
                {
                    // With no number to text and secure messaging off, the thread cannot be used.
                    // The page is told, busy is cleared, and messages are not loaded.
                    this.OnMessagingNotPossible();
                    this.IsContentBusy = false;
                    return;
                }

                // For billing parties every selection becomes a dropdown entry. For patients a
                // single selection becomes a status chip and several become a dropdown.
                if (this.thread_info.SpecialtySelections != null && this.thread_info.SpecialtySelections.Count > 0)
                {
                    if (this.selected_entity_type.ToUpper() == "BILL")
                    {
                        foreach (SpecialtySelectionDto selection in this.thread_info.SpecialtySelections)
                        {
                            // The entry whose name matches the self label, ignoring case, gets
                            // Guid.Empty and specialty 0 in its id. SelectedSpecialtyEntity reads
                            // that id to clear the patient detail labels.
                            if (selection.DisplayName.ToUpper() == Resources.Strings.lbl_self.ToUpper())
                            {
                                this.SpecialtyEntities.Add(new SelectableIdTextColorItem
                                {
                                    Id = Guid.Empty.ToString("B") + "*0",
                                    Title = Resources.Strings.lbl_self.ToUpper(),
                                    BGColor = Resources.Colors.primary_dark,
                                    FGColor = "#FFFFFF",
                                    BGColor2 = Resources.Colors.primary,
                                    FGColor2 = "#FFFFFF",
                                    IsSelected = true
                                });
                            }
                            else
                            {
                                this.SpecialtyEntities.Add(new SelectableIdTextColorItem
                                {
                                    Id = selection.PatientId.Value.ToString("B") + "*" + selection.SpecialtyId.Value.ToString(),
                                    Title = selection.DisplayName,
                                    BGColor = selection.SpecialtyColorBackground,
                                    FGColor = selection.SpecialtyColorForeground,
                                    BGColor2 = selection.StatusColorBackground,
                                    FGColor2 = selection.StatusColorForeground,
                                    IsSelected = false
                                });
                            }
                        }

                        // The dropdown replaces the status chip. Its label and colours start from
                        // the first entry in the list.
                        this.PatientStatusVis = false;

                        this.PatientDDSelection = this.SpecialtyEntities[0].Title;

                        this.PatientSpecialtyTextColor = Color.FromHex(this.SpecialtyEntities[0].FGColor);
                        this.PatientSpecialtyBGColor = Color.FromHex(this.SpecialtyEntities[0].BGColor);

                        this.PatientStatusTextColor = Color.FromHex(this.SpecialtyEntities[0].FGColor2);
                        this.PatientStatusBGColor = Color.FromHex(this.SpecialtyEntities[0].BGColor2);

                        this.ProviderLabel = string.Empty;
                        this.LocationLabel = string.Empty;
                        this.RecallLabel = string.Empty;
                    }
                    else if (this.selected_entity_type.ToUpper() == "PAT")
                    {
                        // A single specialty needs no choice, so its provider, location and recall
                        // are shown at once.
                        if (this.thread_info.SpecialtySelections.Count == 1)
                        {
                            this.PatientStatusLabel = this.thread_info.SpecialtySelections[0].DisplayName;

                            this.PatientStatusTextColor = Color.FromHex(this.thread_info.SpecialtySelections[0].StatusColorForeground);
                            this.PatientStatusBGColor = Color.FromHex(this.thread_info.SpecialtySelections[0].StatusColorBackground);

                            this.PatientSpecialtyTextColor = Color.FromHex(this.thread_info.SpecialtySelections[0].SpecialtyColorForeground);
                            this.PatientSpecialtyBGColor = Color.FromHex(this.thread_info.SpecialtySelections[0].SpecialtyColorBackground);

                            this.ProviderLabel = Resources.Strings.lbl_prov_initials + ": " + this.thread_info.SpecialtySelections[0].ProviderName;

                            this.LocationLabel = Resources.Strings.lbl_loc_initials + ": " + this.thread_info.SpecialtySelections[0].LocationName;

                            // A recall date whose year is 1899 is handled like a missing date, and
                            // the label stays empty.
                            if (this.thread_info.SpecialtySelections[0].RecallDate.HasValue &&
                                this.thread_info.SpecialtySelections[0].RecallDate.Value.Date.Year != 1899)
                            {
                                this.RecallLabel = Resources.Strings.lbl_recall + ": " + this.thread_info.SpecialtySelections[0].RecallDate.Value.ToString(App.Locale.DateTimeFormat.ShortDatePattern);
                            }
                            else
                            {
                                this.RecallLabel = string.Empty;
                            }
                        }
                        else
                        {
                            // The ids have the form "{patient}*specialty", which
                            // SelectedSpecialtyEntity splits on '*'.
                            foreach (SpecialtySelectionDto selection in this.thread_info.SpecialtySelections)
                            {
                                this.SpecialtyEntities.Add(new SelectableIdTextColorItem
                                {
                                    Id = selection.PatientId.Value.ToString("B") + "*" + selection.SpecialtyId.Value.ToString(),
                                    Title = selection.DisplayName,
                                    BGColor = selection.SpecialtyColorBackground,
                                    FGColor = selection.SpecialtyColorForeground,
                                    BGColor2 = selection.StatusColorBackground,
                                    FGColor2 = selection.StatusColorForeground,
                                    IsSelected = false
                                });
                            }

                            this.PatientStatusVis = false;

                            // Provider, location and recall stay as SelectedGroupEntity cleared
                            // them until the user picks an entry.
                            this.SpecialtyEntities[0].IsSelected = true;

                            this.PatientDDSelection = this.SpecialtyEntities[0].Title;

                            this.PatientSpecialtyTextColor = Color.FromHex(this.SpecialtyEntities[0].FGColor);
                            this.PatientSpecialtyBGColor = Color.FromHex(this.SpecialtyEntities[0].BGColor);

                            this.PatientStatusTextColor = Color.FromHex(this.SpecialtyEntities[0].FGColor2);
                            this.PatientStatusBGColor = Color.FromHex(this.SpecialtyEntities[0].BGColor2);
                        }
                    }
                }
                else if (this.selected_entity_type.ToUpper() == "DOC" || this.selected_entity_type.ToUpper() == "EMP")
                {
                    // Doctors and employees without specialty selections get a fixed self chip in
                    // the primary colours and no patient details.
                    this.PatientStatusVis = true;
                    this.PatientStatusLabel = Resources.Strings.lbl_self;

                    this.PatientStatusTextColor = this.PatientSpecialtyTextColor = Color.White;
                    this.PatientStatusBGColor = this.PatientSpecialtyBGColor = Color.FromHex(Resources.Colors.primary);

                    this.ProviderLabel = string.Empty;
                    this.LocationLabel = string.Empty;
                    this.RecallLabel = string.Empty;
                    this.NextAppointmentLabel = string.Empty;
                }

                // Next appointment applies only to patients and uses the first selection's
                // NextDate.
                if (this.selected_entity_type.ToUpper() == "PAT" && this.thread_info.NextAppointmentSelections != null && this.thread_info.NextAppointmentSelections.Count > 0)
                {
                    this.NextAppointmentLabel = Resources.Strings.lbl_next_appt + ": " + this.thread_info.NextAppointmentSelections[0].NextDate.Value.ToString(App.Locale.DateTimeFormat.ShortDatePattern);
                }
                else
                {
                    this.NextAppointmentLabel = string.Empty;
                }
            }

            // Messages load even when thread info is null, so the thread still opens with a
            // default header.
            this.GetMessages();
        }

        /// <summary>
        /// Stores the chosen phone id for SMS sends and updates the two-line selection text.
        /// </summary>
        public void SelectedPhoneNumber(SelectableIdSubTitleItem item)
        {
            this.selected_phone_number = item.Id;
            this.PhoneSelection = item.Title + "\r\n" + item.SubTitle;

            foreach (SelectableIdSubTitleItem phone in this.PhoneNumbers)
            {
                // Ids are compared as parsed Guids, so differences in formatting do not matter.
                phone.IsSelected = (Guid.Parse(phone.Id) == Guid.Parse(item.Id));
            }
        }

        /// <summary>
        /// Applies a dropdown choice: label, both colour pairs and selection flags. For a patient
        /// entry it also fills provider, location, recall and next appointment from thread_info and
        /// remembers the patient for template merging. The self entry clears those labels and
        /// returns early.
        /// </summary>
        public void SelectedSpecialtyEntity(SelectableIdTextColorItem item)
        {
            this.PatientDDSelection = item.Title;

            this.PatientStatusTextColor = Color.FromHex(item.FGColor2);
            this.PatientStatusBGColor = Color.FromHex(item.BGColor2);

            this.PatientSpecialtyTextColor = Color.FromHex(item.FGColor);
            this.PatientSpecialtyBGColor = Color.FromHex(item.BGColor);

            // For example, an id of "{guid}*3" gives that patient Guid and specialty 3.
            string[] ids = item.Id.Split("*");
            Guid item_id = Guid.Parse(ids[0]);
            int item_spec = int.Parse(ids[1]);

            // Only the patient part of each id is compared, so every entry of the chosen patient
            // is flagged, whatever its specialty.
            foreach (SelectableIdTextColorItem patY in this.SpecialtyEntities)
            {
                Guid pat_id = Guid.Parse(patY.Id.Split("*")[0]);
                patY.IsSelected = (pat_id == item_id);
            }

            // The self entry returns before bp_self_pat_id is set. SelectedTemplate recognises
            // self by the dropdown label instead.
            if (item_id == Guid.Empty)
            {
                this.ProviderLabel = string.Empty;
                this.LocationLabel = string.Empty;
                this.RecallLabel = string.Empty;
                this.NextAppointmentLabel = string.Empty;

                return;
            }

            // The patient and the specialty must both match. The entry must exist in thread_info,
            // which came from the same callback that built the dropdown.
            SpecialtySelectionDto ss = this.thread_info.SpecialtySelections.Where(x => x.PatientId.HasValue && ((x.PatientId.Value == item_id) && (x.SpecialtyId.Value == item_spec))).First();

            this.bp_self_pat_id = ss.PatientId.Value;

            this.ProviderLabel = Resources.Strings.lbl_prov_initials + ": " + ss.ProviderName;
            this.LocationLabel = Resources.Strings.lbl_loc_initials + ": " + ss.LocationName;

            if (ss.RecallDate.HasValue && ss.RecallDate.Value.Date.Year != 1899)
            {
                this.RecallLabel = Resources.Strings.lbl_recall + ": " + ss.RecallDate.Value.ToString(App.Locale.DateTimeFormat.ShortDatePattern);
            }
            else
            {
                this.RecallLabel = string.Empty;
            }

            this.NextAppointmentLabel = string.Empty;

            // Stays empty unless a selection for the same patient and specialty has a NextDate.
            if (this.thread_info.NextAppointmentSelections != null && this.thread_info.NextAppointmentSelections.Count > 0)
            {
                var na_selections = this.thread_info.NextAppointmentSelections.Where(x => x.PatientId.HasValue && ((x.PatientId.Value == item_id) && (x.SpecialtyId.Value == item_spec)));

                if (na_selections != null && na_selections.Count() > 0)
                {
                    NextAppointmentSelectionDto na_session = na_selections.First();

                    if (na_session.NextDate.HasValue)
                    {
                        this.NextAppointmentLabel = Resources.Strings.lbl_next_appt + ": " + na_session.NextDate.Value.ToString(App.Locale.DateTimeFormat.ShortDatePattern);
                    }
                }
            }
        }

        /// <summary>
        /// Asks the server to fill a template for the thread, keeping the view busy until the
        /// merged text comes back. For a billing party with a patient chosen in the dropdown, the
        /// template is merged against that patient as "pat"; otherwise it is merged against the
        /// open entity.
        /// </summary>
        public void SelectedTemplate(SMSTemplate template)
        {
            this.IsContentBusy = true;
            this.ContentIndicatorMessage = Resources.Strings.ai_loading;

            if (this.selected_entity_type.ToUpper() == "BILL" && this.PatientDDSelection != Resources.Strings.lbl_self.ToUpper())
            {
                Data.SecureMessage.DataFactory.GetSMSTemplateMergedTextAsync(
                   Program.GetOcean(),
                   this.bp_self_pat_id,
                   "pat",
                   template.Id,
                   GetSMSTemplateMergedTextCallback);
            }
            else
            {
                Data.SecureMessage.DataFactory.GetSMSTemplateMergedTextAsync(
                    Program.GetOcean(),
                    Guid.Parse(this.selected_entity_id),
                    this.selected_entity_type,
                    template.Id,
                    GetSMSTemplateMergedTextCallback);
            }
        }

        /// <summary>
        /// Replaces the typed text with the merged template only when text came back. Busy is
        /// always cleared and FinishedLoadingTemplate always raised.
        /// </summary>
        private void GetSMSTemplateMergedTextCallback(IOceanAsyncResult<string> result)
        {
            if (result != null && result.Result != null)
            {
                this.TextMessage = result.Result;
            }

            this.IsContentBusy = false;
            this.OnFinishedLoadingTemplate();
        }

        /// <summary>
        /// Requests the next older page for the open thread. It does nothing once the end has been
        /// reached, so pull-to-refresh past the end makes no calls.
        /// </summary>
        public void GetMessages()
        {
            if (!this.got_all_previous_messages)
            {
                Data.SecureMessage.DataFactory.GetSecureMessagesAsync(
                    Program.GetOcean(),
                    this.selected_entity_type,
                    this.selected_entity_id,
                    null,
                    this.messages_fetched_time,
                    null,
                    this.messages_page_number,
                    this.page_amount,
                    GetSecureMessagesCallback);
            }
        }

        /// <summary>
        /// Merges one page into the thread. New messages go to the top in the order received, ids
        /// already present are skipped, and messages with no text and no active attachments are
        /// dropped. Paging then advances or ends, and the initial-load or next-page event fires.
        /// The entity image is requested once per thread.
        /// </summary>
        private void GetSecureMessagesCallback(IOceanAsyncResult<List<global::MineVik.DataModel.SecureMessage.SecureMessage>> result)
        {
            // Raised first, on the callback's thread, before any rows change.
            this.WillInsertNextPage?.Invoke(this, EventArgs.Empty);

            if (result != null && result.Result != null && result.Result.Count > 0)
            {
                // The rows are changed on the main thread, so current_size is read there, at the
                // time of insertion.
                Device.BeginInvokeOnMainThread(() =>
                 {
                     int index = 0;
                     int current_size = this.Messages.Count;

                     List<SecureMessageAttachmentItem> image_attachments = new List<SecureMessageAttachmentItem>();

                     foreach (global::MineVik.DataModel.SecureMessage.SecureMessage message in result.Result)
                     {
                         // MessageInThread stops overlapping results, such as messages already
                         // added by GetRecentMessages, from being shown twice.
                         if (!this.MessageInThread(message.Id))
                         {
                             // A null return means nothing to show.
                             SecureMessageItem secure_message = this.ProcessSecureMessage(message);
                             if (secure_message != null)
                             {
                                 if (secure_message.Attachments != null && secure_message.Attachments.Count > 0)
                                 {
                                     foreach (SecureMessageAttachmentItem attachment in secure_message.Attachments)
                                     {
                                         if (this.SupportedAttachmentPreview(attachment.MimeTypeId))
                                         {
                                             image_attachments.Add(attachment);
                                         }
                                     }
                                 }

                                 if (secure_message.IsIncoming && !message.IsMarkedUnread)
                                 {
                                     // Editor message has already been marked as read and we need to avoid re-adding
                                     this.messages_ids_cached_read.Add(secure_message.MessageId);
                                 }

                                 // Inserting at 0, 1, 2 and so on keeps the page's received order
                                 // and places it above the messages already shown.
                                 this.Messages.Insert(index++, secure_message);
                             }
                         }
                     }

                     // Reversing and then inserting each at 0 keeps the collected order ahead of
                     // the existing images. For example, [a,b,c] becomes [c,b,a], and the inserts
                     // give a,b,c,...
                     if (image_attachments.Count > 0)
                     {
                         image_attachments.Reverse();
                         foreach (SecureMessageAttachmentItem attachment in image_attachments)
                         {
                             this.previewable_attachments.Insert(0, attachment);
                         }
                     }

                     // For example, with page_amount 15, a page of 12 ends paging and a page of 15
                     // moves to the next page. If that next page is empty, the else branch below
                     // ends paging.
                     if (result.Result.Count < this.page_amount)
                     {
                         this.PullEnabled = false;
                         this.got_all_previous_messages = true;
                     }
                     else
                     {
                         this.messages_page_number++;
                     }

                     // An empty list before this page means it was the first load.
                     if (current_size == 0)
                     {
                         this.DidCompleteInitialLoad?.Invoke(this, EventArgs.Empty);
                     }
                     else
                     {
                         this.DidInsertNextPage?.Invoke(this, EventArgs.Empty);
                     }

                 });
            }
            else
            {
                // HasMessages goes false only if the thread has nothing at all. An empty later
                // page just ends paging.
                if (this.Messages.Count == 0)
                {
                    this.HasMessages = false;
                }

                this.PullEnabled = false;
                this.got_all_previous_messages = true;

                // DidInsertNextPage is raised even when the very first page is empty.
                this.DidInsertNextPage?.Invoke(this, EventArgs.Empty);
            }

            // Once per thread, and never for phone threads. got_entity_image is set inside the
            // work item, so two callbacks close together can both queue a request.
            if (!this.got_entity_image && this.selected_entity_type.ToLower() != "phone")
            {
                // The 48×48 image is fetched on the shared thread pool. This is one reason why
                // thumbnail requests wait while that queue is running.
                Utility.ThreadPool.QueueUserWorkItem(new Action(() =>
                {
                    try
                    {
                        this.got_entity_image = true;
                        enumEntityType type = EnumerationHelpers.EntityTypeFromCode(this.selected_entity_type);
                        this.EntityThumbImage = Data.Images.DataFactory.GetEntityDefaultImage(Program.GetOcean(), this.selected_entity_id, type, 48, 48);
                    }
                    catch (Exception)
                    {
                        // Just set it as default image on xaml binding fail
                    }
                }));
            }

            // Busy is cleared here, possibly before the main-thread insertion queued above has
            // run.
            this.IsContentBusy = false;
        }

        public void GetRecentMessages() //For Recent Message Selection
        {
            // Skips the call while a recent fetch is already running or the thread is still
            // loading, the same condition GettingLatestMessages reports.
            if (!this.getting_latest_messages && !this.IsContentBusy)
            {
                this.getting_latest_messages = true;

                // Moving the anchor to now means later GetMessages pages are counted from this
                // moment.
                this.messages_fetched_time = DateTime.Now.ToUniversalTime();

                // Asks for up to 100 messages for the signed-in employee ("emp"), page 1, with no
                // anchor time.
                Data.SecureMessage.DataFactory.GetSecureMessagesAsync(
                    Program.GetOcean(),
                    "emp",
                    Data.Security.DataFactory.AuthenticatedEmpID,
                    null,
                    null,
                    null,
                    1,
                    100,
                    GetRecentSecureMessagesCallback);
            }
        }

        /// <summary>
        /// Appends messages not yet in the thread at the bottom and their image attachments at the
        /// end of the swipe set. If any were added, paging is realigned and the view scrolls to the
        /// first new message. The done event and the flag reset run at once, possibly before that
        /// main-thread work.
        /// </summary>
        private void GetRecentSecureMessagesCallback(IOceanAsyncResult<List<global::MineVik.DataModel.SecureMessage.SecureMessage>> result)
        {
            if (result != null && result.Result != null && result.Result.Count > 0)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    int current_size = this.Messages.Count;

                    foreach (global::MineVik.DataModel.SecureMessage.SecureMessage message in result.Result)
                    {
                        if (!this.MessageInThread(message.Id))
                        {
                            SecureMessageItem secure_message = this.ProcessSecureMessage(message);
                            if (secure_message != null)
                            {
                                if (secure_message.Attachments != null && secure_message.Attachments.Count > 0)
                                {
                                    foreach (SecureMessageAttachmentItem attachment in secure_message.Attachments)
                                    {
                                        if (this.SupportedAttachmentPreview(attachment.MimeTypeId))
                                        {
                                            this.previewable_attachments.Add(attachment);
                                        }
                                    }
                                }

                                if (secure_message.IsIncoming && !message.IsMarkedUnread)
                                {
                                    // Editor message has already been marked as read and we need to avoid re-adding
                                    this.messages_ids_cached_read.Add(secure_message.MessageId);
                                }

                                // Recent messages are appended, while GetSecureMessagesCallback
                                // inserts at the top.
                                this.Messages.Add(secure_message);
                            }
                        }
                    }

                    if (this.Messages.Count > current_size)
                    {
                        // The page number is realigned to how many messages are loaded. For
                        // example, 23 messages at 15 per page gives ceil(1.53) = 2.
                        this.messages_page_number = (int)Math.Ceiling(this.Messages.Count / (double)this.page_amount);
                        OnScrollToItem(this.Messages[current_size]);
                    }
                 
                });
            }

            // Runs whether or not anything came back, so the caller's refresh indicator always
            // stops.
            this.OnDoneGettingLatestMessages();

            this.getting_latest_messages = false;
        }

        /// <summary>
        /// Sends the draft. In secure mode a post carries text and attachments. In SMS mode a text
        /// post goes to the entity's selected phone, or to the phone entity itself, and attachments
        /// are ignored. Both add a local "sending" row, keep the post for resend and clear the
        /// draft before posting. AddSecureMessageCallback completes the send.
        /// </summary>
        public void SendMessage()
        {
            // The mode comes from thread info. Phone threads are always in SMS mode.
            if (this.SecureMessagingMode)
            {
                if (this.NewMessage.Attachments.Count > 0 || !string.IsNullOrEmpty(this.TextMessage))
                {
                    this.attachments_to_send.Clear();

                    SecureMessagePost secure_message_post = new SecureMessagePost
                    {
                        Id = Guid.NewGuid(),
                        RecipientId = Guid.Parse(this.selected_entity_id),
                        RecipientTypeCode = this.selected_entity_type.ToLower(),
                        SenderId = Guid.Parse(Data.Security.DataFactory.AuthenticatedEmpID),
                        SenderTypeCode = "emp",
                        Text = this.TextMessage
                    };

                    // Kept until AddSecureMessageCallback sees success, so a failed post can be
                    // resent as the same object with the same id.
                    this.messages_sent.Add(secure_message_post.Id.Value, secure_message_post);

                    if (this.NewMessage.Attachments != null && this.NewMessage.Attachments.Count > 0)
                    {
                        foreach (SecureMessageAttachmentItem item in this.NewMessage.Attachments)
                        {
                            SecureMessageAttachmentPost sap = new SecureMessageAttachmentPost
                            {
                                Id = item.Id,
                                MimeTypeId = item.MimeTypeId,
                                FileName = item.Path
                            };
                            this.attachments_to_send.Add(sap);
                        }

                        secure_message_post.Attachments = this.attachments_to_send;
                    }

                    // The local row gets the post's id, so the callbacks can find it by the id the
                    // server returns. Its attachments are copied into a new collection that
                    // outlives ResetChat.
                    SecureMessageItem adding_message_item = new SecureMessageItem
                    {
                        MessageId = secure_message_post.Id.Value,
                        Message = this.TextMessage,
                        IsSecureMessage = true,
                        IsIncoming = false,
                        IsSendingMessage = true,
                        MessageNotSend = false,
                        Time = DateTime.Now,
                        Status = Resources.Strings.lbl_sending,
                        Attachments = new ObservableCollection<SecureMessageAttachmentItem>(this.NewMessage.Attachments),
                        AttachmentSelected = this.attachment_selected,
                        FrameColor = Resources.Colors.aquarium_primary,
                        TextColor = Color.White
                    };
                    this.HasMessages = true;
                    this.Messages.Add(adding_message_item);

                    // Each draft attachment gets the new message id. The copied collections hold
                    // these same item objects, so the row and the upload queue see the change.
                    // This must happen before ResetChat empties the draft.
                    foreach (SecureMessageAttachmentItem item in this.NewMessage.Attachments)
                    {
                        item.SecureMessageId = secure_message_post.Id.Value;

                        if (this.SupportedAttachmentPreview(item.MimeTypeId))
                        {
                            this.previewable_attachments.Add(item);
                        }
                    }

                    // The upload queue is a separate copy. Removing uploaded items from it does
                    // not change the row's attachments.
                    this.attachments_to_upload.Add(adding_message_item.MessageId, new ObservableCollection<SecureMessageAttachmentItem>(this.NewMessage.Attachments));

                    // The draft is cleared before posting, so the user can start the next message
                    // at once.
                    this.ResetChat();

                    this.OnScrollToItem(adding_message_item);

                    // Attachments are uploaded only after the message post succeeds, from
                    // AddSecureMessageCallback.
                    Data.SecureMessage.DataFactory.PostSecureMessageAsync(Program.GetOcean(), secure_message_post, AddSecureMessageCallback);
                }
            }
            else
            {
                // SMS needs text. A draft with only attachments sends nothing in this mode.
                if (!string.IsNullOrEmpty(this.TextMessage))
                {
                    this.attachments_to_send.Clear();

                    // DateToSend is the current time in UTC. ResendMessage sets it again before
                    // reposting.
                    SecureMessageSMSPost sms_post = new SecureMessageSMSPost
                    {
                        Id = Guid.NewGuid(),
                        RecipientId = Guid.Parse(this.selected_entity_id),
                        RecipientTypeCode = this.selected_entity_type.ToLower(),
                        SenderId = Guid.Parse(Data.Security.DataFactory.AuthenticatedEmpID),
                        SenderTypeCode = "emp",
                        Text = this.TextMessage,
                        DateToSend = Program.DateNow.ToUniversalTime()
                    };

                    // A "phone" entity's id is the phone number id. Other entities use the number
                    // chosen in the header, if any.
                    if (this.selected_entity_type.ToLower().Equals("phone"))
                    {
                        sms_post.PhoneNumberId = sms_post.RecipientId;
                    }
                    else if (!string.IsNullOrEmpty(this.selected_phone_number))
                    {
                        sms_post.PhoneNumberId = Guid.Parse(this.selected_phone_number);
                    }

                    this.messages_sent.Add(sms_post.Id.Value, sms_post);

                    SecureMessageItem adding_message_item = new SecureMessageItem
                    {
                        MessageId = sms_post.Id.Value,
                        Message = this.TextMessage,
                        IsSecureMessage = false,
                        IsIncoming = false,
                        IsSendingMessage = true,
                        MessageNotSend = false,
                        Time = DateTime.Now,
                        Status = Resources.Strings.lbl_sending,
                        Attachments = new ObservableCollection<SecureMessageAttachmentItem>(new ObservableCollection<SecureMessageAttachmentItem>()),
                        AttachmentSelected = this.attachment_selected,
                        FrameColor = Resources.Colors.aquarium_primary,
                        TextColor = Color.White
                    };
                    this.Messages.Add(adding_message_item);

                    // An empty upload queue is still added, because AddSecureMessageCallback marks
                    // a message sent only when its id has a queue entry.
                    this.attachments_to_upload.Add(adding_message_item.MessageId, new ObservableCollection<SecureMessageAttachmentItem>(new ObservableCollection<SecureMessageAttachmentItem>()));

                    this.HasMessages = true;

                    this.ResetChat();

                    this.OnScrollToItem(adding_message_item);

                    Data.SecureMessage.DataFactory.PostSMSSecureMessageAsync(Program.GetOcean(), sms_post, AddSecureMessageCallback);
                }
            }
        }

        /// <summary>
        /// Empties the draft text and attachments and the draft swipe set, and deselects every
        /// camera-roll thumbnail, setting its number back to "1".
        /// </summary>
        private void ResetChat()
        {
            this.Placeholder = Resources.Strings.ph_text_message;
            this.HasNewAttachments = false;
            this.NewMessage.Message = this.TextMessage = string.Empty;
            this.NewMessage.Attachments.Clear();

            this.new_previewable_attachments.Clear();

            this.selected_preview_items.Clear();
            // Each thumbnail is reset, not only the selected ones.
            foreach (GalleryPreviewItem item in this.preview_items)
            {
                item.Selected = false;
                item.Number = "1";
            }
        }

        /// <summary>
        /// Retries a failed row. A post never accepted is posted again whole. A post whose
        /// attachments stopped part way resumes with the first remaining attachment. The upload
        /// callbacks then continue as for a first send.
        /// </summary>
        public void ResendMessage(SecureMessageItem secure_message_item)
        {
            // The post stays in messages_sent until the server reports success, so this branch
            // covers failed message posts.
            if (this.messages_sent.ContainsKey(secure_message_item.MessageId))
            {
                SecureMessageBase post = this.messages_sent[secure_message_item.MessageId];

                if (secure_message_item.IsSecureMessage)
                {
                    Data.SecureMessage.DataFactory.PostSecureMessageAsync(Program.GetOcean(), (SecureMessagePost)post, AddSecureMessageCallback);
                }
                else
                {
                    ((SecureMessageSMSPost)post).DateToSend = Program.DateNow.ToUniversalTime();
                    // The SMS post is the same object, with a fresh send time set just above.
                    Data.SecureMessage.DataFactory.PostSMSSecureMessageAsync(Program.GetOcean(), (SecureMessageSMSPost)post, AddSecureMessageCallback);
                }
            }
            else if (this.attachments_to_upload.ContainsKey(secure_message_item.MessageId))
            {
                // Attachments uploaded successfully were already removed, so the first item left
                // is the one that failed.
                ObservableCollection<SecureMessageAttachmentItem> attachments = this.attachments_to_upload[secure_message_item.MessageId];

                if (attachments.Count > 0)
                {
                    SecureMessageAttachmentItem attachment = attachments.First();

                    if (attachment.ThumbnailData != null && attachment.ThumbnailData.Length > 0)
                    {
                        Data.SecureMessage.DataFactory.PostSecureMessageThumbAndImageAttachmentResourceAsync(
                            Program.GetOcean(),
                            Program.GetOceanCache(),
                            Path.GetExtension(attachment.Path),
                            attachment.SecureMessageId.Value.ToString("B"),
                            attachment.Id.Value.ToString("B"),
                            attachment.ThumbnailData,
                            attachment.Data,
                            AddSecureMessageAttachmentResourceCallback);
                    }
                    else if (attachment.Data != null && attachment.Data.Length > 0)
                    {
                        Data.SecureMessage.DataFactory.PostSecureMessageAttachmentResourceAsync(
                            Program.GetOcean(),
                            attachment.SecureMessageId.Value.ToString("B"),
                            attachment.Id.Value.ToString("B"),
                            attachment.Data,
                            AddSecureMessageAttachmentResourceCallback);
                    }
                }
            }
        }

        /// <summary>
        /// Completes a message post. On success with an upload queue it drops the post from
        /// messages_sent and uploads the first attachment, or marks the row "sent" if there are
        /// none. Otherwise the row shows a red "not sent" status and the post stays kept for
        /// ResendMessage.
        /// </summary>
        private void AddSecureMessageCallback(IOceanAsyncResult<SecureMessageResult> result)
        {
            if (result != null && result.Result != null)
            {
                // The server returns the id the client generated, which is also the key of the
                // local row and of the upload queue.
                Guid saved_message_id = result.Result.Message.Id.Value;

                // Failure, or an id with no queue entry, goes to the "not sent" branch below.
                if (result.Result.Success && this.attachments_to_upload.ContainsKey(saved_message_id))
                {
                    ObservableCollection<SecureMessageAttachmentItem> attachments = this.attachments_to_upload[saved_message_id];

                    // Once the message is accepted, a retry only needs to upload attachments, so
                    // ResendMessage takes its second branch.
                    this.messages_sent.Remove(saved_message_id);

                    if (attachments != null && attachments.Count > 0)
                    {
                        SecureMessageAttachmentItem attachment = attachments.First();

                        // An attachment with a thumbnail sends the thumbnail and the full image
                        // together. Without one, only the data is sent.
                        if (attachment.ThumbnailData != null && attachment.ThumbnailData.Length > 0)
                        {
                            Data.SecureMessage.DataFactory.PostSecureMessageThumbAndImageAttachmentResourceAsync(
                                Program.GetOcean(),
                                Program.GetOceanCache(),
                                Path.GetExtension(attachment.Path),
                                attachment.SecureMessageId.Value.ToString("B"),
                                attachment.Id.Value.ToString("B"),
                                attachment.ThumbnailData,
                                attachment.Data,
                                AddSecureMessageAttachmentResourceCallback);
                        }
                        else if (attachment.Data != null && attachment.Data.Length > 0)
                        {
                            Data.SecureMessage.DataFactory.PostSecureMessageAttachmentResourceAsync(
                                Program.GetOcean(),
                                attachment.SecureMessageId.Value.ToString("B"),
                                attachment.Id.Value.ToString("B"),
                                attachment.Data,
                                AddSecureMessageAttachmentResourceCallback);
                        }
                        else
                        {
                            // An attachment with neither thumbnail nor data is treated as
                            // uploaded, so the queue moves past it through the same callback.
                            AttachmentUploadResult attachment_result = new AttachmentUploadResult
                            {
                                MessageId = attachment.SecureMessageId.Value,
                                AttachmentId = attachment.Id.Value,
                                Result = true
                            };
                            this.AddSecureMessageAttachmentResourceCallback(new OceanAsyncResult<AttachmentUploadResult>(attachment_result));
                        }
                    }
                    else
                    {
                        // No attachments are left, so the queue entry is removed and the row
                        // marked sent.
                        this.attachments_to_upload.Remove(saved_message_id);

                        FormattedString formatted_string = new FormattedString();
                        formatted_string.Spans.Add(new Span
                        {
                            Text = Resources.Strings.lbl_sent,
                            FontSize = 11,
                            TextColor = Color.Black
                        });

                        SecureMessageItem secure_message_item = this.Messages.Where(x => x.MessageId == saved_message_id).First();
                        secure_message_item.Status = formatted_string;
                        secure_message_item.IsSendingMessage = false;
                        secure_message_item.MessageNotSend = false;
                    }
                }
                else
                {
                    // The row's MessageNotSend flag is set so the page can offer a resend.
                    FormattedString formatted_string = new FormattedString();
                    formatted_string.Spans.Add(new Span
                    {
                        Text = Resources.Strings.lbl_not_sent,
                        FontSize = 11,
                        TextColor = Color.Red,
                        FontAttributes = FontAttributes.Bold
                    });

                    SecureMessageItem secure_message_item = this.Messages.Where(x => x.MessageId == saved_message_id).First();
                    secure_message_item.Status = formatted_string;
                    secure_message_item.IsSendingMessage = false;
                    secure_message_item.MessageNotSend = true;
                }
            }
        }

        /// <summary>
        /// Handles one attachment upload. On success it removes that attachment from the message's
        /// queue and uploads the next one, or marks the row "sent" when the queue is empty. On
        /// failure the row shows "not sent", and the attachment stays first in the queue for
        /// ResendMessage.
        /// </summary>
        private void AddSecureMessageAttachmentResourceCallback(IOceanAsyncResult<AttachmentUploadResult> result)
        {
            if (result != null && result.Result != null)
            {
                AttachmentUploadResult attachment_result = result.Result;

                Guid saved_message_id = attachment_result.MessageId;

                // For example, a queue [A,B] becomes [B] after A succeeds, B is uploaded, and an
                // empty queue then marks the row sent.
                if (attachment_result.Result)
                {
                    ObservableCollection<SecureMessageAttachmentItem> attachments = this.attachments_to_upload[saved_message_id];

                    // The item is matched by attachment id, because the queue holds attachment
                    // objects rather than ids.
                    attachments.Remove(attachments.Where(x => x.Id == attachment_result.AttachmentId).First());

                    // The uploads run one after another, each started from the previous upload's
                    // callback.
                    if (attachments.Count > 0)
                    {
                        SecureMessageAttachmentItem attachment = attachments.First();

                        if (attachment.ThumbnailData != null && attachment.ThumbnailData.Length > 0)
                        {
                            Data.SecureMessage.DataFactory.PostSecureMessageThumbAndImageAttachmentResourceAsync(
                                Program.GetOcean(),
                                Program.GetOceanCache(),
                                Path.GetExtension(attachment.Path),
                                attachment.SecureMessageId.Value.ToString("B"),
                                attachment.Id.Value.ToString("B"),
                                attachment.ThumbnailData,
                                attachment.Data,
                                AddSecureMessageAttachmentResourceCallback);
                        }
                        else if (attachment.Data != null && attachment.Data.Length > 0)
                        {
                            Data.SecureMessage.DataFactory.PostSecureMessageAttachmentResourceAsync(
                                Program.GetOcean(),
                                attachment.SecureMessageId.Value.ToString("B"),
                                attachment.Id.Value.ToString("B"),
                                attachment.Data,
                                AddSecureMessageAttachmentResourceCallback);
                        }
                        else
                        {
                            // Skipping an attachment with no bytes calls this method again
                            // directly, so a run of such attachments is handled at once.
                            AttachmentUploadResult new_attachment_result = new AttachmentUploadResult
                            {
                                MessageId = saved_message_id,
                                AttachmentId = attachment.Id.Value,
                                Result = true
                            };
                            this.AddSecureMessageAttachmentResourceCallback(new OceanAsyncResult<AttachmentUploadResult>(new_attachment_result));
                        }
                    }
                    else
                    {
                        this.attachments_to_upload.Remove(saved_message_id);

                        FormattedString formatted_string = new FormattedString();
                        formatted_string.Spans.Add(new Span
                        {
                            Text = Resources.Strings.lbl_sent,
                            FontSize = 11,
                            TextColor = Color.Black
                        });

                        SecureMessageItem secure_message_item = this.Messages.Where(x => x.MessageId == saved_message_id).First();
                        secure_message_item.Status = formatted_string;
                        secure_message_item.IsSendingMessage = false;
                        secure_message_item.MessageNotSend = false;
                    }
                }
                else
                {
                    // The queue is kept as it is, so a retry starts from the attachment that
                    // failed.
                    FormattedString formatted_string = new FormattedString();
                    formatted_string.Spans.Add(new Span
                    {
                        Text = Resources.Strings.lbl_not_sent,
                        FontSize = 11,
                        TextColor = Color.Red,
                        FontAttributes = FontAttributes.Bold
                    });

                    SecureMessageItem secure_message_item = this.Messages.Where(x => x.MessageId == saved_message_id).First();
                    secure_message_item.Status = formatted_string;
                    secure_message_item.IsSendingMessage = false;
                    secure_message_item.MessageNotSend = true;
                }
            }
        }

        /// <summary>
        /// Turns a server message into a row. Only active attachments are kept. A message is
        /// incoming when it has no RecipientId. The sent time is converted to local time. Incoming
        /// rows are white with black text, outgoing rows use the accent colour with white text. It
        /// returns null when there is no text and no active attachment.
        /// </summary>
        private SecureMessageItem ProcessSecureMessage(global::MineVik.DataModel.SecureMessage.SecureMessage secure_message)
        {
            ObservableCollection<SecureMessageAttachmentItem> attachments = new ObservableCollection<SecureMessageAttachmentItem>();

            if (secure_message.Attachments != null && secure_message.Attachments.Count > 0)
            {
                foreach (SecureMessageAttachment attach in secure_message.Attachments)
                {
                    // A null IsActive counts as inactive.
                    if (attach.IsActive.HasValue && attach.IsActive.Value)
                    {
                        // The display path is the part after the first backslash of FileName, for
                        // example "folder\photo.jpg" gives "photo.jpg". IsLoading stays true until
                        // a thumbnail arrives.
                        SecureMessageAttachmentItem attachment = new SecureMessageAttachmentItem
                        {
                            Id = attach.Id,
                            SecureMessageId = secure_message.Id,
                            MimeTypeId = attach.MimeTypeId,
                            Path = attach.FileName.Split('\\')[1],
                            Extension = this.GetExtensionFromPath(attach.FileName),
                            IsLoading = true
                        };

                        if (attach.FileSize.HasValue)
                        {
                            attachment.FileSize = ConstructFilesizeStr(attach.FileSize.Value);
                        }

                        attachments.Add(attachment);
                    }
                }
            }

            // Empty messages are dropped, and callers skip null.
            if (attachments.Count > 0 || !string.IsNullOrEmpty(secure_message.Text))
            {
                SecureMessageItem secure_message_item = new SecureMessageItem
                {
                    MessageId = secure_message.Id,
                    Message = secure_message.Text,
                    IsIncoming = (secure_message.RecipientId == null),
                    Time = (secure_message.Sent.HasValue) ? secure_message.Sent.Value.ToLocalTime() : (DateTime?)null,
                    Status = Resources.Strings.lbl_sent,
                    IsSecureMessage = secure_message.IsSecureMessage.HasValue ? secure_message.IsSecureMessage.Value : false,
                    IsSendingMessage = false,
                    MessageNotSend = false,
                    Attachments = new ObservableCollection<SecureMessageAttachmentItem>(attachments),
                    AttachmentSelected = attachment_selected
                };

                // Colours are decided by direction alone. SendMessage sets the same outgoing
                // colours for rows it creates.
                secure_message_item.FrameColor = (secure_message_item.IsIncoming) ? "#FFFFFF" : Resources.Colors.aquarium_primary;
                secure_message_item.TextColor = (secure_message_item.IsIncoming) ? Color.Black : Color.White;

                return secure_message_item;
            }

            return null;
        }

        /// <summary>
        /// Fills the camera-roll strip only when it is empty, running the loader on a background
        /// task. Once loaded, later calls do nothing.
        /// </summary>
        public async void RefreshCameraRoll()
        {
			if (this.GalleryPreviewThumbnails.Count == 0)
			{
				await Task.Run(() =>
				{
					this.LoadPreviewThumbnails();
				});
			}
        }

        /// <summary>
        /// With storage permission, it adds each recent camera-roll image as an unselected
        /// thumbnail numbered "1". Only the file name is kept as the path, and PicturePicker
        /// matches picked images against that name.
        /// </summary>
        private async void LoadPreviewThumbnails()
        {
            if (await App.Current.CheckStoragePermission())
            {
                // The two float arguments and the square thumbnail size are passed to the picture
                // picker service as they are.
                foreach (DeviceImage item in DependencyService.Get<IPicturePicker>().GetRecentCameraRollAsync(
                    1f, 0.5f, this.thumbnail_dimen, this.thumbnail_dimen))
                {
                    this.GalleryPreviewThumbnails.Add(new GalleryPreviewItem()
                    {
                        Selected = false,
                        Number = "1",
                        Image = item.Data,
                        ThumbImage = item.ThumbnailData,
                        Path = Path.GetFileName(item.Path)
                    });
                }
            }
        }

		/// <summary>
		/// Lets the user pick a document when the draft is below MaxAttachmentCount. The browser is
		/// limited to attachable_extensions. Each returned file with data becomes an attachment,
		/// and image files get a downsampled thumbnail. The limit is checked once, before the
		/// browser opens.
		/// </summary>
		public async void DocumentPicker()
		{
			if ((this.rules.MaxAttachmentCount - this.NewMessage.Attachments.Count) > 0)
			{
				// The permission prompt and the browser run on the main thread.
				Device.BeginInvokeOnMainThread(async () =>
				{
					if (await App.Current.CheckStoragePermission())
					{
						List<DeviceMedia> items = await DependencyService.Get<IDocumentBrowser>().GetMediaFromGalleryAsync(this.attachable_extensions, 1);
                        if (items != null && items.Count > 0)
                        {
                            foreach (DeviceMedia item in items)
                            {
                                // An item with no data, or whose Path is "EXTRA", ends the loop
                                // and raises AttachmentLimitReached. Items added before it are
                                // kept.
                                if (item.Data != null && item.Data.Length > 0 && item.Path != "EXTRA")
                                {
                                    SecureMessageAttachmentItem attachment = new SecureMessageAttachmentItem
                                    {
                                        Id = Guid.NewGuid(),
                                        SecureMessageId = this.NewMessage.MessageId,
                                        MimeTypeId = GetMimeTypeFromFileName(item.Path),
                                        Data = item.Data,
                                        Path = item.Path,
                                        Extension = GetExtensionFromPath(item.Path),
                                        FileSize = ConstructFilesizeStr(item.Data.Length)
                                    };

                                    // Only supported image extensions get a thumbnail. Other
                                    // documents keep ThumbnailData null and are uploaded with the
                                    // data-only call.
                                    if (this.SupportedThumbFormat(attachment.Extension))
                                    {
                                        attachment.ThumbnailData = DependencyService.Get<IImageEditing>().DownSample(
                                        attachment.Data, this.thumbnail_dimen, this.thumbnail_dimen, 0.5f);
                                    }

                                    this.NewMessage.Attachments.Add(attachment);
                                }
                                else
                                {
                                    this.OnAttachmentLimitReached();
                                    break;
                                }
                            }
     
                            // The attachment prompt is set whenever the browser returned items,
                            // even if the loop stopped at the first one.
                            this.Placeholder = Resources.Strings.ph_text_message_v2;
                            this.HasNewAttachments = true;
                        }
                    }
				});
			}
			else
			{
				this.OnAttachmentLimitReached();
			}
		}

        /// <summary>
        /// Adds images from the system picker when the draft is below MaxAttachmentCount. A picked
        /// image that matches a camera-roll thumbnail by file name selects that thumbnail; any
        /// other image becomes a non-preview item unless its path is already in that list. Numbers
        /// are then reassigned.
        /// </summary>
        public void PicturePicker()
        {
            if ((this.rules.MaxAttachmentCount - this.NewMessage.Attachments.Count) > 0)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    List<DeviceImage> list = await DependencyService.Get<IPicturePicker>().GetImagesFromGalleryAsync(
                        1f, 0.5f, this.thumbnail_dimen, this.thumbnail_dimen);

                    if (list != null && list.Count > 0)
                    {
                        foreach (DeviceImage image in list)
                        {
                            // Matching uses only the file name, so two picked files with the same
                            // name map to one thumbnail.
                            GalleryPreviewItem item = this.GalleryPreviewThumbnails.Where(x => x.Path == Path.GetFileName(image.Path)).FirstOrDefault();

                            if (item != null)
                            {
                                int index = this.GalleryPreviewThumbnails.IndexOf(item);

                                if (!this.GalleryPreviewThumbnails[index].Selected)
                                {
                                    this.GalleryPreviewThumbnails[index].Selected = true;

                                    this.selected_preview_items.Add(this.GalleryPreviewThumbnails[index]);

                                    this.AddImageToMessage(this.GalleryPreviewThumbnails[index]);
                                }
                            }
                            else if (!this.selected_non_preview_items.Any(x => x.Path == image.Path))
                            {
                                // Unmatched images are kept in selected_non_preview_items, so
                                // DeleteNewAttachment can find them again.
                                GalleryPreviewItem non_preview_item = new GalleryPreviewItem
                                {
                                    Image = image.Data,
                                    ThumbImage = image.ThumbnailData,
                                    Path = Path.GetFileName(image.Path)
                                };
                                this.selected_non_preview_items.Add(non_preview_item);

                                this.AddImageToMessage(non_preview_item);
                            }
                        }

                        // Only camera-roll selections carry numbers. Non-preview items are not
                        // numbered.
                        for (int x = 0; x < this.selected_preview_items.Count; x++)
                        {
                            this.selected_preview_items[x].Number = (x + 1).ToString();
                        }
                    }
                });
            }
            else
            {
                this.OnAttachmentLimitReached();
            }
        }

        /// <summary>
        /// Adds a camera photo when the draft is below the attachment limit and camera permission
        /// is granted. The photo is attached like a picked image, not linked to any thumbnail.
        /// </summary>
        public void TakePicture()
        {
            if ((this.rules.MaxAttachmentCount - this.NewMessage.Attachments.Count) > 0)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (await App.Current.CheckCameraPermission())
                    {
                        DeviceImage device_image = await DependencyService.Get<Interfaces.ICamera>().TakePhotoAsync(
                            0.5f, 0.5f, thumbnail_dimen, thumbnail_dimen);

                        // A cancelled or empty capture adds nothing.
                        if (device_image != null && device_image.Data.Length != 0)
                        {
                            GalleryPreviewItem non_preview_item = new GalleryPreviewItem
                            {
                                Image = device_image.Data,
                                ThumbImage = device_image.ThumbnailData,
                                Path = DateTime.Now.ToString().Replace('/', '_') + ".JPG" // The timestamp name marks it as coming from the camera and keeps it unique
                            };

                            this.AddImageToMessage(non_preview_item);
                        }
                    }
                });
            }
            else
            {
                this.OnAttachmentLimitReached();
            }
        }

        /// <summary>
        /// True while an unread mark is queued or after the server confirmed it. The page can use
        /// this to choose between a mark-unread and a mark-read action.
        /// </summary>
        public bool IsMessageMarkedAsUnread(Guid message_id)
        {
            return (this.unread_message_ids.Contains(message_id) || this.messages_ids_cached_unread.Contains(message_id));
        }

        /// <summary>
        /// Queues an unread mark once and drops the message from the read queue and the read cache.
        /// Without that, the next read flush could undo it, and the later switch back to read could
        /// be skipped.
        /// </summary>
        public void AddMessageToUnreadList(Guid message_id)
        {
            if (!this.unread_message_ids.Contains(message_id) && !this.messages_ids_cached_unread.Contains(message_id))
            {
                this.unread_message_ids.Add(message_id);

                if (this.read_message_ids.Contains(message_id))
                {
                    this.read_message_ids.Remove(message_id);
                }

                // Removing it from the read cache lets RemoveMessageFromUnreadList queue a real
                // read mark later.
                if (this.messages_ids_cached_read.Contains(message_id))
                {
                    this.messages_ids_cached_read.Remove(message_id);
                }
            }
        }

        /// <summary>
        /// Reverses a local unread mark. The id leaves both unread lists and is always queued as
        /// read.
        /// </summary>
        public void RemoveMessageFromUnreadList(Guid message_id)
        {
            if (this.unread_message_ids.Contains(message_id))
            {
                this.unread_message_ids.Remove(message_id);
            }

            if (this.messages_ids_cached_unread.Contains(message_id))
            {
                this.messages_ids_cached_unread.Remove(message_id);
            }

            // A duplicate in the read queue is harmless, because the read timer skips ids already
            // in its DTO.
            this.read_message_ids.Add(message_id);
        }

        /// <summary>
        /// Read marks the server confirmed are added to the read cache, so ItemAppearing stops
        /// queuing them. Failed ones go back into the queue for the next 5000 ms flush.
        /// </summary>
        private void SecureMessagesReadCallback(IOceanAsyncResult<SecureMessageReadUnread> result)
        {
            if (result != null)
            {
                if (result.Result.Success)
                {
                    this.messages_ids_cached_read.AddRange(result.Result.MessageIds);
                }
                else
                {
                    // The ids come from the server's reply, and are queued again as they were
                    // returned.
                    this.read_message_ids.AddRange(result.Result.MessageIds);
                }
            }
        }

        /// <summary>
        /// The same as SecureMessagesReadCallback, for unread marks and their cache.
        /// </summary>
        private void SecureMessagesUnreadCallback(IOceanAsyncResult<SecureMessageReadUnread> result)
        {
            if (result != null)
            {
                if (result.Result.Success)
                {
                    this.messages_ids_cached_unread.AddRange(result.Result.MessageIds);
                }
                else
                {
                    this.unread_message_ids.AddRange(result.Result.MessageIds);
                }
            }
        }

        //================================================================================
        // Utility
        //================================================================================

        //this status is used to prevent multiple syncs attempting to add last item timestamp of whatever was loaded last
        public bool GettingLatestMessages()
        {
            // Also true while the thread is still loading, matching the guard in
            // GetRecentMessages.
            return this.getting_latest_messages || this.IsContentBusy;
        }

        /// <summary>
        /// A linear scan by id. Each incoming message costs one pass over the loaded thread.
        /// </summary>
        private bool MessageInThread(Guid message_id)
        {
            bool isInThread = false;

            foreach (SecureMessageItem message in this.Messages)
            {
                if (message.MessageId == message_id)
                {
                    isInThread = true;
                    break;
                }
            }

            return isInThread;
        }

        /// <summary>
        /// Formats a byte count with 1024-based units and no decimals. For example, 500 gives "500
        /// Bytes", 3000 gives "3 KB" (2.93 rounded), and 3,145,728 gives "3 MB".
        /// </summary>
        private string ConstructFilesizeStr(long bytes)
        {
			float kb = (float)bytes / (float)1024;
			float mb = kb / (float)1024;

			// Megabytes are checked first, so anything of 1 MB or more never shows in KB.
			if (mb >= 1)
            {
                return string.Format("{0:0} MB", mb);
            }
            if (kb >= 1)
            {
                return string.Format("{0:0} KB", kb);
            }
			
			return string.Format("{0:0} Bytes", bytes);
        }

        /// <summary>
        /// Decides preview support from the mime type id. A null or unknown id gives an empty
        /// extension and returns false. Only PNG, JPG, BMP, GIF and JPEG can be previewed.
        /// </summary>
        private bool SupportedAttachmentPreview(int? id)
        {
            bool is_supported = false;

            if (id == null)
            {
                return false;
            }

            string extension = GetExtensionOfMimeType(id);

            if (extension == "PNG" || extension == "JPG" || extension == "BMP" || extension == "GIF" || extension == "JPEG")
            {
                return true;
            }

            return is_supported;
        }

        /// <summary>
        /// Checks an extension without its dot, ignoring case, against the same five image types
        /// that SupportedAttachmentPreview allows.
        /// </summary>
        public bool SupportedThumbFormat(string ext)
        {
            ext = ext.ToUpper();

            if (ext == "PNG" || ext == "JPG" || ext == "BMP" || ext == "GIF" || ext == "JPEG")
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Looks up a mime type id and returns its extension in upper case with dots removed. For
        /// example, ".jpeg" gives "JPEG". An unknown id returns an empty string. mime_types must be
        /// loaded.
        /// </summary>
        public string GetExtensionOfMimeType(int? id)
        {
            string ext = string.Empty;

            MimeType mt = this.mime_types.FirstOrDefault(x => x.Id == id);

            if (mt != null)
            {
                ext = mt.Extension.Replace(".", String.Empty).ToUpper();
            }

            return ext;
        }

        /// <summary>
        /// Upper-cased extension of a path's file name with dots removed, the form
        /// SupportedThumbFormat expects.
        /// </summary>
        public string GetExtensionFromPath(string path)
        {
            return Path.GetExtension(Path.GetFileName(path)).Replace(".", String.Empty).ToUpper();
        }

        /// <summary>
        /// Finds the mime type id for a file name. It returns null when no mime type matches.
        /// </summary>
        public int? GetMimeTypeFromFileName(string filename)
        {
			string ext = Path.GetExtension(filename);
			string file_extension_without_dot = ext.Replace(".", "").ToUpper();

			// The file's extension is upper-cased and stripped of its dot, but the stored
			// Extension is compared as it is. For example, "photo.jpg" matches only a mime type
			// whose Extension is exactly "JPG".
			MimeType mt = this.mime_types.FirstOrDefault(x => x.Extension == file_extension_without_dot);
			return (mt == null) ? (int?)null : mt.Id;
        }

        /*
         * Property Binders
         */

        public ObservableCollection<GalleryPreviewItem> GalleryPreviewThumbnails //Repeated items
        {
            // Like the bindable properties below, the setter notifies only when the reference
            // changes. Adding or removing items notifies through the collection itself.
            get
            {
                return this.preview_items;
            }

            protected set
            {
                if (this.preview_items != value)
                {
                    this.preview_items = value;
                    OnPropertyChanged(nameof(GalleryPreviewThumbnails));
                }
            }
        }

        public string Placeholder
        {
            get => this.placeholder;
            protected set
            {
                if (this.placeholder != value)
                {
                    this.placeholder = value;
                    OnPropertyChanged(nameof(Placeholder));
                }
            }
        }

        /// <summary>
        /// Bound two-way to the text box. SendMessage reads it, and ResetChat and merged templates
        /// overwrite it.
        /// </summary>
        public string TextMessage
        {
            get => this.text_message;
            set
            {
                if (this.text_message != value)
                {
                    this.text_message = value;
                    OnPropertyChanged(nameof(TextMessage));
                }
            }
        }

        /// <summary>
        /// Rows are added to and removed from this one collection and it is never replaced, so the
        /// callbacks that look rows up by id always search the bound list.
        /// </summary>
        public ObservableCollection<SecureMessageItem> Messages
        {
            get
            {
                return this.messages;
            }

            protected set
            {
                if (this.messages != value)
                {
                    this.messages = value;
                    OnPropertyChanged(nameof(Messages));
                }
            }
        }

        public ObservableCollection<SecureMessageGroupEntityItem> GroupEntities
        {
            get
            {
                return this.group_entities;
            }

            protected set
            {
                if (this.group_entities != value)
                {
                    this.group_entities = value;
                    OnPropertyChanged(nameof(GroupEntities));
                }
            }
        }

        public ObservableCollection<SMSTemplate> SMSTemplates
        {
            get
            {
                return this.sms_templates;
            }

            protected set
            {
                if (this.sms_templates != value)
                {
                    this.sms_templates = value;
                    OnPropertyChanged(nameof(SMSTemplates));
                }
            }
        }

        public bool TemplateListVis
        {
            get => this.template_list_vis;
            protected set
            {
                if (this.template_list_vis != value)
                {
                    this.template_list_vis = value;
                    OnPropertyChanged(nameof(TemplateListVis));
                }
            }
        }

        public bool HasNewAttachments
        {
            get => this.has_new_attachments;
            protected set
            {
                if (this.has_new_attachments != value)
                {
                    this.has_new_attachments = value;
                    OnPropertyChanged(nameof(HasNewAttachments));
                }
            }
        }

        /// <summary>
        /// The constructor creates the draft once. ResetChat and SendMessage empty it rather than
        /// replace it.
        /// </summary>
        public SecureMessageItem NewMessage
        {
            get
            {
                return this.new_message;
            }

            protected set
            {
                if (this.new_message != value)
                {
                    this.new_message = value;
                    OnPropertyChanged(nameof(NewMessage));
                }
            }
        }

        public SecureMessageAttachmentItem NewMessageAttachment
        {
            get
            {
                return this.new_message_attachment;
            }

            protected set
            {
                if (this.new_message_attachment != value)
                {
                    this.new_message_attachment = value;
                    OnPropertyChanged(nameof(NewMessageAttachment));
                }
            }
        }

        /// <summary>
        /// One of the three carousel slots. Navigation reassigns images across them, as described
        /// at preview_image_current.
        /// </summary>
        public ImageSource PreviewImageOne
        {
            get => this.preview_image_one;
            set
            {
                if (this.preview_image_one != value)
                {
                    this.preview_image_one = value;
                    OnPropertyChanged(nameof(PreviewImageOne));
                }
            }
        }

        public ImageSource PreviewImageTwo
        {
            get => this.preview_image_two;
            set
            {
                if (this.preview_image_two != value)
                {
                    this.preview_image_two = value;
                    OnPropertyChanged(nameof(PreviewImageTwo));
                }
            }
        }

        public ImageSource PreviewImageThree
        {
            get => this.preview_image_three;
            set
            {
                if (this.preview_image_three != value)
                {
                    this.preview_image_three = value;
                    OnPropertyChanged(nameof(PreviewImageThree));
                }
            }
        }

        public string PreviewMessageOwner
        {
            get => this.preview_message_owner;
            set
            {
                if (this.preview_message_owner != value)
                {
                    this.preview_message_owner = value;
                    OnPropertyChanged(nameof(PreviewMessageOwner));
                }
            }
        }

        public string PreviewMessageDate
        {
            get => this.preview_message_date;
            set
            {
                if (this.preview_message_date != value)
                {
                    this.preview_message_date = value;
                    OnPropertyChanged(nameof(PreviewMessageDate));
                }
            }
        }

        public string GroupTitle
        {
            get => this.group_title;
            set
            {
                if (this.group_title != value)
                {
                    this.group_title = value;
                    OnPropertyChanged(nameof(GroupTitle));
                }
            }
        }

        public bool PreviewEnableSwiping
        {
            get => this.preview_enable_swiping;
            protected set
            {
                if (this.preview_enable_swiping != value)
                {
                    this.preview_enable_swiping = value;
                    OnPropertyChanged(nameof(PreviewEnableSwiping));
                }
            }
        }

        /// <summary>
        /// 1 or 0, set together with the current slot's image. See image_downloadable.
        /// </summary>
        public double ImageDownloadable
        {
            get => this.image_downloadable;
            protected set
            {
                if (this.image_downloadable != value)
                {
                    this.image_downloadable = value;
                    OnPropertyChanged(nameof(ImageDownloadable));
                }
            }
        }

        public bool PreviewImageOneLoading
        {
            get => this.preview_image_one_loading;
            protected set
            {
                if (this.preview_image_one_loading != value)
                {
                    this.preview_image_one_loading = value;
                    OnPropertyChanged(nameof(PreviewImageOneLoading));
                }
            }
        }

        public bool PreviewImageTwoLoading
        {
            get => this.preview_image_two_loading;
            protected set
            {
                if (this.preview_image_two_loading != value)
                {
                    this.preview_image_two_loading = value;
                    OnPropertyChanged(nameof(PreviewImageTwoLoading));
                }
            }
        }

        public bool PreviewImageThreeLoading
        {
            get => this.preview_image_three_loading;
            protected set
            {
                if (this.preview_image_three_loading != value)
                {
                    this.preview_image_three_loading = value;
                    OnPropertyChanged(nameof(PreviewImageThreeLoading));
                }
            }
        }

        /// <summary>
        /// Set true while the entity list reloads, and false by the entities callback for the
        /// current group.
        /// </summary>
        public bool ListRefreshing
        {
            set
            {
                if (this.list_refresh != value)
                {
                    this.list_refresh = value;
                    OnPropertyChanged(nameof(ListRefreshing));
                }
            }
            get
            {
                return this.list_refresh;
            }
        }

        public string EntityType
        {
            get => this.entity_type;
            protected set
            {
                if (this.entity_type != value)
                {
                    this.entity_type = value;
                    OnPropertyChanged(nameof(EntityType));
                }
            }
        }

        public string EntityName
        {
            set
            {
                if (this.entity_name != value)
                {
                    this.entity_name = value;
                    OnPropertyChanged(nameof(EntityName));
                }
            }
            get
            {
                return this.entity_name;
            }
        }

        public ObservableCollection<SelectableItem> EntityTypeItemSource
        {
            get
            {
                return this.entity_types;
            }

            protected set
            {
                if (this.entity_types != value)
                {
                    this.entity_types = value;
                    OnPropertyChanged(nameof(EntityTypeItemSource));
                }
            }
        }

        public bool HasMessages
        {
            get => this.has_messages;
            protected set
            {
                if (this.has_messages != value)
                {
                    this.has_messages = value;
                    OnPropertyChanged(nameof(HasMessages));
                }
            }
        }

        public bool PullEnabled
        {
            get => this.pull_enabled;
            protected set
            {
                if (this.pull_enabled != value)
                {
                    this.pull_enabled = value;
                    OnPropertyChanged(nameof(PullEnabled));
                }
            }
        }

        public bool GroupListVis
        {
            get => this.group_list_vis;
            protected set
            {
                if (this.group_list_vis != value)
                {
                    this.group_list_vis = value;
                    OnPropertyChanged(nameof(GroupListVis));
                }
            }
        }

        /// <summary>
        /// Switching between secure and SMS mode also updates the attachment indicator: it shows
        /// only in secure mode with draft attachments, because SMS sends ignore attachments.
        /// </summary>
        public bool SecureMessagingMode
        {
            get => this.secure_message_mode;
            set
            {
                if (this.secure_message_mode != value)
                {
                    this.secure_message_mode = value;

                    // SecureMessageModeUpdated is raised before HasNewAttachments and the property
                    // itself notify.
                    this.OnSecureMessageModeUpdated();

                    this.HasNewAttachments = false;

                    if (this.secure_message_mode && this.NewMessage.Attachments.Count > 0)
                    {
                        this.HasNewAttachments = true;
                    }

                    OnPropertyChanged(nameof(SecureMessagingMode));
                }
            }
        }

        /// <summary>
        /// Set from a thread-pool work item after the first page of messages loads.
        /// SelectedGroupEntity resets it to null.
        /// </summary>
        public byte[] EntityThumbImage
        {
            get
            {
                return this.entity_thumb_image;
            }

            set
            {
                if (this.entity_thumb_image != value)
                {
                    this.entity_thumb_image = value;
                    OnPropertyChanged(nameof(EntityThumbImage));
                }
            }
        }

        public bool PatientStatusVis
        {
            get
            {
                return this.pat_status_vis;
            }

            set
            {
                if (this.pat_status_vis != value)
                {
                    this.pat_status_vis = value;
                    OnPropertyChanged(nameof(PatientStatusVis));
                }
            }
        }

        public string PatientStatusLabel
        {
            get
            {
                return this.pat_status_label;
            }

            set
            {
                if (this.pat_status_label != value)
                {
                    this.pat_status_label = value;
                    OnPropertyChanged(nameof(PatientStatusLabel));
                }
            }
        }

        /// <summary>
        /// Holds the dropdown label. SelectedTemplate compares it with the upper-cased self label
        /// to choose where the template is merged.
        /// </summary>
        public string PatientDDSelection
        {
            get
            {
                return this.pat_dd_selection;
            }

            set
            {
                if (this.pat_dd_selection != value)
                {
                    this.pat_dd_selection = value;
                    OnPropertyChanged(nameof(PatientDDSelection));
                }
            }
        }

        public Color PatientStatusTextColor
        {
            get
            {
                return this.pat_status_txt_color;
            }
            set
            {
                if (this.pat_status_txt_color != value)
                {
                    this.pat_status_txt_color = value;
                    OnPropertyChanged(nameof(PatientStatusTextColor));
                }
            }
        }
        public Color PatientStatusBGColor
        {
            get
            {
                return this.pat_status_bg_color;
            }
            set
            {
                if (this.pat_status_bg_color != value)
                {
                    this.pat_status_bg_color = value;
                    OnPropertyChanged(nameof(PatientStatusBGColor));
                }
            }
        }

        public Color PatientSpecialtyTextColor
        {
            get
            {
                return this.pat_spec_txt_color;
            }
            set
            {
                if (this.pat_spec_txt_color != value)
                {
                    this.pat_spec_txt_color = value;
                    OnPropertyChanged(nameof(PatientSpecialtyTextColor));
                }
            }
        }
        public Color PatientSpecialtyBGColor
        {
            get
            {
                return this.pat_spec_bg_color;
            }
            set
            {
                if (this.pat_spec_bg_color != value)
                {
                    this.pat_spec_bg_color = value;
                    OnPropertyChanged(nameof(PatientSpecialtyBGColor));
                }
            }
        }

        public string AgeLabel
        {
            get => age_label;
            set
            {
                if (age_label != value)
                {
                    age_label = value;
                    OnPropertyChanged(nameof(AgeLabel));
                }
            }
        }

        public string ProviderLabel
        {
            get => provider_label;
            set
            {
                if (provider_label != value)
                {
                    provider_label = value;
                    OnPropertyChanged(nameof(ProviderLabel));
                }
            }
        }

        public string LocationLabel
        {
            get => location_label;
            set
            {
                if (location_label != value)
                {
                    location_label = value;
                    OnPropertyChanged(nameof(LocationLabel));
                }
            }
        }

        public string NextAppointmentLabel
        {
            get => next_appointment_label;
            set
            {
                if (next_appointment_label != value)
                {
                    next_appointment_label = value;
                    OnPropertyChanged(nameof(NextAppointmentLabel));
                }
            }
        }

        public string PhoneSelection
        {
            get
            {
                return this.phone_selection;
            }

            set
            {
                if (this.phone_selection != value)
                {
                    this.phone_selection = value;
                    OnPropertyChanged(nameof(PhoneSelection));
                }
            }
        }

        public string RecallLabel
        {
            get
            {
                return this.recall_label;
            }

            set
            {
                if (this.recall_label != value)
                {
                    this.recall_label = value;
                    OnPropertyChanged(nameof(RecallLabel));
                }
            }
        }

        /// <summary>
        /// Whether thread info allowed secure messaging. GetEntityThreadInfoCallback reads it to
        /// decide if a thread with no phone numbers can still be used.
        /// </summary>
        public bool IsSecureEnabled
        {
            get
            {
                return this.is_secure_enabled;
            }
            set
            {
                if (this.is_secure_enabled != value)
                {
                    this.is_secure_enabled = value;
                    OnPropertyChanged(nameof(IsSecureEnabled));
                }
            }
        }

        /// <summary>
        /// Cleared and refilled by GetEntityThreadInfoCallback. Each item's Id is a phone id in "B"
        /// format.
        /// </summary>
        public ObservableCollection<SelectableIdSubTitleItem> PhoneNumbers
        {
            get
            {
                return this.phone_numbers;
            }

            protected set
            {
                if (this.phone_numbers != value)
                {
                    this.phone_numbers = value;
                    OnPropertyChanged(nameof(PhoneNumbers));
                }
            }
        }

        public ObservableCollection<SelectableIdTextColorItem> SpecialtyEntities
        {
            get
            {
                return this.spec_entities;
            }

            protected set
            {
                if (this.spec_entities != value)
                {
                    this.spec_entities = value;
                    OnPropertyChanged(nameof(SpecialtyEntities));
                }
            }
        }

        public bool ShowAdditionalInfo
        {
            get => this.show_additional_info;
            protected set
            {
                if (this.show_additional_info != value)
                {
                    this.show_additional_info = value;
                    OnPropertyChanged(nameof(ShowAdditionalInfo));
                }
            }
        }
        
        /// <summary>
        /// Set only when thread info lists phone numbers. It is true for two or more.
        /// </summary>
        public bool MoreThanOnePNumber
        {
            get
            {
                return this.more_than_one_pnumber;
            }

            set
            {
                if (this.more_than_one_pnumber != value)
                {
                    this.more_than_one_pnumber = value;
                    OnPropertyChanged(nameof(MoreThanOnePNumber));
                }
            }
        }

        /*
         * Event callers
         */

        private void OnAttachmentLimitReached()
        {
            // Like the other raisers below, it invokes the event only when it has subscribers, so
            // nothing happens if the page has not attached a handler.
            if (this.AttachmentLimitReached != null)
            {
                this.AttachmentLimitReached(this, EventArgs.Empty);
            }
        }

        private void OnShowPreviewPage()
        {
            if (this.ShowPreviewPage != null)
            {
                this.ShowPreviewPage(this, EventArgs.Empty);
            }
        }

        private void OnScrollToItem(SecureMessageItem item)
        {
            if (this.ScrollToItem != null)
            {
                this.ScrollToItem(this, new ContentEventArgs { Content = item });
            }
        }

        private void OnShowDownloadConfirmation(SecureMessageAttachmentItem attachment)
        {
            if (this.ShowDownloadConfirmation != null)
            {
                this.ShowDownloadConfirmation(this, new ContentEventArgs { Content = attachment });
            }
        }

        /// <summary>
        /// The group list is passed as the event's Content, so the page reads the groups from it.
        /// </summary>
        private void OnRefreshGroups(List<SecureMessageGroup> groups)
        {
            if (this.RefreshGroups != null)
            {
                this.RefreshGroups(this, new ContentEventArgs { Content = groups });
            }
        }

        private void OnDoneGettingLatestMessages()
        {
            if (this.DoneGettingLatestMessages != null)
            {
                this.DoneGettingLatestMessages(this, EventArgs.Empty);
            }
        }

        private void OnSecureMessageModeUpdated()
        {
            if (this.SecureMessageModeUpdated != null)
            {
                this.SecureMessageModeUpdated(this, EventArgs.Empty);
            }
        }

        private void OnFinishedLoadingTemplate()
        {
            if (this.FinishedLoadingTemplate != null)
            {
                this.FinishedLoadingTemplate(this, EventArgs.Empty);
            }
        }

        private void OnMessagingNotPossible()
        {
            if (this.MessagingNotPossible != null)
            {
                this.MessagingNotPossible(this, EventArgs.Empty);
            }
        }
    }
}
