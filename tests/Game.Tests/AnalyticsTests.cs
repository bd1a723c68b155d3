using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using MelriLor.Analytics;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class AnalyticsTests
    {
        [Fact]
        public void AnEventSentThroughAnalyticsReachesTheAppsFlyerProviderOnlyWhenItTracksThatEvent()
        {
            using (var run = new GameRun())
            {
                Analytics.Event("Progress").AddString("ProgressionType", "Rooms").AddString("ProgressAchieved", "3").Send();
                Analytics.Event("Choice").AddString("ChoiceType", "CourierChoice").Send();
                Assert.Contains("AppsFlyer event Progress {ProgressionType=Rooms, ProgressAchieved=3}", run.Log);
                Assert.DoesNotContain(run.Log, line => line.Contains("CourierChoice"));
            }
        }

        class FailingProvider : AnalyticsProvider
        {
            public override void ResumeSession() { }
            public override void PauseSession() { }
            public override void Send(AnalyticEvent analyticEvent) { throw new InvalidOperationException("offline"); }
            public override void MonetisationEvent(string type, float price, string currency_code, string formatted_price, int quantity, Dictionary<string, object> transactionData) { throw new InvalidOperationException("offline"); }
        }

        [Fact]
        public void AProviderThatFailsIsLoggedAndTheNextStillGetsTheEvent()
        {
            using (var run = new GameRun())
            {
                Analytics.Instance.Providers.Insert(0, ScriptableObject.CreateInstance<FailingProvider>());
                Analytics.Event("LevelEnd").AddInt("Result", 1).AddString("Looters", null).Send();
                Assert.Contains(run.Log, line => line.Contains("Could not send event 'LevelEnd' with provider 'FailingProvider"));
                Assert.Contains(run.Log, line => line.EndsWith("Looters value was null - Ignoring"));
                Assert.Contains("AppsFlyer event LevelEnd {Result=1}", run.Log);
            }
        }

        /// <summary>
        /// A new process starts with TrackingStorage's caches empty; the tests all run in one.
        /// </summary>
        internal static void ForgetTrackingStorageCache()
        {
            foreach (var field in typeof(TrackingStorage).GetFields(BindingFlags.NonPublic | BindingFlags.Static))
            {
                if (field.Name.StartsWith("m_cached"))
                {
                    ((IDictionary)field.GetValue(null)).Clear();
                }
            }
        }

        [Fact]
        public void SessionsAndCurrencyChangesAreCountedInTrackingStorageAndKeptAcrossARestart()
        {
            ForgetTrackingStorageCache();
            var run = new GameRun();
            var wallet = Profile.Instance.GetWallet(Currency.PremiumCurrency);
            wallet.Add(50, EconomyTracking.Context.Courier);
            wallet.Spend(20, EconomyTracking.Context.Monster_Leveling);
            Assert.False(wallet.Spend(100, EconomyTracking.Context.Monster_Leveling));
            run.Dispose();
            ForgetTrackingStorageCache();
            using (run = new GameRun(run.SaveFolder))
            {
                Assert.Equal("50", PlayerPrefs.GetString("tr:ov:13:cg:pm"));
                Assert.Equal("20", PlayerPrefs.GetString("tr:ov:13:cs:pm"));
                Assert.Equal(2, TrackingStorage.GetInt(TrackingStorage.OverallValue.Sessions));
                Assert.Equal(1, TrackingStorage.GetInt(TrackingStorage.OverallValue.ActiveDays));
                Assert.True(TrackingStorage.GetFloat(TrackingStorage.OverallValue.Playtime) > 0);
            }
        }
    }
}
