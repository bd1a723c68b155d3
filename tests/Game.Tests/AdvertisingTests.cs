using System;
using System.Linq;
using MelriLor.Advertising;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class AdvertisingTests
    {
        /// <summary>A provider that lets videos be requested but, like the stand-in, never has one.</summary>
        class RequestingProvider : WelsaNoAdProvider
        {
            public override bool CanRequestVideos() { return true; }
        }

        [Fact]
        public void CachingWaitsForTheProviderThenRetriesWithBackOffAndReportsNoVideos()
        {
            using (var run = new GameRun())
            {
                var ads = App.Get<AdvertisingManager>();
                run.Type("wait 60");
                Assert.Equal(AdvertisingManager.VideoAvailability.FetchingVideo, ads.CurrentVideoAvailability);
                Assert.DoesNotContain(run.Log, line => line.StartsWith("VideoCacher | CachingAttempts"));

                var providers = new PlatformSpecificCollection_Providers();
                providers.Android.Items.Add(ScriptableObject.CreateInstance<RequestingProvider>());
                Advertising.Initialise(providers);
                run.Type("wait 49");
                Assert.Equal(AdvertisingManager.VideoAvailability.FetchingVideo, ads.CurrentVideoAvailability);
                run.Type("wait 6");
                var cooldowns = run.Log.Where(line => line.StartsWith("VideoCacher | CachingAttempts"))
                    .Select(line => line.Substring(line.LastIndexOf(' ') + 1));
                Assert.Equal(new[] { "0", "5", "10", "15", "20" }, cooldowns);
                Assert.Equal(AdvertisingManager.VideoAvailability.NoVideos, ads.CurrentVideoAvailability);
                Assert.False(ads.IsVideoReady());
                Assert.True(Time.time > 110f);
            }
        }

        [Fact]
        public void GoingOnlineRestartsCaching()
        {
            using (var server = new GameServer.Server(GameServer.Server.FreePort()))
            {
                server.Start();
                Environment.SetEnvironmentVariable("GAME_SERVER_URL", server.Url);
                try
                {
                    using (var run = new GameRun())
                    {
                        run.Type("wait 1");
                        Assert.Equal(OnlineServiceManager.OnlineState.Online, App.OnlineServiceManager.State);
                        Assert.Contains("VideoCacher | CacheVideo | placementId: DefaultRewardedVideo, refreshRoutine: True", run.Log);
                        Assert.Contains("VideoCacher | StopCaching", run.Log);
                        Assert.Equal(2, run.Log.Count(line => line.StartsWith("VideoCacher | StartCaching")));
                        Assert.Equal(AdvertisingManager.VideoAvailability.FetchingVideo, App.Get<AdvertisingManager>().CurrentVideoAvailability);
                    }
                }
                finally
                {
                    Environment.SetEnvironmentVariable("GAME_SERVER_URL", null);
                }
            }
        }

        [Fact]
        public void WatchingWithNoVideoReadyEndsAtOnceWithoutReward()
        {
            using (var run = new GameRun())
            {
                var ads = App.Get<AdvertisingManager>();
                bool completed = false;
                ads.OnVideoCompleted += () => completed = true;
                run.Type("AdvertisingManager WatchVideoRoutine");
                Assert.Contains("Warning: Tried to watch video but there is no video ready", run.Log);
                Assert.False(ads.IsPlaying);
                Assert.False(ads.IsEntitledToReward);
                Assert.False(completed);
            }
        }

        [Fact]
        public void WithIncentivesOffNoVideoIsRequestedAndNoneIsReported()
        {
            Action<LogType, string> incentivesOff = (type, line) =>
            {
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
