/*
 * Lets the user browse an entity's remote document folders, preview a downloaded file, and sign
 * PDFs that contain signature tokens. Browsing runs SetupDirectory, then the asynchronous
 * DataFactory load, then DocumentsLoaded. DocumentsLoaded replaces ItemsSource and raises
 * AddBreadCrumb for the folder just entered. DownloadFile hands the local copy to
 * DownloadFileCallback, which branches on the file extension. A tokenised PDF gets a covered copy,
 * a "_pending.pdf" working file and fresh signature state from ResetPageVars. After that,
 * SetSignMode or SignModeChanged must run so that RequiredSignatureIndexs is filled. Navigation,
 * saving and submitting all index the parallel all_required_signatures and pending_sig_list
 * through RequiredSignatureIndexs[nav_required_sig_index].
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xamarin.Forms;

using MineVik.DataModel.Documents;
using MineVik.DataModel.Core;
using MineVik.DataModel.Core.Documents;
using MineVik.Data.Core.Ocean;
using MineVik.Data.Documents;

using MineVik.Utility;
using MineVik.Utility.IO;
using MineVik.MobileShared;
using MineVik.MobileShared.Interfaces;
using Acr.XamForms.SignaturePad;

using File = MineVik.Utility.IO.File;
using Path = MineVik.Utility.IO.Path;


namespace MineVik.MineVik.ViewModels
{
    //**********************************
    //
    //**********************************
    public class DocumentsViewModel : BaseViewModel
    {
        #region Member Variables
        /// <summary>
        /// Backs HasDocuments; the entity constructor starts it at true, so the view treats the
        /// folder as non-empty until a load reports otherwise.
        /// </summary>
        private bool _has_docs;
        /// <summary>
        /// Listing of the current folder; DocumentsLoaded swaps in the result list as a whole.
        /// </summary>
        private List<IDocumentItem> items_source = new List<IDocumentItem>();
        private List<DocumentItem2> items_source2 = new List<DocumentItem2>();
        /// <summary>
        /// Folder whose Path is sent to the loader and used for breadcrumbs; CurrentPath reads it,
        /// and SubmitSignedPDF builds directory upload paths from it.
        /// </summary>
        private IDocumentItem _current_dir;
        private string _entity_id;
        private enumEntityType _type;
        /// <summary>
        /// Synthetic top-level folder with type "D" and an empty Path, so the first load asks for
        /// the entity's root listing.
        /// </summary>
        private DocumentItem _Root;
        /// <summary>
        /// Signature slots found in original_pdf; position i here describes the same slot as
        /// position i in pending_sig_list.
        /// </summary>
        private List<RequiredSignature> all_required_signatures;
        private ImageSource mode_icon;
        private string mode_selection;
        private double sign_btn_opacity;
        /// <summary>
        /// Latest rendered working copy, always produced from original_pdf plus the completed slots
        /// rather than from the previous render.
        /// </summary>
        private MemoryStream pending_pdf;
        /// <summary>
        /// Token-covered PDF that every render starts from, so earlier overlays and highlights
        /// never pile up across re-renders.
        /// </summary>
        private MemoryStream original_pdf;
        private bool can_share_doc;
        private bool pdf_needs_signature;
        private bool show_choose_btn;
        private bool show_download_layout;
        private bool show_message_layout;
        private bool can_share;
        private string file_message;
        /// <summary>
        /// Local path of the downloaded PDF; for tokenised PDFs the file at this path is
        /// overwritten with the covered bytes.
        /// </summary>
        private string original_pdf_fpath;
        /// <summary>
        /// Sibling file named after the original with "_pending.pdf" appended; each render is
        /// written here and then shown to the view.
        /// </summary>
        private string pending_file_path;
        private ImageSource image;
        /// <summary>
        /// Position within RequiredSignatureIndexs, not within all_required_signatures; the slot is
        /// found in two steps through RequiredSignatureIndexs[nav_required_sig_index].
        /// </summary>
        private int nav_required_sig_index;
        private string signer_name;
        private double next_btn_vis;
        private double prev_btn_vis;
        private string sig_pad_caption_text;
        /// <summary>
        /// One entry per required signature; an entry counts as signed only when both Image and
        /// DrawPoints are non-null, and every render, PDFEdited and the navigation search all use
        /// that rule.
        /// </summary>
        private SignatureData[] pending_sig_list;
        /// <summary>
        /// Metadata of the file being viewed, captured before the download request so that
        /// SubmitSignedPDF can later build the signed name and pick the upload route; set to null
        /// when a download yields no path.
        /// </summary>
        private DocumentItem2 current_document;
        #endregion


        #region Properties
        public event EventHandler<ContentEventArgs> AddBreadCrumb;
        public event EventHandler<ContentEventArgs> FileDownloaded;
        public event EventHandler<EventArgs> FileUploaded;
        public event EventHandler<EventArgs> FileUploadFailed;
        public event EventHandler<EventArgs> SharingMedia;
        public event EventHandler<EventArgs> UpdateSigPad;

        public List<IDocumentItem> ItemsSource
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

        public bool HasDocuments
        {
            get { return _has_docs; }
            protected set
            {
                if (_has_docs != value)
                {
                    _has_docs = value;
                    OnPropertyChanged("HasDocuments");
                }
            }
        }

        public System.Windows.Input.ICommand BrowseDirectoryCommand { get; protected set; }

        /// <summary>
        /// Path of the folder being shown; the root gives an empty string.
        /// </summary>
        public string CurrentPath
        {
            get { return _current_dir.Path; }
        }
        /// <summary>
        /// Positions in all_required_signatures that the current sign mode exposes, in ascending
        /// order; UpdateRequiredSignatures rebuilds it on each mode change.
        /// </summary>
        public List<int> RequiredSignatureIndexs { get; private set; }
        /// <summary>
        /// Set by OnFileDownloaded to whatever path was last sent to the view, and set directly for
        /// previewed images.
        /// </summary>
        public string DocumentFilePath { get; private set; }
        /// <summary>
        /// Holds a PDFSignMode value as an int; only Staff is tested, and every other value behaves
        /// as the patient/review mode.
        /// </summary>
        public int SignMode { get; protected set; }
        public PDFInfo PDFInfo { get; protected set; }

        public bool CanShareDocument
        {
            get
            {
                return can_share_doc;
            }
            set
            {
                if (can_share_doc != value)
                {
                    can_share_doc = value;
                    OnPropertyChanged("CanShareDocument");
                }
            }
        }

        public string FileMessage
        {
            get
            {
                return file_message;
            }
            set
            {
                if (file_message != value)
                {
                    file_message = value;
                    OnPropertyChanged("FileMessage");
                }
            }
        }

        public bool PDFNeedsSignature
        {
            get { return pdf_needs_signature; }
            set
            {
                if (pdf_needs_signature != value)
                {
                    pdf_needs_signature = value;
                    OnPropertyChanged("PDFNeedsSignature");
                }
            }
        }

        public bool ShowDownloadLayout
        {
            get { return show_download_layout; }
            set
            {
                if (show_download_layout != value)
                {
                    show_download_layout = value;
                    OnPropertyChanged("ShowDownloadLayout");
                }
            }
        }

        public bool ShowMessageLayout
        {
            get { return show_message_layout; }
            protected set
            {
                if (show_message_layout != value)
                {
                    show_message_layout = value;
                    OnPropertyChanged("ShowMessageLayout");
                }
            }
        }

        public bool ShowChooseBtn
        {
            get { return show_choose_btn; }
            set
            {
                if (show_choose_btn != value)
                {
                    show_choose_btn = value;
                    OnPropertyChanged("ShowChooseBtn");
                }
            }
        }

        public bool CanShare
        {
            get { return can_share; }
            protected set
            {
                if (can_share != value)
                {
                    can_share = value;
                    OnPropertyChanged("CanShare");
                }
            }
        }

        public ImageSource Image
        {
            get { return image; }
            set
            {
                if (image != value)
                {
                    image = value;
                    OnPropertyChanged("Image");
                }
            }
        }

        public ImageSource ModeIcon
        {
            get { return mode_icon; }
            set
            {
                if (mode_icon != value)
                {
                    mode_icon = value;
                    OnPropertyChanged("ModeIcon");
                }
            }
        }

        public string ModeSelection
        {
            get { return mode_selection; }
            set
            {
                if (mode_selection != value)
                {
                    mode_selection = value;
                    OnPropertyChanged("ModeSelection");
                }
            }
        }

        public string SigPadCaptionText
        {
            get { return sig_pad_caption_text; }
            set
            {
                if (sig_pad_caption_text != value)
                {
                    sig_pad_caption_text = value;
                    OnPropertyChanged("SigPadCaptionText");
                }
            }
        }

        /// <summary>
        /// Pad stroke data owned by the view; ResetPageVars clears and nulls it whenever signature
        /// state is rebuilt.
        /// </summary>
        public List<List<DrawPoint>> DrawPoints { get; set; }

        public string SignerName
        {
            get { return signer_name; }
            set
            {
                if (signer_name != value)
                {
                    signer_name = value;
                    OnPropertyChanged("SignerName");
                }
            }
        }
        /// <summary>
        /// Used as an opacity of 0 or 1 rather than a bool; UpdateNavBtns sets it, as it does
        /// NextBtnVis.
        /// </summary>
        public double PrevBtnVis
        {
            get { return prev_btn_vis; }
            protected set
            {
                if (prev_btn_vis != value)
                {
                    prev_btn_vis = value;
                    OnPropertyChanged("PrevBtnVis");
                }
            }
        }
        public double NextBtnVis
        {
            get { return next_btn_vis; }
            protected set
            {
                if (next_btn_vis != value)
                {
                    next_btn_vis = value;
                    OnPropertyChanged("NextBtnVis");
                }
            }
        }

        /// <summary>
        /// 1 when the opened PDF has any required signatures, otherwise 0; DownloadFileCallback
        /// zeroes it before it inspects each file.
        /// </summary>
        public double SignBtnOpacity
        {
            get { return sign_btn_opacity; }
            set
            {
                if (sign_btn_opacity != value)
                {
                    sign_btn_opacity = value;
                    OnPropertyChanged("SignBtnOpacity");
                }
            }
        }

        #endregion


		#region Constructor(s)
        public DocumentsViewModel()
        {

        }

        /// <summary>
        /// Prepares the root folder and shows the loading indicator but starts no request; a later
        /// RefreshDirectory or BrowseDirectoryCommand call does the first load, and DocumentsLoaded
        /// clears the indicator.
        /// </summary>
        public DocumentsViewModel(string entity_id, enumEntityType type)
        {
            _Root = new DocumentItem
            {
                EntityID = entity_id,
                EntityType = type,
                Type = "D",
                Name = Resources.Strings.doc_root,
                Path = ""
            };

            _entity_id = entity_id;
            _type = type;
            // Assigned to the field rather than the property, so no change notification fires
            // during construction.
            _has_docs = true;

            this.RequiredSignatureIndexs = new List<int>();
            // Directory uploads are offered only when the app reports the UploadingDocuments
            // feature.
            this.CanShare = Program.FeatureSupported(enumAppFeature.UploadingDocuments);

            this.BrowseDirectoryCommand = new Command<IDocumentItem>(file =>
            {
                SetupDirectory(file);
            });
      
            // Starting at the root means RefreshDirectory called right after construction loads
            // the top level.
            _current_dir = _Root;

            IsContentBusy = true;
            ContentIndicatorMessage = Resources.Strings.ai_loading;
        }
        #endregion


		#region Method(s)
        /// <summary>
        /// Records the target folder before the request because DocumentsLoaded reads _current_dir
        /// to raise the breadcrumb for it.
        /// </summary>
        private void SetupDirectory(IDocumentItem file)
        {
            _current_dir = file;

            IsContentBusy = true;
            ContentIndicatorMessage = Resources.Strings.ai_loading;


            DataFactory.GetDocumentItemsAsync(Program.GetOcean(), _entity_id, _type, _current_dir.Path, DocumentsLoaded);

        }

        /// <summary>
        /// Runs when the asynchronous listing completes; the busy indicator is cleared whether or
        /// not a result arrived, and exceptions go to the shared handler.
        /// </summary>
        private void DocumentsLoaded(IOceanAsyncResult<List<IDocumentItem>> ar)
        {
            try
            {
                // Empties the old list in place first, so a null result leaves an empty listing;
                // in that case HasDocuments keeps its previous value and no breadcrumb is raised.
                ItemsSource.Clear();

                if (ar != null && ar.Result != null)
                {
                    ItemsSource = ar.Result;
                    // The empty check runs on the new list, so an empty folder sets HasDocuments
                    // to false and a breadcrumb is still added for it.
                    HasDocuments = ItemsSource.Any();

                    OnAddBreadCrumb(_current_dir);
                }

                IsContentBusy = false;
            }

            catch (global::System.Exception ex) { ExceptionHandler.HandleException(ex, true); }
        }

        /// <summary>
        /// Only items of type "F" are fetched; folders or other types go straight to the error
        /// message layout without a request.
        /// </summary>
        public void DownloadFile(IDocumentItem file)
        {
            if (file.Type == "F")
            {
                //save for posting signed pdf
                current_document = new DocumentItem2
                {
                    FileSize = file.FileSize,
                    Filename = file.Name,
                    Extension = Path.GetExtension(file.Name),
                    WebPath = file.Path,
                    DocumentShareID = file.DocumentShareID
                };

                // The cache argument lets the data layer reuse a local copy; the callback receives
                // the local file path, or an empty result on failure.
                DataFactory.GetDocumentItemFileAsync(Program.GetOcean(), file, Program.GetOceanCache(), DownloadFileCallback, null);
            }
            else
            {
                ShowDownloadLayout = false;
                ShowMessageLayout = true;
                ShowChooseBtn = false;

                FileMessage = Resources.Strings.documents_error_downloading;
            }
        }

        /// <summary>
        /// Turns a local path into UI state. Example: "/cache/form.pdf" gives ".PDF" and follows
        /// the PDF branch; ".gif" and ".txt" are shown directly; PNG, JPG, BMP and JPEG become an
        /// in-memory image; anything else shows the open-with message.
        /// </summary>
        private void DownloadFileCallback(IOceanAsyncResult<string> result)
        {
            try
            {
                string path = result.Result;
                // Hides the sign button until ResetPageVars decides whether this document has
                // required signatures.
                SignBtnOpacity = 0;

                if (string.IsNullOrEmpty(path))
                {
                    this.current_document = null;
                    ShowDownloadLayout = false;
                    ShowMessageLayout = true;
                    ShowChooseBtn = false;

                    FileMessage = Resources.Strings.documents_error_downloading;
                }
                else
                {
                    string ext = global::MineVik.Utility.IO.Path.GetExtension(path).ToUpper();


                    if (ext == ".PDF")
                    {
                        this.original_pdf_fpath = path;

                        var pdf_utility = DependencyService.Get<IPDFUtility>();
                        // The file is read from disk twice, once for the token check and once for
                        // covering, so each call gets its own fresh stream.
                        if (pdf_utility.HasTokens(new MemoryStream(File.ReadAllBytes(this.original_pdf_fpath))))
                        {
                            this.original_pdf = pdf_utility.CoverSignatureTokens(new MemoryStream(File.ReadAllBytes(this.original_pdf_fpath)));
                            // Replaces the downloaded file on disk with the covered bytes, so the
                            // original path no longer holds the raw tokens.
                            File.WriteAllBytes(this.original_pdf_fpath, this.original_pdf.ToArray());

                            //Create pending file here
                            var dir = path.Substring(0, path.Length - Path.GetFileName(path).Length); //directory
                            // Example: path "/cache/form.pdf" gives dir "/cache/" and a pending
                            // path of "/cache/form_pending.pdf".
                            this.pending_file_path = dir + global::MineVik.Utility.IO.Path.GetFileNameWithoutExtension(this.original_pdf_fpath) + "_pending.pdf";
                            File.WriteAllBytes(this.pending_file_path, this.original_pdf.ToArray());
                            this.pending_pdf = new MemoryStream(File.ReadAllBytes(this.pending_file_path));

                            // Must follow the assignment of original_pdf above, because
                            // ResetPageVars reads the signature slots from it.
                            ResetPageVars();

                            OnFileDownloaded(this.pending_file_path);
                        }
                        else
                        {
                            // PDFs without tokens are shown as downloaded; signature state is not
                            // rebuilt, and SignBtnOpacity stays at the 0 set above.
                            OnFileDownloaded(this.original_pdf_fpath);
                        }

                        CanShareDocument = true;
                    }
                    else if(ext == ".GIF" || ext == ".TXT")
                    {
                         CanShareDocument = true;
                        OnFileDownloaded(path);
                    }
                    else
                    {
                        if (SupportedImageFormat(ext))
                        {
                            byte[] image_data = File.ReadAllBytes(path);
                            this.DocumentFilePath = path;

                            // The byte array is captured once and each stream request builds a new
                            // MemoryStream over it, so the image source can be reopened without
                            // touching the file again.
                            this.Image = ImageSource.FromStream(() => { return new MemoryStream(image_data); });
                        }
                        else
                        {
                            // Unsupported types show a message with the choose button, and the
                            // path is still raised so the view can hand the file to another
                            // program.
                            ShowMessageLayout = true;
                            ShowChooseBtn = true;

                            FileMessage = Resources.Strings.documents_droid_open_prog;

                            OnFileDownloaded(path);
                        }

                        CanShareDocument = true;
                        PDFNeedsSignature = false;
                        SignBtnOpacity = 0;
                    }

                    // Runs for every non-empty path, whichever branch was taken.
                    ShowDownloadLayout = false;
                }
            }
            catch (global::System.Exception ex) { ExceptionHandler.HandleException(ex, true); }
        }
            

        /// <summary>
        /// Builds the final PDF without a highlight from original_pdf and all completed slots,
        /// writes it to the pending file, reads the bytes back and uploads them. Requires a
        /// tokenised PDF to have been opened so that original_pdf, pending_file_path and
        /// current_document are set.
        /// </summary>
        public void SubmitSignedPDF()
        {
            List<Signature> signatures = new List<Signature>();

            //Convert Sig pad images to Signatures
            for (int i = 0; i < this.pending_sig_list.Length; i++)
            {
                // Slot i is used to index both lists, which relies on pending_sig_list having been
                // sized from all_required_signatures in ResetPageVars.
                if (pending_sig_list[i].Image != null && pending_sig_list[i].DrawPoints != null)
                {
                    signatures.Add(new Signature
                    {
                        SignatureData = pending_sig_list[i].Image,
                        Page = this.all_required_signatures[i].Page,
                        Index = this.all_required_signatures[i].Index,
                        GlobalIndex = this.all_required_signatures[i].GlobalIndex,
                        SignerRole = this.all_required_signatures[i].SignerRole,
                        SignatureType = this.all_required_signatures[i].SignatureType
                    });
                }
            }

            // The stamp date is Program.DateNow plus the device's current time of day, and it is
            // formatted with the app locale's short date pattern.
            this.pending_pdf = DependencyService.Get<IPDFUtility>().GetSignedPDF(this.original_pdf, signatures, Program.DateNow.Add(DateTime.Now.TimeOfDay), App.Locale.DateTimeFormat.ShortDatePattern);
            File.WriteAllBytes(this.pending_file_path, this.pending_pdf.ToArray());
        

            //upload
            byte[] pdf_signed = File.ReadAllBytes(this.pending_file_path);
            // Rebuilds signature state from original_pdf, so every slot is empty again once the
            // upload starts.
            ResetPageVars();

            this.IsContentBusy = true;
            ContentIndicatorMessage = Resources.Strings.act_ind_submitting_document;

            // Example: Filename "intake.pdf" gives "intake_Signed.pdf".
            string file_name = global::MineVik.Utility.IO.Path.GetFileNameWithoutExtension(this.current_document.Filename) + "_Signed" + global::MineVik.Utility.IO.Path.GetExtension(this.current_document.Filename);
            
            // A shared document is uploaded against its share ID; otherwise the file goes into the
            // entity's folder tree.
            if (!string.IsNullOrEmpty(this.current_document.DocumentShareID))
            {
                DataFactory.UploadEntityDocumentAsync(Program.GetOcean(), _entity_id, file_name, this.current_document.DocumentShareID, false, pdf_signed, UploadSignedDocumentCallback);
            }
            else
            {
                // "PAT" stays in place for any entity type other than BillingParty or Doctor.
                string table = "PAT";

                if (_type == enumEntityType.BillingParty)
                {
                    table = "BP";
                }
                else if (_type == enumEntityType.Doctor)
                {
                    table = "DOC";
                }

                // Example: CurrentPath "Forms" gives "Forms\intake_Signed.pdf"; at the root it
                // gives "\intake_Signed.pdf".
                string file_path = this.CurrentPath + "\\" + System.IO.Path.GetFileName(file_name);
                // Guid.Parse throws FormatException if the entity id is not a GUID; format "B"
                // produces the braced form, such as "{xxxxxxxx-...}".
                DataFactory.UploadDocumentFileAsync(Program.GetOcean(), System.Guid.Parse(_entity_id).ToString("B"), table, file_path, false, pdf_signed, UploadSignedDocumentCallback);
            }
        }

        /// <summary>
        /// Counts as success only when the response object exists and its Result flag is true; the
        /// busy indicator is cleared on both outcomes.
        /// </summary>
        private void UploadSignedDocumentCallback(IOceanAsyncResult<DataModel.RequestResponse> ar)
        {
            if (ar != null && ar.Result != null && ar.Result.Result)
            {
                OnFileUploaded();
                this.IsContentBusy = false;
            }
            else
            {
                OnFileUploadFailed();
                this.IsContentBusy = false;
            }
        }
            

        /// <summary>
        /// Stores the pad result in the current visible slot, then re-renders with that slot
        /// highlighted and turns off sharing until the flow resets it. Draw points are stored even
        /// when the image is null, and such a slot still counts as unsigned.
        /// </summary>
        public void SaveSignatureToPendingPDF(Stream signature_image, List<DrawPoint> draw_points)
        {
            if (signature_image != null)
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    signature_image.CopyTo(ms);

                    byte[] canvas = DependencyService.Get<IImageEditing>().CreateCanvas(600,250,255,255,255);
                    // The pad image is composited onto a freshly created canvas at offset 0,0
                    // before storing, so every slot holds an image built on the same canvas.
                    byte[] sig = DependencyService.Get<IImageEditing>().Composite(canvas, ms.ToArray(), 0, 0);

                    // Example: RequiredSignatureIndexs [0,2,3] with nav_required_sig_index 1
                    // writes to slot 2.
                    pending_sig_list[this.RequiredSignatureIndexs[nav_required_sig_index]].Image = sig;
                }
            }
            else
            {
                pending_sig_list[this.RequiredSignatureIndexs[nav_required_sig_index]].Image = null;
            }

            pending_sig_list[this.RequiredSignatureIndexs[nav_required_sig_index]].DrawPoints = draw_points;

            this.SignAndHighlightSignature();
            CanShareDocument = false;
        }
            

        /// <summary>
        /// Renders every completed slot and highlights the current visible one, writes the result
        /// to the pending file and raises FileDownloaded so the view reloads it. Needs
        /// RequiredSignatureIndexs to be non-empty and the nav index to be in range.
        /// </summary>
        public void SignAndHighlightSignature()
        {
            List<Signature> signatures = new List<Signature>();

            //Convert Sig pad images to Signatures
            RequiredSignature currentSig = this.all_required_signatures[(this.RequiredSignatureIndexs[this.nav_required_sig_index])];
            List<RequiredSignature> sigs = new List<RequiredSignature>();
            sigs.Add(currentSig);

            for (int i = 0; i < this.pending_sig_list.Length; i++)
            {
                if (pending_sig_list[i].Image != null && pending_sig_list[i].DrawPoints != null)
                {
                    signatures.Add(new Signature
                        {
                        SignatureData = pending_sig_list[i].Image,
                        Page = this.all_required_signatures[i].Page,
                        Index = this.all_required_signatures[i].Index,
                        GlobalIndex = this.all_required_signatures[i].GlobalIndex,
                        SignerRole = this.all_required_signatures[i].SignerRole,
                        SignatureType = this.all_required_signatures[i].SignatureType
                        }
                    );
                }
            }

            this.pending_pdf = DependencyService.Get<IPDFUtility>().SignAndHighlightPDF((this.original_pdf), signatures, Program.DateNow.Add(DateTime.Now.TimeOfDay), App.Locale.DateTimeFormat.ShortDatePattern, sigs);
            File.WriteAllBytes(this.pending_file_path, this.pending_pdf.ToArray());
            OnFileDownloaded(this.pending_file_path);
        }
            

        /// <summary>
        /// Moves navigation to the first visible slot that is still incomplete, or to 0 when all
        /// are done, then renders with no highlight so that the plain signed preview is shown.
        /// </summary>
        public void HideSignaturePad()
        {
            this.nav_required_sig_index = -1;

            for (int i = 0; i < this.RequiredSignatureIndexs.Count; i++)
            {
                if (pending_sig_list[this.RequiredSignatureIndexs[i]].Image == null ||
                    pending_sig_list[this.RequiredSignatureIndexs[i]].DrawPoints == null
                )
                {
                    nav_required_sig_index = i;
                    break;
                }

            }

            if (nav_required_sig_index == -1)
            {
                nav_required_sig_index = 0;
            }

            List<Signature> signatures = new List<Signature>();

            //Convert Sig pad images to Signatures
            for (int i = 0; i < this.pending_sig_list.Length; i++)
            {
                if (pending_sig_list[i].Image != null && pending_sig_list[i].DrawPoints != null)
                {
                    signatures.Add(new Signature
                    {
                        SignatureData = pending_sig_list[i].Image,
                        Page = this.all_required_signatures[i].Page,
                        Index = this.all_required_signatures[i].Index,
                        GlobalIndex = this.all_required_signatures[i].GlobalIndex,
                        SignerRole = this.all_required_signatures[i].SignerRole,
                        SignatureType = this.all_required_signatures[i].SignatureType
                    });
                }
            }

            this.pending_pdf = DependencyService.Get<IPDFUtility>().GetSignedPDF(this.original_pdf, signatures, Program.DateNow.Add(DateTime.Now.TimeOfDay), App.Locale.DateTimeFormat.ShortDatePattern);
            File.WriteAllBytes(this.pending_file_path, this.pending_pdf.ToArray());
            OnFileDownloaded(this.pending_file_path);


        }


        /// <summary>
        /// Refreshes the signer label for the current slot; it does nothing when the mode exposes
        /// no slots.
        /// </summary>
        public void OrientationChange()
        {
            if (RequiredSignatureIndexs != null && RequiredSignatureIndexs.Count > 0)
            {
                RequiredSignature sig = this.all_required_signatures[(this.RequiredSignatureIndexs[this.nav_required_sig_index])];
                 this.SignerNameChange(sig);
            }
        }

        /// <summary>
        /// Maps the slot's role to a caption; a role outside the four handled leaves SignerName
        /// unchanged.
        /// </summary>
        public void SignerNameChange(RequiredSignature sig)
        {
            var ori = DependencyService.Get<IDeviceOrientation>().GetOrientation();

            if (sig.SignerRole == SignerRole.Patient)
            {
                SignerName = Resources.Strings.lbl_signer_patient;
            }
            else if (sig.SignerRole == SignerRole.ResponsibleParty)
            {
                SignerName = Resources.Strings.lbl_signer_responsible_party;
            }
            else if (sig.SignerRole == SignerRole.Staff)
            {
                SignerName = Resources.Strings.lbl_signer_staff;
            }
            else if (sig.SignerRole == SignerRole.Provider)
            {
                    SignerName = Resources.Strings.lbl_signer_provider;
                }

            
        }

        /// <summary>
        /// Matching ignores case: ".jpeg" and ".Png" return true, while null, "" and ".gif" return
        /// false.
        /// </summary>
        public bool SupportedImageFormat(string ext)
        {
            if (string.IsNullOrEmpty(ext))
            {
                return false;
            }

            ext = ext.ToUpper();

            if (ext == ".PNG" || ext == ".JPG" || ext == ".BMP" || ext == ".JPEG")
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Restores the download layout and hides the message and choose button ahead of a new
        /// download.
        /// </summary>
        public void ResetVars()
        {
            ShowMessageLayout = false;
            ShowChooseBtn = false;
            ShowDownloadLayout = true;
        }

        /// <summary>
        /// Wraps a local path as a completed result so that a local file goes through the same
        /// branching as a download; current_document is not set on this route.
        /// </summary>
        public void SetupPreview(string file_path)
        {
            DownloadFileCallback(new OceanAsyncResult<string>(file_path));
        }

        /// <summary>
        /// Runs the gallery picker on the main thread and raises SharingMedia only when at least
        /// one path comes back; the paths themselves are not passed on.
        /// </summary>
        public void MediaPicker() {
            Device.BeginInvokeOnMainThread(async () => {
                List<string> paths = await DependencyService.Get<Interfaces.IMediaPicker>().GetMediaFromGalleryAsync();

                if (paths != null && paths.Count > 0) {
                    OnSharingMedia();
                }
            });
        }

        public void RefreshDirectory() {
            // Reloads the current folder, for example after an upload.
            SetupDirectory(_current_dir);
        }

        /// <summary>
        /// Rebuilds all signature state from original_pdf: page info, required slots, one empty
        /// SignatureData per slot, the nav index and the sign button. RequiredSignatureIndexs is
        /// not rebuilt here, so SetSignMode or SignModeChanged must follow before any navigation.
        /// </summary>
        public void ResetPageVars()
        {
            CanShareDocument = true;
            this.PDFInfo = DependencyService.Get<IPDFUtility>().GetPDFInfo(original_pdf);

            // Slots are requested with the Provider role argument; the mode filter is applied
            // later in UpdateRequiredSignatures.
            this.all_required_signatures = DependencyService.Get<IPDFUtility>().GetRequiredSignatures(this.original_pdf, SignerRole.Provider);

            this.pending_sig_list = new SignatureData[this.all_required_signatures.Count];
            nav_required_sig_index = 0;

            for (int i = 0; i < pending_sig_list.Length; i++)
            {
                pending_sig_list[i] = new SignatureData();
            }

            if (this.all_required_signatures.Any())
            {
                PDFNeedsSignature = true;
                SignBtnOpacity = 1;
            }
            else
            {
                PDFNeedsSignature = false;
                SignBtnOpacity = 0;
            }

            if (this.DrawPoints != null)
            {
                DrawPoints.Clear();
                DrawPoints = null;
            }
        }

        /// <summary>
        /// Returns the stored strokes for the current visible slot, or null if none were saved.
        /// </summary>
        public List<DrawPoint> GetDrawPoints()
        {
            return this.pending_sig_list[this.RequiredSignatureIndexs[nav_required_sig_index]].DrawPoints;
        }

        /// <summary>
        /// True when any slot is complete, including slots hidden by the current mode.
        /// </summary>
        public bool PDFEdited()
        {
            bool ret = false;

            foreach (SignatureData sig in this.pending_sig_list)
            {
                if (sig.Image != null && sig.DrawPoints != null)
                {
                    ret = true;
                    break;
                }
            }

            return ret;
        }

        /// <summary>
        /// Prepares the pad for the current visible slot: caption, signer, highlight render and
        /// navigation buttons. Sharing is turned off even when no slot is visible and null is
        /// returned.
        /// </summary>
        public RequiredSignature CurrentSignature()
        {
            this.CanShareDocument = false;
            
            if (this.RequiredSignatureIndexs.Count > 0)
            {
                RequiredSignature sig = this.all_required_signatures[(this.RequiredSignatureIndexs[this.nav_required_sig_index])];

                if (sig.SignatureType == SignatureType.Signature)
                {
                    SigPadCaptionText = Resources.Strings.sign_caption;
                }
                else
                {
                    SigPadCaptionText = Resources.Strings.initial_caption;
                }

                SignerNameChange(sig);
                SignAndHighlightSignature();
                UpdateNavBtns();
                return sig;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Advances only when another visible slot exists. Example: with 3 visible slots and nav 2,
        /// 2+1 &lt;= 2 fails, so the current slot is returned without a re-render.
        /// </summary>
        public RequiredSignature NextSignature()
        {
            if (nav_required_sig_index + 1 <= this.RequiredSignatureIndexs.Count - 1)
            {
                RequiredSignature sig = this.all_required_signatures[(this.RequiredSignatureIndexs[(++this.nav_required_sig_index)])];

                if (sig.SignatureType == SignatureType.Signature)
                {
                    SigPadCaptionText = Resources.Strings.sign_caption;
                }
                else
                {
                    SigPadCaptionText = Resources.Strings.initial_caption;
                }

                SignerNameChange(sig);
                SignAndHighlightSignature();
                UpdateNavBtns();
                return sig;
            }
            else
            {
                return all_required_signatures[this.RequiredSignatureIndexs[this.nav_required_sig_index]];
            }
        }

        /// <summary>
        /// Steps back only from nav 1 or above; at 0 the first visible slot is returned unchanged
        /// and nothing is re-rendered.
        /// </summary>
        public RequiredSignature PrevSignature()
        {
            if (nav_required_sig_index  - 1 >= 0)
            {
                RequiredSignature sig = this.all_required_signatures[(this.RequiredSignatureIndexs[(--this.nav_required_sig_index)])];

                if (sig.SignatureType == SignatureType.Signature)
                {
                    SigPadCaptionText = Resources.Strings.sign_caption;
                }
                else
                {
                    SigPadCaptionText = Resources.Strings.initial_caption;
                }

                SignerNameChange(sig);
                SignAndHighlightSignature();
                UpdateNavBtns();
                return sig;
            }
            else
            {
                return all_required_signatures[this.RequiredSignatureIndexs[this.nav_required_sig_index]];
            }
        }

        /// <summary>
        /// Staff mode gets the open-lock icon and the staff caption; any other mode gets the lock
        /// icon and the patient caption, and the visible slots are then rebuilt.
        /// </summary>
        public void SetSignMode(int mode)
        {
            this.SignMode = mode;
            this.ModeIcon = this.SignMode == (int)PDFSignMode.Staff ? ImageSource.FromFile("ic_lock_open.png") : ImageSource.FromFile("ic_lock.png");
            this.ModeSelection = this.SignMode == (int)PDFSignMode.Staff ? Resources.Strings.staff_mode : Resources.Strings.patient_mode;
        
            UpdateRequiredSignatures();
        }

        public void SignModeChanged()
        {
            // Toggles between Staff and Review; any value other than Staff becomes Staff.
            this.SignMode = this.SignMode == (int)PDFSignMode.Staff ? (int)PDFSignMode.Review : (int)PDFSignMode.Staff;
            this.ModeIcon = this.SignMode == (int)PDFSignMode.Staff ? ImageSource.FromFile("ic_lock_open.png") : ImageSource.FromFile("ic_lock.png");
            this.ModeSelection = this.SignMode == (int)PDFSignMode.Staff ? Resources.Strings.staff_mode : Resources.Strings.patient_mode;

            UpdateRequiredSignatures();
        }

        /// <summary>
        /// Staff mode exposes every slot and leaves the nav index where it was. Other modes keep
        /// only Patient and ResponsibleParty slots and jump to the first incomplete one. Example:
        /// roles [Provider, Patient, ResponsibleParty] give [1,2].
        /// </summary>
        private void UpdateRequiredSignatures()
        {
            this.RequiredSignatureIndexs.Clear();

            if (this.SignMode == (int)PDFSignMode.Staff)
            {
                for (int i = 0; i < this.all_required_signatures.Count; i++)
                {
                    this.RequiredSignatureIndexs.Add(i);
                }
            }
            else
            {
                for (int i = 0; i < this.all_required_signatures.Count; i++)
                {
                    if (this.all_required_signatures[i].SignerRole == SignerRole.Patient || this.all_required_signatures[i].SignerRole == SignerRole.ResponsibleParty)
                    {
                        this.RequiredSignatureIndexs.Add(i);
                    }
                }


                //find index that need signing, else set index to 0.
                nav_required_sig_index = -1;

                for (int i = 0; i < this.RequiredSignatureIndexs.Count; i++)
                {
                    // Uses the same completeness rule as rendering, so a slot with strokes but no
                    // image is still chosen as needing a signature.
                    if (pending_sig_list[this.RequiredSignatureIndexs[i]].Image == null || pending_sig_list[this.RequiredSignatureIndexs[i]].DrawPoints == null)
                    {
                        nav_required_sig_index = i;
                        break;
                    }
                }

                if (nav_required_sig_index == -1)
                {
                    nav_required_sig_index = 0;
                }
            }

            OnUpdateSigPad();
        }

        /// <summary>
        /// Example: 3 visible slots with nav 0 give Next 1 and Prev 0; with nav 2 they give Next 0
        /// and Prev 1.
        /// </summary>
        private void UpdateNavBtns()
        {
            if (nav_required_sig_index + 1 <= this.RequiredSignatureIndexs.Count - 1)
            {
                NextBtnVis = 1;
            }
            else
            {
                NextBtnVis = 0;
            }

            if (nav_required_sig_index - 1 >= 0)
            {
                PrevBtnVis = 1;
            }
            else
            {
                PrevBtnVis = 0;
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// Stores the path before raising the event so handlers can read DocumentFilePath; the
        /// argument is cast to string, so callers pass path strings.
        /// </summary>
        private void OnFileDownloaded(object file_path)
        {
            DocumentFilePath = (string)file_path;

            if (FileDownloaded != null)
            {
                FileDownloaded(this, new ContentEventArgs { Content = file_path });
            }

        }

        private void OnFileUploaded()
        {
            if (FileUploaded != null)
            {
                FileUploaded(this, EventArgs.Empty);
            }
        }

        private void OnFileUploadFailed()
        {
            if (FileUploadFailed != null)
            {
                FileUploadFailed(this, EventArgs.Empty);
            }
        }

        private void OnSharingMedia() {
            if (SharingMedia != null) {
                SharingMedia(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The content is the folder item just loaded, which lets the view build its breadcrumb
        /// trail.
        /// </summary>
        private void OnAddBreadCrumb(object file)
        {
            if (AddBreadCrumb != null)
            {
                AddBreadCrumb(this, new ContentEventArgs { Content = file });
            }
        }

        /// <summary>
        /// Tells the view that the visible slots changed so it can refresh the signature pad.
        /// </summary>
        private void OnUpdateSigPad()
        {
            if (UpdateSigPad != null)
            {
                UpdateSigPad(this, EventArgs.Empty);
            }
        }
        #endregion
	}
}
