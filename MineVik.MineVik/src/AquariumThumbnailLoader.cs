/*
 * Fills in the image bytes of presentation items on a thread-pool work item, copying each item's
 * thumbnail either from the matching entry in a separate presentation list or from the item's own
 * presentation. Run stores the items, clears the cancel flag and queues the loop. Cancel sets the
 * flag, which the loop checks before each item, so work stops at the next item and not partway
 * through a copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MineVik.DataModel.Aquarium;
using MineVik.Utility;
using System.IO;
using MineVik.MobileShared.Models;
using MineVik.Data.Ocean;

namespace MineVik.MineVik
{
    public class AquariumThumbnailLoader
    {
        /// <summary>
        /// Checked by the background loop before each item; Run clears it and Cancel sets it.
        /// </summary>
        bool _cancel;
        OceanFileCache OFCache;
        public IEnumerable<AquariumPresentationItem> ItemsSource
        {
            get;
            set;
        }

        public AquariumThumbnailLoader()
        {
            ItemsSource = null;
        }

        public void Run(IEnumerable<AquariumPresentation> pres, IEnumerable<AquariumPresentationItem> items)
        {
            ItemsSource = items;

            // A null item list queues no work and leaves the cancel flag as it was.
            if (ItemsSource == null)
                return;

            _cancel = false;

            ThreadPool.QueueUserWorkItem(() =>
            {
                try
                {
                    // Any exception here is swallowed by the catch below, which also ends the pass
                    // over the remaining items.
                    foreach (var item in ItemsSource)
                    {
                        if (_cancel)
                            break;

                        if (pres != null)
                        {
                            // Matches by presentation ID; when no entry matches, the item keeps
                            // its current image and does not fall back to its own thumbnail.
                            var pre = ((List<AquariumPresentation>)pres).Find(x => x.ID == item.Presentation.ID);

                            if (pre != null && pre.ThumbImage != null && pre.ThumbImage.Length > 0)
                            {
                                byte[] thumb_item = ThumbnailStream(pre.ThumbImage).ToArray();
                                item.ImageSource = thumb_item;
                            }
                        }
                        else
                        {
                            if (item.Presentation.ThumbImage != null && item.Presentation.ThumbImage.Length > 0)
                            {
                                byte[] thumb_item = ThumbnailStream(item.Presentation.ThumbImage).ToArray();
                                item.ImageSource = thumb_item;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    //ignore
                }
            });
        }

        /// <summary>
        /// Wraps the bytes in a memory stream, so ToArray gives the caller a separate array; null
        /// input yields a null stream.
        /// </summary>
        MemoryStream ThumbnailStream(byte[] fileData)
        {

            MemoryStream ms_item = null;

            try
            {
                if (fileData != null)
                {
                    ms_item = new MemoryStream(fileData);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }

            return ms_item;
        }

        public void Cancel()
        {
            _cancel = true;
        }
    }

}
