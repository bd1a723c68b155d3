/*
 * Boots the game through GameRun and checks that loading completes and that typed lines reach
 * managers, with unknown targets only logged.
 */
using Xunit;

namespace Game.Tests
{
    public class CoreTests
    {
        /// <summary>
        /// The log records each load step, and the loaded data gives four credits entries, the
        /// first one a title.
        /// </summary>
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

        [Fact]
        public void TypedActionsReachAManagerAndUnknownTargetsAreReported()
        {
            using (var run = new GameRun())
            {
                // The -3 takes no gold back: 4 s at 1 gold a second gives 4. The unknown object
                // and the unknown method are logged, and the app stays at Complete.
                run.Type("EnvironmentManager PurchaseRoom 0", "UpdatableManager AddTime 4", "UpdatableManager AddTime -3", "Nobody AddTime 1", "UpdatableManager Nothing");
                // The room's 1 gold a second, for the time added and the frames the lines ran.
                Assert.InRange(Profile.Instance.GetWallet(Currency.SoftCurrency).Value, 4, 4.2);
                Assert.Contains(run.Log, l => l.Contains("No object named Nobody"));
                Assert.Contains(run.Log, l => l.Contains("UpdatableManager has no method Nothing"));
                Assert.Equal(App.LoadStep.Complete, App.CurrentLoadStep);
            }
        }
    }
}
