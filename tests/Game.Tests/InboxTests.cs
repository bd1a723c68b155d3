/*
 * Puts messages on m_server, before or during a run, and checks what InboxManager lists, finds and
 * lets be claimed. Messages of type 0 appear in the CustomerSupport list, which Support reads anew
 * on each call. A refresh typed as a command brings in messages added after Start.
 */
using System.Collections.Generic;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The inbox against the server stand-in, started in-process on a free loopback port.
    /// </summary>
    public sealed class InboxTests : ServerTests
    {
        static List<IInboxMessage> Support()
        {
            return App.Get<InboxManager>().GetMessages(InboxMessageType.CustomerSupport);
        }

        [Fact]
        public void ABackendMessageArrivesWithARefreshAndIsClaimedOnce()
        {
            using (var run = Start())
            {
                Assert.Empty(Support());
                // Added after Start, so it is absent until the refresh below.
                m_server.AddMessage(1000, "{\"guid\": \"m1\", \"data\": {\"message_type_enum\": 0, \"title\": \"Sorry\"}}");
                run.Type("OnlineServiceManager RefreshServicesImmediately", "wait 0.5");
                var message = Assert.Single(Support());
                Assert.Equal("Sorry", message.Get(InboxManager.Fields.Title, string.Empty));

                var inbox = App.Get<InboxManager>();
                Assert.True(inbox.ClaimMessage(message));
                Assert.Empty(Support());
                // A second claim of the same message is refused.
                Assert.False(inbox.ClaimMessage(message));
                // A later refresh does not bring the claimed message back.
                run.Type("OnlineServiceManager RefreshServicesImmediately", "wait 0.5");
                Assert.Empty(Support());
            }
        }

        [Fact]
        public void MessagesHeldBeforeTheStartArriveAndAreFoundByTypeEventAndId()
        {
            m_server.AddMessage(1000, "{\"guid\": \"lb\", \"typed_id\": 4, \"event_id\": 9, \"data\": {\"message_type_enum\": 1}}");
            m_server.AddMessage(1000, "{\"guid\": \"odd\", \"data\": {\"message_type_enum\": 99}}");
            m_server.AddMessage(1000, "{\"guid\": \"old\", \"expiry\": 1000, \"data\": {\"message_type_enum\": 0}}");
            using (var run = Start())
            {
                var inbox = App.Get<InboxManager>();
                // Neither the type 99 message nor the one with expiry 1000 reaches the support
                // list, and the type 1 message is not listed there either.
                Assert.Empty(Support());
                Assert.Equal("lb", inbox.GetLeaderboardRewardMessage(9, 4).GUID);
                Assert.True(inbox.GetLeaderboardRewardMessage(9, 4).LinkedToEvent);
                // The lookup needs both the event id and the typed id to match.
                Assert.Null(inbox.GetLeaderboardRewardMessage(9, 5));
                Assert.Null(inbox.GetLeaderboardRewardMessage(8, 4));
            }
        }

        [Fact]
        public void AnOnlineMessageCannotBeClaimedWhileTheServerIsDown()
        {
            m_server.AddMessage(1000, "{\"guid\": \"m1\", \"data\": {\"message_type_enum\": 0}}");
            using (var run = Start())
            {
                var message = Assert.Single(Support());
                // With the server down, the claim fails and leaves the message unread and still
                // listed.
                m_server.Dispose();
                Assert.False(App.Get<InboxManager>().ClaimMessage(message));
                Assert.False(message.IsRead);
                Assert.Single(Support());
            }
        }
    }
}
