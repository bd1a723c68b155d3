using System.Collections.Generic;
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
                var cacher = new GameObject("VideoCacher").AddComponent<VideoCacher>();
                var states = new List<VideoCacher.VideoCachingState>();
                cacher.OnVideoCachingStateChanged += states.Add;
                Assert.True(cacher.CacheVideo("DefaultRewardedVideo"));
                run.Type("wait 60");
                Assert.Empty(states);
                Assert.DoesNotContain(run.Log, line => line.StartsWith("VideoCacher | CachingAttempts"));
                Assert.False(cacher.CacheVideo("DefaultRewardedVideo"));

                var providers = new PlatformSpecificCollection_Providers();
                providers.Android.Items.Add(ScriptableObject.CreateInstance<RequestingProvider>());
                Advertising.Initialise(providers);
                run.Type("wait 49");
                Assert.Empty(states);
                run.Type("wait 6");
                var cooldowns = run.Log.Where(line => line.StartsWith("VideoCacher | CachingAttempts"))
                    .Select(line => line.Substring(line.LastIndexOf(' ') + 1));
                Assert.Equal(new[] { "0", "5", "10", "15", "20" }, cooldowns);
                Assert.Equal(new[] { VideoCacher.VideoCachingState.NoVideos }, states);
                Assert.Null(cacher.CachedVideo);
                Assert.True(Time.time > 110f);
            }
        }
    }
}
