/*
 * Starts the game through GameRun and checks, from its log lines and the advertising manager's
 * state, that going online restarts video caching and that turning incentives off requests no
 * video and grants no reward. The second test sets the restriction from a Debug.OnLog handler
 * while the game loads, and removes the handler in finally so it stays attached for no later test
 * even when an assertion fails.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public sealed class AdvertisingTests : ServerTests
    {
        [Fact]
        public void GoingOnlineRestartsCaching()
        {
            using (var run = new GameRun())
            {
                run.Type("wait 1");
                Assert.Equal(OnlineServiceManager.OnlineState.Online, App.OnlineServiceManager.State);
                // Assert.Contains on a string collection needs an exact line match, not a
                // substring.
                Assert.Contains("VideoCacher | CacheVideo | placementId: DefaultRewardedVideo, refreshRoutine: True", run.Log);
                Assert.Contains("VideoCacher | StopCaching", run.Log);
                // Two starts and a stop are how the test reads a restart; their order is not
                // checked.
                Assert.Equal(2, run.Log.Count(line => line.StartsWith("VideoCacher | StartCaching")));
                Assert.Equal(AdvertisingManager.VideoAvailability.FetchingVideo, App.Get<AdvertisingManager>().CurrentVideoAvailability);
            }
        }

        [Fact]
        public void WithIncentivesOffNoVideoIsRequestedAndNoneIsReported()
        {
            Action<LogType, string> incentivesOff = (type, line) =>
            {
                // The handler sees every logged line; only this load step turns incentives off, so
                // the change is made while the game loads.
                if (line == "App load step: Initialise")
                {
                    App.Get<RestrictionsManager>().Restrictions.EnableIncentives = false;
                }
            };
            Debug.OnLog += incentivesOff;
            try
            {
                using (var run = new GameRun())
                {
                    var ads = App.Get<AdvertisingManager>();
                    run.Type("AdvertisingManager WatchVideoRoutine", "wait 10");
                    Assert.Equal(AdvertisingManager.AdvertisingMode.NoVideosAndNoRewards, ads.Mode);
                    Assert.Equal(AdvertisingManager.VideoAvailability.NoVideos, ads.CurrentVideoAvailability);
                    Assert.DoesNotContain(run.Log, line => line.StartsWith("VideoCacher"));
                    Assert.False(ads.IsEntitledToReward);
                }
            }
            finally
            {
                Debug.OnLog -= incentivesOff;
            }
        }
    }
}
