/*
 * Opens an email draft in a mail app by building an Android send-multiple intent with recipients,
 * subject, a plain or HTML body and optional file attachments, then starting it from the current
 * Xamarin.Forms activity. Both ShowDraft overloads fill the intent in the same order. The
 * single-recipient overload sets only the To field, with no Cc or Bcc. Attachment paths are first
 * turned into shareable URIs by GenerateAttachments and then added to the intent before it is
 * launched.
 */
using AndroidX.Core.Content;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Text;

using MineVik.MobileShared.Interfaces;
using Java.IO;
using System;
using System.Collections.Generic;
using XF = Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(MineVik.MobileShared.Android.EmailService))]
namespace MineVik.MobileShared.Android
{
    public class EmailService : IEmailService
    {
        /// <summary>
        /// Always reports true without checking whether a mail app is installed.
        /// </summary>
        public bool CanSend => true;

        /// <summary>
        /// 이메일 보내기, 수신자 여러명
        /// </summary>
        /// <param name="attachments">첨부할 파일 리스트</param>
        public void ShowDraft(string subject, string body, bool html, string[] to, string[] cc, string[] bcc, IEnumerable<string> attachments = null)
        {
            // Forms.Context must be an Activity; otherwise the "as" cast yields null and the
            // StartActivity call at the end throws.
            var context = XF.Forms.Context as global::Android.App.Activity;
            // ActionSendMultiple is used even without attachments, so the same intent shape
            // carries a list of stream URIs.
            var email = new Intent(Intent.ActionSendMultiple);

            if (html)
                email.SetType("text/html");
            else
                email.SetType("text/plain");

            email.PutExtra(Intent.ExtraEmail, to);
            email.PutExtra(Intent.ExtraCc, cc);
            email.PutExtra(Intent.ExtraBcc, bcc);
            email.PutExtra(Intent.ExtraSubject, subject ?? string.Empty);            

            // Html.FromHtml turns the markup into styled text, so mail apps get formatting rather
            // than raw tags.
            if (html)
                email.PutExtra(Intent.ExtraText, global::Android.Text.Html.FromHtml(body));
            else
                email.PutExtra(Intent.ExtraText, body ?? string.Empty);

            // A null list adds no attachments, while an empty list attaches an empty URI list.
            if (attachments != null)
                email.AddAttachments(GenerateAttachments(context, attachments));

            context.StartActivity(email);
        }

        /// <summary>
        /// 이메일 보내기, 수신자 1명
        /// </summary>
        /// <param name="attachments">첨부할 파일 리스트</param>
        public void ShowDraft(string subject, string body, bool html, string to, IEnumerable<string> attachments = null)
        {
            var context = XF.Forms.Context as global::Android.App.Activity;
            var email = new Intent(Intent.ActionSendMultiple);

            if (html)
                email.SetType("text/html");
            else
                email.SetType("text/plain");

            // The single address is wrapped in a one-element array because ExtraEmail expects a
            // string array.
            email.PutExtra(Intent.ExtraEmail, new string[] { to });
            email.PutExtra(Intent.ExtraSubject, subject ?? string.Empty);

            if (html)
                email.PutExtra(Intent.ExtraText, global::Android.Text.Html.FromHtml(body));
            else
                email.PutExtra(Intent.ExtraText, body ?? string.Empty);

            if (attachments != null)
                email.AddAttachments(GenerateAttachments(context, attachments));

            context.StartActivity(email);
        }

        private List<global::Android.Net.Uri> GenerateAttachments(Context activity, IEnumerable<string> attachments)
        {
            List<global::Android.Net.Uri> uris = new List<global::Android.Net.Uri>();

            foreach (var attachment in attachments)
            {
                var pathFile = new File(attachment);

                // With ownerOnly set to false, every app can read the file, which the receiving
                // app needs when it opens a plain file: URI.
                pathFile.SetReadable(true, false);

                global::Android.Net.Uri fileUri;

                // From API 24, file: URIs may not be shared, so a FileProvider URI with the
                // "<package>.provider" authority is used instead.
                if ((int)Build.VERSION.SdkInt >= 24)
                {
                    // The authority must match a FileProvider declared in the app manifest, so a
                    // package "com.example.app" needs "com.example.app.provider". GetUriForFile
                    // throws for files outside the provider's configured paths.
                    fileUri = FileProvider.GetUriForFile(activity, activity.PackageName + ".provider", pathFile);
                }
                else
                {
                    fileUri = global::Android.Net.Uri.FromFile(pathFile);
                }

                // URIs are kept in the same order as the input paths.
                uris.Add(fileUri);
            }

            return uris;
        }
    }
}
