/*
 * Builds the list cell for a received message. The cell stacks attachment frames, a message
 * bubble, a status line and a timestamp, all bound by property name to the cell's binding context.
 * It is left-aligned with a 60-unit right margin, the mirror image of the outgoing cell.
 */
using MineVik.Data.Core;
using Xamarin.Forms;
using MineVik.Utility;
using MineVik.MobileShared.Models;
using MineVik.MobileShared.Resources;
using MineVik.MobileShared.Converters;
using MineVik.MobileShared.Views;

namespace MineVik.MobileShared.SecureMessage
{
  public class SecureMessageIncomingCell : NoHighlightViewCell
  {

    public SecureMessageIncomingCell ()
    {
      // Device.OnPlatform sets the top margin to 20 on iOS, 10 on Android and 0 on Windows Phone.
      // Incoming = true marks these frames as received.
      var atch = new SecureMessageAttachmentFrames { Incoming = true, Margin = new Thickness(0, Device.OnPlatform<int>(20, 10, 0), 0, 5) };
      atch.SetBinding(SecureMessageAttachmentFrames.AttachmentsProperty, "Attachments");
      atch.SetBinding(SecureMessageAttachmentFrames.CommandProperty, "AttachmentSelected");

      var msgLbl = new Label {
        Margin = 5,
        FontSize = 16,
        TextColor = Color.White,
        FontAttributes = FontAttributes.Bold,
        VerticalTextAlignment = TextAlignment.Center
      };
      msgLbl.SetBinding(Label.TextProperty, "Message");
      // Once the context supplies a TextColor, the bound value replaces the White set above.
      msgLbl.SetBinding(Label.TextColorProperty, "TextColor");

      var frame = new Frame {
        Padding = 5,
        Margin = new Thickness(0, 0, 60, 5),
        HasShadow = false,
        CornerRadius = 5,
        HorizontalOptions = LayoutOptions.Start,
        BorderColor = Color.Transparent,
        Content = msgLbl
      };
      // Visibility comes from Message through StringNullConverter, and the background comes from
      // the string FrameColor through StringToColorConverter, so the bubble's look depends only on
      // the bound data.
      frame.SetBinding(VisualElement.IsVisibleProperty, new Binding("Message", converter: new StringNullConverter()));
      frame.SetBinding(VisualElement.BackgroundColorProperty, new Binding("FrameColor", converter: new StringToColorConverter()));

      var timeLbl = new Label {
        FontSize = 12,
        Opacity = 0.86,
        TextColor = Color.Black,
        HorizontalOptions = LayoutOptions.Start,

      };
      // Shows the abbreviated month, the day, the year and a 12-hour time with its AM/PM marker.
      timeLbl.SetBinding(Label.TextProperty, new Binding("Time", stringFormat: "{0:MMM d, yyyy h:mm tt}"));

      var statusLbl = new Label {
        FontSize = 11,
        Opacity = .75,
        TextColor = Color.Black,
        HorizontalOptions = LayoutOptions.Start


      };
      // Binding to FormattedText, not Text, lets Status show styled spans.
      statusLbl.SetBinding(Label.FormattedTextProperty, "Status");
      // Spacing 0 means only the children's own margins separate the attachments, bubble, status
      // and time.
      var layout = new StackLayout {
        Margin = new Thickness(10, 5, 0, 0),
        Spacing = 0,
        Children = 
        {
          atch,
          frame,
          statusLbl,
          timeLbl
            
        }
      };
      this.View = layout;

    }
  }
}
