/*
 * Lists files shared into the app and uploads the checked ones into one folder of an entity's
 * documents. RefreshDocuments reads the shared folder through ISharedMedia and rebuilds the list
 * on the main thread, and MediaTapped flips a file's check. UploadDocumentFiles copies the checked
 * titles, then sends them one by one on a worker thread and reports progress through events.
 * CancelUpload sets a flag that the loop tests before each file.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using MineVik.DataModel.Core;
using MineVik.MineVik.Interfaces;
using MineVik.MobileShared;
using MineVik.MobileShared.Models;
using MineVik.Utility;
using Xamarin.Forms;
using DocumentsData = MineVik.Data.Documents.DataFactory;

namespace MineVik.MineVik.ViewModels
{
    /// <summary>
    /// Files shared into the app from other apps, to be uploaded into one folder of an entity's
    /// documents. All files start checked; the upload sends the checked ones and then empties the
    /// shared folder.
    /// </summary>
    public class ShareMediaViewModel : BaseViewModel
    {
        readonly enumEntityType entity_type;
        readonly string entity_id, path;
        /// <summary>
        /// Reset at the start of each upload, so an earlier cancel does not stop a new one.
        /// </summary>
        bool cancel;

        public event EventHandler<EventArgs> ShowErrorUploadingMedia, UpdateSharingCount, DoneSharingMedia;
        public event EventHandler<ContentEventArgs> ShowUploadingMedia;

        public ShareMediaViewModel(enumEntityType entity_type, string entity_id, string path)
        {
            this.entity_type = entity_type;
            this.entity_id = entity_id;
            this.path = path;
            MediaItemSource = new ObservableCollection<SelectableItem>();
            RefreshDocuments();
        }

        public void RefreshDocuments()
        {
            var files = DependencyService.Get<ISharedMedia>().GetSharedListDirectoryContents() ?? new string[0];
            Device.BeginInvokeOnMainThread(() =>
            {
                MediaItemSource.Clear();
                foreach (var file in files)
                    MediaItemSource.Add(new SelectableItem { Title = file, IsSelected = true });
            });
        }

        public void MediaTapped(SelectableItem item)
        {
            item.IsSelected = !item.IsSelected;
        }

        public void UploadDocumentFiles()
        {
            // The titles are copied into a list before the worker starts, so taps during the
            // upload do not change what is sent.
            var files = MediaItemSource.Where(x => x.IsSelected).Select(x => x.Title).ToList();
            cancel = false;
            if (ShowUploadingMedia != null)
                ShowUploadingMedia(this, new ContentEventArgs { Content = files.Count });
            ThreadPool.QueueUserWorkItem(() =>
            {
                var shared = DependencyService.Get<ISharedMedia>();
                // With three files, UpdateSharingCount is raised after the first and the second,
                // not after the third.
                for (int i = 0; i < files.Count && !cancel; i++)
                {
                    // The entity id is sent in braced Guid form. The target is the folder path
                    // joined with a backslash to the file's name, without its directory.
                    var response = DocumentsData.UploadDocumentFile(Program.GetOcean(), Guid.Parse(entity_id).ToString("B"), DocumentsData.GetRecordType(entity_type),
                        path + "\\" + System.IO.Path.GetFileName(files[i]), false, shared.GetSharedFile(files[i]));
                    // A failed file ends the upload at once: later files are not sent, and the
                    // shared folder is kept.
                    if (response == null || !response.Result)
                    {
                        Raise(ShowErrorUploadingMedia);
                        return;
                    }
                    // The popup counts the file being sent: it moves on when another follows.
                    if (i + 1 < files.Count)
                        Raise(UpdateSharingCount);
                }
                // Reached after every file is sent or after a cancel, so in both cases the shared
                // folder is emptied before DoneSharingMedia.
                ClearSharedDirectory();
                Raise(DoneSharingMedia);
            });
        }

        /// <summary>
        /// Stops after the file being sent.
        /// </summary>
        public void CancelUpload()
        {
            cancel = true;
        }

        public void ClearSharedDirectory()
        {
            DependencyService.Get<ISharedMedia>().ClearSharedDirectory();
        }

        void Raise(EventHandler<EventArgs> handler)
        {
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        public ObservableCollection<SelectableItem> MediaItemSource { get; protected set; }
        public int ShareItemCount { get { return MediaItemSource.Count; } }
        public int ShareItemSelectedCount { get { return MediaItemSource.Count(x => x.IsSelected); } }
    }
}
