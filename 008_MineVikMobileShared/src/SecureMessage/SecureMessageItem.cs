using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using MineVik.Utility;
using MineVik.MobileShared.Models;

namespace MineVik.MobileShared.SecureMessage
{
  /// <summary>
  /// Row model for one message. Only Status raises change notification; other properties must be
  /// set before binding to show up.
  /// </summary>
  public class SecureMessageItem : BaseModel
  {
    private string status;

    public Guid MessageId { get; set; }

    public DateTime? Time { get; set; }

    public ObservableCollection<SecureMessageAttachmentItem> Attachments { get; set; }

    public string Message { get; set; }

    public bool IsIncoming { get; set; }

    public string FrameColor { get; set; }

    public System.Windows.Input.ICommand AttachmentSelected { get; set; }

    public string Status
    {
      get { return status; }
      set
      {
        // Notifies only on a real change, so setting the same status does not re-render the cell.
        if (status != value) {
          status = value;
          OnPropertyChanged("Status");
        }
      }
    }
  }
}
