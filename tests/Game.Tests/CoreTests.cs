using System.Linq;
using Clicker.Core;
using MelriLor.Core.Storage;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class CoreTests
    {
        [Fact]
        public void BootLoadsDataAndReachesComplete()
        {
            using (var run = new GameRun())
            {
                Assert.Equal(App.LoadStep.Complete, App.CurrentLoadStep);
                Assert.Contains("App load step: LoadData", run.Log);
                Assert.Equal(4, App.Get<CreditsManager>().Credits.Count);
                Assert.Equal(CreditsDefinition.Type.Title, App.Get<CreditsManager>().Credits[0].CreditsType);
                Assert.True(App.Get<RemoteSettingsManager>().RemoteSettings.Settings.IsSavingProfileBackup);
            }
        }

        class Counter : IProfileDelegate
        {
            public int Count = 7;
            public void SaveProfile()
            {
                var data = KeyValueStorage.GrabDictionary("test:counter");
                data.BulkClear();
                data.BulkSet("count", Count);
                data.FinishBulk();
                KeyValueStorage.GrabList("test:list").Add("a");
            }
            public void LoadProfile()
            {
                DictionaryValue data;
                Count = KeyValueStorage.TryGetKeyValue("test:counter", out data) ? data.Get("count", -1) : -1;
            }
            public void PostLoadProfile() { }
        }

        [Fact]
        public void ProfileKeepsWhatWasSavedBeforeQuitAndMissingKeysReadTheirDefault()
        {
            var run = new GameRun();
            var counter = new Counter { Count = 42 };
            Profile.Instance.Register(counter);
            Assert.Equal(-1, counter.Count);
            counter.Count = 42;
            Profile.Instance.GetWallet(Currency.SoftCurrency).Add(125, EconomyTracking.Context.Courier);
            Profile.Instance.QueueSave(counter);
            run = run.Restart();
            using (run)
            {
                var loaded = new Counter();
                Profile.Instance.Register(loaded);
                Assert.Equal(42, loaded.Count);
                ListValue list;
                Assert.True(KeyValueStorage.TryGetKeyValue("test:list", out list));
                Assert.Equal("a", (string)list[0]);
                Assert.Equal(125, Profile.Instance.GetWallet(Currency.SoftCurrency).Value);
                Assert.Equal(5, (int)KeyValueStorage.GetValue("test:missing", 5));
            }
        }

        class Ticker : IUpdatable
        {
            public double Updated, Added;
            public void UpdateTime(double deltaTime) { Updated += deltaTime; }
            public void AddTime(double deltaTime) { Added += deltaTime; }
        }

        [Fact]
        public void RegisteredUpdatablesTickWhileWaitingAndAddTimeIgnoresNonPositiveTime()
        {
            using (var run = new GameRun())
            {
                var ticker = new Ticker();
                App.Get<UpdatableManager>().Register(ticker);
                run.Type("wait 2");
                Assert.InRange(ticker.Updated, 1.9, 2.1);
                App.Get<UpdatableManager>().AddTime(0);
                App.Get<UpdatableManager>().AddTime(-3);
                Assert.Equal(0, ticker.Added);
                App.Get<UpdatableManager>().AddTime(3);
                Assert.Equal(3, ticker.Added);
            }
        }

        [Fact]
        public void TypedActionsReachAManagerAndUnknownTargetsAreReported()
        {
            using (var run = new GameRun())
            {
                var ticker = new Ticker();
                App.Get<UpdatableManager>().Register(ticker);
                run.Type("UpdatableManager AddTime 4", "Nobody AddTime 1", "UpdatableManager Nothing");
                Assert.Equal(4, ticker.Added);
                Assert.Contains(run.Log, l => l.Contains("No object named Nobody"));
                Assert.Contains(run.Log, l => l.Contains("UpdatableManager has no method Nothing"));
                Assert.Equal(App.LoadStep.Complete, App.CurrentLoadStep);
            }
        }
    }
}
