/*
 * Builds the list cell for a sent message from the same four parts as the incoming cell:
 * attachments, bubble, status and timestamp. Here the parts are right-aligned, and a 60-unit left
 * margin pushes the bubble toward the right edge. Every value comes from the binding context by
 * property name.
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
  public class SecureMessageOutgoingCell : NoHighlightViewCell
  {

    public SecureMessageOutgoingCell ()
    {
      // Top margin is 20 on iOS, 10 on Android and 0 on Windows Phone. Incoming = false marks
      // these frames as sent.
      var atch = new SecureMessageAttachmentFrames { Incoming = false, Margin = new Thickness(0, Device.OnPlatform<int>(20, 10, 0), 0, 5) };
      atch.SetBinding(SecureMessageAttachmentFrames.AttachmentsProperty, "Attachments");
      atch.SetBinding(SecureMessageAttachmentFrames.CommandProperty, "AttachmentSelected");
      var msgLbl = new Label {
        Margin = 5,
        FontSize = 16,
        TextColor = Color.Black,
        FontAttributes = FontAttributes.Bold,
        VerticalTextAlignment = TextAlignment.Center
      };
      msgLbl.SetBinding(Label.TextProperty, "Message");
      // A bound TextColor replaces the Black default above.
      msgLbl.SetBinding(Label.TextColorProperty, "TextColor");

      // End alignment with a left margin of 60 keeps the bubble at least 60 units from the left
      // edge.
      var frame = new Frame {
        Padding = 5,
        Margin = new Thickness(60, 0, 0, 5),
        HasShadow = false,
        CornerRadius = 5,
        HorizontalOptions = LayoutOptions.End,
        BorderColor = Color.Transparent,
        Content = msgLbl
      };

      // Message drives visibility through StringNullConverter, and FrameColor, a string, becomes
      // the background color through StringToColorConverter.
      frame.SetBinding(VisualElement.IsVisibleProperty, new Binding("Message", converter: new StringNullConverter()));
      frame.SetBinding(VisualElement.BackgroundColorProperty, new Binding("FrameColor", converter: new StringToColorConverter()));

      var timeLbl = new Label {

        FontSize = 12,
        Opacity = 0.86,
        TextColor = Color.Black,
        HorizontalOptions = LayoutOptions.End


      };
      // Formats Time as abbreviated month, day, year and 12-hour clock time with its AM/PM marker.
      timeLbl.SetBinding(Label.TextProperty, new Binding("Time", stringFormat: "{0:MMM d, yyyy h:mm tt}"));

      var statusLbl = new Label {
        FontSize = 11,
        Opacity = .75,
        TextColor = Color.Black,
        HorizontalOptions = LayoutOptions.End


      };
      // The status is bound as FormattedText so styled spans from the context show as they are.
      statusLbl.SetBinding(Label.FormattedTextProperty, "Status");
      // The 10-unit right margin mirrors the incoming cell's left margin, and zero spacing leaves
      // the gaps to each child's margin.
      var layout = new StackLayout {
        Margin = new Thickness(0, 5, 10, 0),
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
