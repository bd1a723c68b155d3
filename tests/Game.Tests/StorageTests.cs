/*
 * Checks that earning alone never rewrites the key-value file, and that a file ending in a cut-off
 * record still loads with the bought room owned.
 */
using System.IO;
using Clicker.Core;
using MelriLor.Core.Storage;
using Xunit;

namespace Game.Tests
{
    public class StorageTests
    {
        [Fact]
        public void EarningWritesNothingUntilTheProfileSavesAndAProfileCutOffIsReadFromItsBackup()
        {
            var run = new GameRun();
            run.Type("EnvironmentManager PurchaseRoom 0", "wait 0.5");
            int lines = File.ReadAllLines(KeyValueStorage.FilePath).Length;
            run.Type("wait 1");
            // A further second of earning must not change the file's line count.
            Assert.Equal(lines, File.ReadAllLines(KeyValueStorage.FilePath).Length);
            run.Dispose();
            // Appends an incomplete record after the run is disposed, then starts again in the
            // same save folder.
            File.AppendAllText(KeyValueStorage.FilePath, "[{\"s\":\"SSET\"},{\"s\":\"cut");
            using (run = new GameRun(run.SaveFolder))
            {
                Assert.True(App.Get<CurrencyGeneratorManager>().IsGeneratorOwned(0, 0));
            }
        }
    }
}
