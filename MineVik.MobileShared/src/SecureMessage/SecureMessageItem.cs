using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using MineVik.Utility;
using MineVik.MobileShared.Models;

namespace MineVik.MobileShared.SecureMessage
{
  /// <summary>
  /// Row model for one message. Status, IsSendingMessage and MessageNotSend raise change
  /// notification; other properties must be set before binding to show up.
  /// </summary>
  public class SecureMessageItem : BaseModel
  {
    private FormattedString status;
    private bool is_sending;
    private bool not_sent;

    public Guid MessageId { get; set; }

    public DateTime? Time { get; set; }

    public ObservableCollection<SecureMessageAttachmentItem> Attachments { get; set; }

    public string Message { get; set; }

    public bool IsIncoming { get; set; }

    public string FrameColor { get; set; }

    public Color TextColor { get; set; }

    /// <summary>False for a text (SMS) message.</summary>
    public bool IsSecureMessage { get; set; }

    public bool IsSendingMessage
    {
      get { return is_sending; }
      set { if (is_sending != value) { is_sending = value; OnPropertyChanged("IsSendingMessage"); } }
    }

    /// <summary>True when sending failed, so the message can be sent again.</summary>
    public bool MessageNotSend
    {
      get { return not_sent; }
      set { if (not_sent != value) { not_sent = value; OnPropertyChanged("MessageNotSend"); } }
    }

    public System.Windows.Input.ICommand AttachmentSelected { get; set; }

    /// <summary>Plain text converts implicitly; the view model also sets styled text.</summary>
    public FormattedString Status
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
