using System;
using System.Linq;
using MineVik.MineVik;
using MineVik.MineVik.Resources;
using MineVik.MineVik.ViewModels;
using MineVik.MobileShared.Popups;
using MineVik.MobileShared.Views;
using MineVik.Tests.Harness;
using NControl.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace MineVik.Tests
{
    /// <summary>
    /// The screens nothing opened before and that now have their place: the secure-messaging chat a
    /// chat push's link opens. The server grants no licence, so the link opens nothing; the chat is
    /// then opened as the link opens it.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class UnreachedJobTests
    {
        const string Anna = "{A0000000-0000-0000-0000-000000000001}", Ben = "{A0000000-0000-0000-0000-000000000002}";
        readonly AppFixture _app;
        public UnreachedJobTests(AppFixture app) { _app = app; }

        [Fact]
        public void A_chat_link_opens_the_thread_behind_the_licence_check_a_message_sent_is_stored_and_one_who_cannot_be_reached_is_told()
        {
            HomePage home = _app.ReachHome();
            UI.Run(() => _app.App.HandleUrl("?cmd=dl&pageid=chat&mid=" + Guid.NewGuid() + "&rid=" + Guid.Parse(Anna) + "&rtype=pat"));
            Assert.Same(home, UI.Current);

            // Anna's thread: her name, the messages so far, and secure messages (she has a portal account).
            SecureMessageChatPage chat = OpenChat(home, Anna);
            var vm = (SecureMessageViewModel)chat.BindingContext;
            UI.WaitFor(() => vm.Messages.Count == 2 && !vm.IsContentBusy, "Anna's thread");
            Assert.Equal("Anna Berg", UI.Run(() => vm.EntityName));
            Assert.Equal(new[] { (true, "Can I come in on Friday instead?"), (false, "Friday at 9:00 is free. Shall we book it?") },
                UI.Run(() => vm.Messages.Select(m => (m.IsIncoming, m.Message)).ToArray()));
            Assert.True(UI.Run(() => vm.SecureMessagingMode));

            // Send with nothing typed sends nothing; a text typed is sent, and the server keeps it.
            View send = UI.Find<ContentView>(chat, v => v.Content is SvgImage svg && svg.SvgResource.EndsWith(".send.svg"));
            UI.Tap(send);
            Assert.Equal(2, UI.Run(() => vm.Messages.Count));
            UI.Run(() => UI.Find<BaseEditor>(chat).Text = "Yes please, 9:00 on Friday.");
            UI.Tap(send);
            UI.WaitFor(() => vm.Messages.Count == 3 && vm.Messages[2].Status.ToString() == Strings.lbl_sent, "the message sent");
            lock (_app.Store.Sync)
                Assert.Contains(_app.Store.Rows("SecureMessages"), m => (string)m["Text"] == "Yes please, 9:00 on Friday." && (bool)m["IsSecureMessage"]
                    && Guid.Parse((string)m["RecipientId"]) == Guid.Parse(Anna));
            Close(chat);

            // Ben has no portal account and no number that takes texts: the chat says so and closes.
            chat = OpenChat(home, Ben);
            NotificationPopup popup = UI.WaitFind<NotificationPopup>(chat);
            Assert.Equal(Strings.popup_no_sms_num_title, UI.Run(() => popup.Title));
            UI.Click(popup, global::MineVik.MobileShared.Resources.Strings.ok);
            UI.WaitFor(() => UI.Current == home, "the chat closed");
            UI.Run(() => chat.OnExit());
        }

        [Fact]
        public void A_chat_pulled_past_its_newest_message_on_the_android_list_asks_the_server_for_the_latest_messages()
        {
            HomePage home = _app.ReachHome();
            SecureMessageChatPage chat = OpenChat(home, Anna);
            var vm = (SecureMessageViewModel)chat.BindingContext;
            UI.WaitFor(() => vm.Messages.Count >= 2 && !vm.IsContentBusy, "Anna's thread");

            // The platform makes the list's renderer; a finger scrolls the list to its newest message.
            // The page lets the first such pull pass; the next one fetches.
            var rows = UI.Run(() => ((ListViewRenderer)Xamarin.Forms.Platform.Android.Platform.CreateRendererWithContext(UI.Find<ChatStream>(chat), Forms.Context)).Control);
            int count = UI.Run(() => vm.Messages.Count);
            UI.Run(() => rows.TouchScroll(0, count, count));
            Output.Printed(() => UI.Run(() => rows.TouchScroll(0, count, count)), "GET /MineVikWebServices/dapi/SecureMessages/emp/");
            UI.WaitFor(() => !vm.GettingLatestMessages(), "the latest messages");
            Close(chat);
        }

        /// <summary>What App.HandleUrl does with a chat link once the licence lets it.</summary>
        static SecureMessageChatPage OpenChat(HomePage home, string id)
        {
            UI.Run(() =>
            {
                var vm = new SecureMessageViewModel();
                vm.MessagingCenterEntityInit(Guid.Parse(id), "pat", string.Empty);
                home.Navigation.PushModalAsync(new SecureMessageChatPage(vm, true));
            });
            return UI.WaitForPage<SecureMessageChatPage>();
        }

        /// <summary>The chat's close button, then the page's exit (its timers stop).</summary>
        static void Close(SecureMessageChatPage chat)
        {
            UI.Tap(UI.Find<ViewButton>(chat, b => b.View is CrossIcon));
            UI.WaitFor(() => !(UI.Current is SecureMessageChatPage), "the chat closed");
            UI.Run(() => chat.OnExit());
        }
    }
}
