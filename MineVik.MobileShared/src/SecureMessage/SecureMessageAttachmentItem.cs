/*
 * Data for one message attachment. Only IsLoading and ThumbnailData raise property change
 * notifications, and only when the value actually differs. ThumbnailData compares array
 * references, so changing the bytes inside the same array raises no notification.
 */
using System;
using MineVik.MobileShared.Models;

namespace MineVik.MobileShared.SecureMessage
{
  public class SecureMessageAttachmentItem : BaseModel
  {
    private bool is_loading;
    private byte[] thumb_nail;
    public Guid? Id { get; set; }

    public Guid? SecureMessageId { get; set; }

    public int? MimeTypeId { get; set; }

    public string Path { get; set; }

    public string Extension { get; set; }

    public string FileSize { get; set; }

    public byte[] Data { get; set; }


    public bool IsLoading
    {
      get { return is_loading; }
      set
      {
        if (is_loading != value) {
          is_loading = value;
          OnPropertyChanged("IsLoading");
        }
      }
    }

    public byte[] ThumbnailData
    {
      get { return thumb_nail; }
      set
      {
        if (thumb_nail != value) {
          thumb_nail = value;
          OnPropertyChanged("ThumbnailData");
        }
      }
    }



  }
}
