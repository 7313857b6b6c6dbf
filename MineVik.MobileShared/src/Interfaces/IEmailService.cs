/*
 * Contract for opening a mail draft. Check CanSend first, then call ShowDraft with one recipient
 * or with separate to, cc and bcc arrays; attachments are optional.
 */
using System.Collections.Generic;

namespace MineVik.MobileShared.Interfaces
{
    public interface IEmailService
    {
        bool CanSend { get; }

        void ShowDraft (string subject, string body, bool html, string to, IEnumerable<string> attachments = null);

        void ShowDraft (string subject, string body, bool html, string[] to, string[] cc, string[] bcc, IEnumerable<string> attachments = null);
    }
}
