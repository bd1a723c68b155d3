/*
 * Claims the daily login reward through typed lines while the server from ServerTests runs. Claims
 * need about 0.2 s to complete. The tests check the next reward index, the wait to the next claim,
 * what a restart keeps, and how the server answers a calendar whose last reward, index 6, was
 * claimed.
 */
using System;
using MelriLor.Core.Storage;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The daily login calendar against the server stand-in, started in-process on a free loopback
    /// port.
    /// </summary>
    public sealed class DailyLoginTests : ServerTests
    {
        /// <summary>
        /// The player's soft currency balance.
        /// </summary>
        static double Soft { get { return Profile.Instance.GetWallet(Currency.SoftCurrency).Value; } }

        [Fact]
        public void ClaimingWhenTheTimeHasComeObtainsTheDaysChestAndTheNextClaimWaitsADay()
        {
            var run = Start();
            var daily = App.Get<DailyLoginManager>();
            run.Type("DailyLoginManager ClaimReward", "wait 0.2");
            double soft = Soft;
            Assert.True(soft > 0);
            Assert.Equal(1, daily.NextRewardIndex);
            Assert.InRange(daily.NextRewardRemainingTime, 86400 - 5, 86400);

            // A second claim within the day pays nothing and leaves the index at 1.
            run.Type("DailyLoginManager ClaimReward", "wait 0.2");
            Assert.Equal(soft, Soft);
            Assert.Equal(1, daily.NextRewardIndex);
            double next = daily.NextRewardClaimTimeStamp;
            // Start wraps the restarted run. The stored dictionary's "d" entry holds the index,
            // and the next claim time comes back unchanged.
            using (run = Start(run.Restart()))
            {
                Assert.Equal(1, (int)KeyValueStorage.GrabDictionary("dkc:dyln")["d"]);
                Assert.Equal(1, App.Get<DailyLoginManager>().NextRewardIndex);
                Assert.Equal(next, App.Get<DailyLoginManager>().NextRewardClaimTimeStamp);
            }
        }

        [Fact]
        public void AFinishedCalendarAsksTheServerWhichStartsANewOneOrMovesTheNextClaim()
        {
            using (var run = Start())
            {
                var daily = App.Get<DailyLoginManager>();
                // Claiming index 6 finishes the calendar and the event goes inactive. On refresh,
                // the server starts a new calendar at index 0.
                run.Type("DailyLoginManager DEBUG_SetNextRewardIndex 6", "DailyLoginManager ClaimReward", "wait 0.2");
                Assert.False(daily.EventIsActive);
                run.Type("OnlineServiceManager RefreshServicesImmediately", "wait 0.5");
                Assert.True(daily.EventIsActive);
                Assert.Equal(0, daily.NextRewardIndex);

                // After DEBUG_ResetClientTime, the same finish brings no new calendar; the server
                // instead sets the next claim seven days out.
                run.Type("DailyLoginManager DEBUG_SetNextRewardIndex 6", "DailyLoginManager DEBUG_ResetClientTime", "DailyLoginManager ClaimReward", "wait 0.2");
                run.Type("OnlineServiceManager RefreshServicesImmediately", "wait 0.5");
                Assert.False(daily.EventIsActive);
                Assert.InRange(daily.NextRewardRemainingTime, 7 * 86400 - 5, 7 * 86400);
            }
        }

        [Fact]
        public void TheBottomBarsDailyLoginButtonShowsItsBadgeWhileARewardIsDue()
        {
            using (var run = Start())
            {
                // The badge under the bottom bar's button shows until the due reward is claimed.
                var exclaim = UnityEngine.GameObject.Find("DailyLoginButton").transform.Find("Exclaim").gameObject;
                Assert.True(exclaim.activeSelf);
                run.Type("DailyLoginManager ClaimReward", "wait 0.2");
                Assert.False(exclaim.activeSelf);
            }
        }

        [Fact]
        public void ADailyLoginEventMessageStartsTheNextCalendarWithItsId()
        {
            using (var run = Start())
            {
                var daily = App.Get<DailyLoginManager>();
                run.Type("DailyLoginManager DEBUG_SetNextRewardIndex 6", "DailyLoginManager ClaimReward", "wait 0.2");
                // A queued message for player 1000 with message_type_enum 3 carries the guid "ev".
                // The calendar started on refresh takes that guid.
                m_server.AddMessage(1000, "{\"guid\": \"ev\", \"data\": {\"message_type_enum\": 3}}");
                run.Type("OnlineServiceManager RefreshServicesImmediately", "wait 0.5");
                Assert.Equal("ev", daily.CurrentCalendar.SpecialEventGUID);
                Assert.Equal(0, daily.NextRewardIndex);
            }
        }
    }
}
