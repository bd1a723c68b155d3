/*
 * Queues backend messages on m_server, usually before Start so they are present at login, then
 * claims them through InboxManager. It checks wallets, collectables, the claim summary and the
 * log. Send wraps a raw JSON fragment in a message with a guid and a message_type_enum. Type 0
 * messages carry rewards and land in the CustomerSupport list; type 6 messages carry a command and
 * land in the CommandMessage list. Claim looks a message up by guid in both lists and returns
 * whether ClaimMessage accepted it.
 */
using System.Linq;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Claiming the backend's reward and command messages, against the server stand-in.
    /// </summary>
    public sealed class InboxRewardTests : ServerTests
    {
        static double Value(Currency currency) { return Profile.Instance.GetWallet(currency).Value; }

        /// <summary>
        /// The fragment is spliced in unescaped, so it must already be valid JSON members with
        /// their quotes escaped.
        /// </summary>
        void Send(string guid, int type, string data)
        {
            m_server.AddMessage(1000, "{\"guid\": \"" + guid + "\", \"data\": {\"message_type_enum\": " + type + ", " + data + "}}");
        }

        static bool Claim(string guid)
        {
            var inbox = App.Get<InboxManager>();
            // Single throws when the guid is missing or appears more than once, so a message that
            // never arrived fails the test here.
            var message = inbox.GetMessages(InboxMessageType.CustomerSupport).Concat(inbox.GetMessages(InboxMessageType.CommandMessage)).Single(m => m.GUID == guid);
            return inbox.ClaimMessage(message);
        }

        [Fact]
        public void ClaimingARewardMessageGrantsItsCurrenciesChestAndCollectablesAtItsLevels()
        {
            // The id, type and level lists pair by position: imp as a defender at level 3, and
            // spike_pit as a trap at level 99.
            Send("gift", 0, "\"soft_currency\": 60, \"premium_currency\": 25, \"prestige_currency\": 3, \"raid_key_currency\": 2, \"chest_id\": \"chest_gold\","
                + " \"defender_id\": \"imp, spike_pit\", \"defender_type\": \"defender, trap\", \"defender_level\": \"3, 99\", \"defender_duplicates\": \"1\"");
            using (var run = Start())
            {
                run.Type("EnvironmentManager PurchaseRoom 0");
                Assert.True(Claim("gift"));
                // A minute of one room's gold, and the chest's gold, gems, key and poison on top.
                Assert.InRange(Value(Currency.SoftCurrency), 60 + 100, 60 + 200);
                Assert.InRange(Value(Currency.PremiumCurrency), 25 + 5, 25 + 10);
                Assert.Equal(3, Value(Currency.PrestigeCurrency));
                Assert.Equal(2 + 1, Value(Currency.RaidKeyCurrency));
                Assert.InRange(Value(Currency.PoisonCurrency), 2, 3);
                Assert.True(App.Get<CharacterManager>().GetCollectableById("imp").IsOwned);
                Assert.Equal(3, App.Get<CharacterManager>().GetCollectableById("imp").Level);
                var spikePit = App.Get<TrapManager>().GetTrapByStringId("spike_pit");
                Assert.True(spikePit.IsOwned);
                // The requested level 99 ends at the trap's MaxLevel.
                Assert.Equal(spikePit.MaxLevel, spikePit.Level);
                // The claimed message leaves the list.
                Assert.Empty(App.Get<InboxManager>().GetMessages(InboxMessageType.CustomerSupport));
            }
        }

        [Fact]
        public void CommandMessagesAddXpSetTheLevelAndSetTheGold()
        {
            Send("xp", 6, "\"command\": 2, \"command_parameter\": \"250\"");
            Send("level", 6, "\"command\": 3, \"command_parameter\": \"3.5\"");
            Send("gold", 6, "\"command\": 4, \"command_parameter\": \"1234\"");
            using (var run = Start())
            {
                var level = App.Get<PlayerLevel>();
                Assert.True(Claim("xp"));
                // Starting from no XP, 250 XP lands in level 2.
                Assert.Equal(250, level.TotalXP);
                Assert.Equal(2, level.DetermineLevel());
                Assert.True(Claim("level"));
                // The level command's parameter of 3.5 gives level 3.
                Assert.Equal(3, level.DetermineLevel());
                Assert.True(Claim("gold"));
                Assert.Equal(1234, Value(Currency.SoftCurrency));
            }
        }

        [Fact]
        public void ACommandMessageMarkedAutoClaimRunsAtTheRefreshThatBringsIt()
        {
            using (var run = Start())
            {
                // Sent after Start, so only the refresh below can bring it in.
                Send("gold", 6, "\"command\": 4, \"command_parameter\": \"777\", \"auto_claim\": \"true\"");
                run.Type("OnlineServiceManager RefreshServicesImmediately", "wait 0.5");
                Assert.Equal(777, Value(Currency.SoftCurrency));
                Assert.Empty(App.Get<InboxManager>().GetMessages(InboxMessageType.CommandMessage));
                // No stack-trace line through InboxManager.RefreshStepCompleted may appear, which
                // shows that claiming during the refresh logged no exception.
                Assert.DoesNotContain(run.Log, l => l.Contains("at InboxManager.RefreshStepCompleted"));
            }
        }

        [Fact]
        public void ClaimingAllShowsTheSummaryOfWhatWasGranted()
        {
            Send("a", 0, "\"premium_currency\": 25");
            Send("b", 0, "\"premium_currency\": 5, \"raid_key_currency\": 2");
            using (var run = Start())
            {
                run.Type("InboxManager ClaimAllRewardMessages", "wait 0.2");
                // 25 + 5 from the two messages.
                Assert.Equal(30, Value(Currency.PremiumCurrency));
                var summary = UnityEngine.Object.FindObjectOfType<ChestOpenSummary>().transform;
                // The summary shows premium currency as one total across both messages, 30, rather
                // than each grant on its own.
                Assert.Equal("+<img=premium/>30", summary.Find("CustomerService/Currency/Premium/Text").GetComponent<SmartText>().text);
                Assert.Equal("+<img=attack_key/>2", summary.Find("CustomerService/Currency/RaidKey/Text").GetComponent<SmartText>().text);
                // No monthly card is among the grants, so its section stays hidden.
                Assert.False(summary.Find("MonthlyCard").gameObject.activeSelf);
            }
        }

        [Fact]
        public void AMessageNamingAnUnknownChestOrCollectableTypeGrantsNothingAndACommandWithoutANumberDoesNothing()
        {
            Send("chest", 0, "\"premium_currency\": 25, \"chest_id\": \"no_such_chest\"");
            Send("type", 0, "\"premium_currency\": 25, \"defender_id\": \"imp\", \"defender_type\": \"pet\"");
            Send("empty", 6, "\"command\": 4, \"command_parameter\": \"\"");
            Send("text", 6, "\"command\": 4, \"command_parameter\": \"lots\"");
            using (var run = Start())
            {
                // Both claims succeed and remove their messages. Yet the 25 premium in each is not
                // granted alongside the unknown chest or the unknown pet type.
                Assert.True(Claim("chest"));
                Assert.True(Claim("type"));
                Assert.Equal(0, Value(Currency.PremiumCurrency));
                Assert.False(App.Get<CharacterManager>().GetCollectableById("imp").IsOwned);
                // Five gold is added beforehand, so a set-gold command that took effect would
                // change the balance.
                Profile.Instance.GetWallet(Currency.SoftCurrency).Add(5, EconomyTracking.Context.None);
                Assert.True(Claim("empty"));
                // Whether a non-numeric parameter can be claimed is left unchecked; only its
                // effect on gold is tested.
                Claim("text");
                Assert.Equal(5, Value(Currency.SoftCurrency));
                Assert.Empty(App.Get<InboxManager>().GetMessages(InboxMessageType.CustomerSupport));
            }
        }

        [Fact]
        public void AGermanRunShowsAClaimedNewMonsterAndRaidsABotWithNoStringOrVisualMissing()
        {
            Send("new", 0, "\"defender_id\": \"dragon\"");
            using (var run = Start())
            {
                // The language change, the claim and a one-second wait run in one typed sequence,
                // so the new-monster card is built with German strings.
                run.Type("Localisation SetLanguage german", "InboxManager ClaimAllRewardMessages", "wait 1");
                Assert.Equal("Neues Monster!", GameRun.Text(UnityEngine.GameObject.Find("ChestOpenMonster(Clone)"), "Title"));
                run.Type("ChestOpenScreen Close");
                run.RaidFromTheHub();
                // Five seconds of PvP raiding loads raider strings and visuals, and none of them
                // may log a missing key or prefab.
                run.Type("RaidManager SpawnNextPvPRaider", "wait 5");
                Assert.DoesNotContain(run.Log, l => l.Contains("missing key") || l.Contains("Missing visual prefab"));
            }
        }
    }
}
