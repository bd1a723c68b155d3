using System.Collections.Generic;
using System.IO;
using Clicker.Core;
using MelriLor.Core.Storage;
using Xunit;

namespace Game.Tests
{
    public class StorageTests
    {
        [Fact]
        public void JournalReplaysListAndDictionaryCommandsAndSkipsThemWithoutAStoredValue()
        {
            using (var run = new GameRun())
            {
                var list = KeyValueStorage.GrabList("l");
                list.BulkAdd(1); list.BulkAdd(2); list.FinishBulk();
                list.Insert(0, 9);
                list.RemoveAt(2);
                var dict = KeyValueStorage.GrabDictionary("d");
                dict["a"] = 1;
                dict["a"] = 2;
                dict.Remove("missing");
                KeyValueStorage.SetValue("gone", true);
                KeyValueStorage.Remove("gone");
                KeyValueStorage.Flush();
                File.AppendAllText(KeyValueStorage.FilePath, "[{\"s\":\"LADD\"},{\"s\":\"nolist\"},{\"i\":3}]\n");
                KeyValueStorage.Load();
                ListValue loaded;
                Assert.True(KeyValueStorage.TryGetKeyValue("l", out loaded));
                Assert.Equal(new List<int> { 9, 1 }, new List<int> { loaded[0], loaded[1] });
                Assert.Equal(2, loaded.Count);
                Assert.Equal(2, KeyValueStorage.GrabDictionary("d").Get("a", 0));
                Assert.False(KeyValueStorage.Contains("gone"));
                Assert.False(KeyValueStorage.Contains("nolist"));
            }
        }

        [Fact]
        public void WalletSpendsOnlyWhatItCanAfford()
        {
            using (var run = new GameRun())
            {
                var wallet = Profile.Instance.GetWallet(Currency.PremiumCurrency);
                wallet.Set(10);
                Assert.False(wallet.Spend(11, EconomyTracking.Context.FOMO));
                Assert.Equal(10, wallet.Value);
                Assert.True(wallet.Spend(10, EconomyTracking.Context.FOMO));
                Assert.Equal(0, wallet.Value);
            }
        }

        [Fact]
        public void EarningWritesNothingUntilTheProfileSavesAndAProfileCutOffIsReadFromItsBackup()
        {
            var run = new GameRun();
            run.Type("EnvironmentManager PurchaseRoom 0", "wait 0.5");
            int lines = File.ReadAllLines(KeyValueStorage.FilePath).Length;
            run.Type("wait 1");
            Assert.Equal(lines, File.ReadAllLines(KeyValueStorage.FilePath).Length);
            run.Dispose();
            File.AppendAllText(KeyValueStorage.FilePath, "[{\"s\":\"SSET\"},{\"s\":\"cut");
            using (run = new GameRun(run.SaveFolder))
            {
                Assert.True(App.Get<CurrencyGeneratorManager>().IsGeneratorOwned(0, 0));
            }
        }
    }
}
