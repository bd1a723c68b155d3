/*
 * Checks the couriers that appear after a room is bought. It covers their patrol and escape, and
 * the box that a tap drops and the pay it brings. Taps go either through a typed PresentManager
 * line or straight to TapPresent. Gold pay is checked against the reward's minute ranges times the
 * rooms' output per second, with allowance for the rooms' own earnings during the wait.
 */
using Clicker.Core;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class CourierTests
    {
        /// <summary>
        /// Reads a wallet's current balance.
        /// </summary>
        static double Wallet(Currency currency) { return Profile.Instance.GetWallet(currency).Value; }

        /// <summary>The first room bought, then the first basic courier (due 20 to 40 s in).</summary>
        static BasicCourierPresent FirstCourier(GameRun run)
        {
            // Waiting 41 s passes the whole 20 to 40 s window, so a courier must be out.
            run.Type("EnvironmentManager PurchaseRoom 0", "wait 41");
            var courier = Object.FindObjectOfType<BasicCourierPresent>();
            Assert.NotNull(courier);
            return courier;
        }

        [Fact]
        public void ACourierPatrolsBetweenItsPointsThenEscapesAndIsGone()
        {
            using (var run = new GameRun())
            {
                var courier = FirstCourier(run);
                var points = EnvironmentManager.EnvironmentPresent;
                bool movingLeft = courier.IsMovingLeft;
                int turns = 0;
                // At most 100 half-second steps while patrolling. The courier must stay between
                // the spawn points, give or take a unit, and each flip of IsMovingLeft counts as a
                // turn.
                for (int i = 0; i < 100 && courier.CurrentState == BasePresent.CourierState.Patrolling; i++)
                {
                    Assert.InRange(courier.transform.position.x, points.LeftSpawnLocation.position.x - 1, points.RightSpawnLocation.position.x + 1);
                    turns += courier.IsMovingLeft != movingLeft ? 1 : 0;
                    movingLeft = courier.IsMovingLeft;
                    run.Type("wait 0.5");
                }
                Assert.True(turns >= 2);
                Assert.Equal(BasePresent.CourierState.Escaping, courier.CurrentState);

                // Unity's FindObjectOfType skips inactive objects, so it finds nothing once the
                // courier is switched off.
                run.Type("wait 5");
                Assert.True(courier.IsFinished);
                Assert.False(courier.gameObject.activeSelf);
                Assert.Null(Object.FindObjectOfType<BasicCourierPresent>());
            }
        }

        [Fact]
        public void TappingABasicCourierDropsItsBoxAndPaysItOnce()
        {
            using (var run = new GameRun())
            {
                var courier = FirstCourier(run);
                var presents = App.Get<PresentManager>();
                var reward = App.Get<RewardManager>().FindReward(courier.Definition.RewardID);
                double rate = App.Get<CurrencyGeneratorManager>().CalculateTotalMultipliedOutputPerSecond(MultiplierTypes.OnlineSpellOrTrophy);
                double gold = Wallet(Currency.SoftCurrency), gems = Wallet(Currency.PremiumCurrency);

                var at = courier.transform.position;
                // Invariant formatting keeps decimal points, so the commas only separate x, y and
                // z.
                run.Type(System.FormattableString.Invariant($"PresentManager TapPresent {at.x},{at.y},{at.z}"));
                Assert.True(courier.Tapped);
                Assert.Equal(CourierPresent.BoxState.Dropping, courier.CurrentBoxState);
                run.Type("wait 1");
                Assert.True(courier.RewardGiven);
                // Minutes of the rooms' output, beside the second the rooms earned themselves.
                Assert.InRange(Wallet(Currency.SoftCurrency) - gold, reward.SoftCurrencyMinutesMin * 60 * rate, (reward.SoftCurrencyMinutesMax * 60 + 1.1) * rate);
                // Gems must fall in the reward's premium range.
                Assert.InRange(Wallet(Currency.PremiumCurrency) - gems, reward.PremiumCurrencyMin, reward.PremiumCurrencyMax);
                // Honest rewards stay under the premium threshold.
                Assert.Equal(0, App.Get<SecurityScoreManager>().SecurityScore);

                gold = Wallet(Currency.SoftCurrency);
                gems = Wallet(Currency.PremiumCurrency);
                // A second tap on the same courier returns false. The next second then adds only
                // about a second of the rooms' output, and no gems.
                Assert.False(presents.TapPresent(courier.transform.position));
                run.Type("wait 1");
                Assert.InRange(Wallet(Currency.SoftCurrency) - gold, 0, 1.1 * rate);
                Assert.Equal(gems, Wallet(Currency.PremiumCurrency));
            }
        }

        [Fact]
        public void ATapWhileAPopupIsOpenIsIgnored()
        {
            using (var run = new GameRun())
            {
                var courier = FirstCourier(run);
                run.Type("SceneTransitionManager ShowPopup PlayerLevel");
                // While the PlayerLevel popup is open, the tap neither marks the courier nor drops
                // its box.
                App.Get<PresentManager>().TapPresent(courier.transform.position);
                Assert.False(courier.Tapped);
                Assert.Equal(CourierPresent.BoxState.Idle, courier.CurrentBoxState);

                run.Type("SceneTransitionManager PopPopup");
                // Once the popup is popped, the same tap is accepted.
                Assert.True(App.Get<PresentManager>().TapPresent(courier.transform.position));
                Assert.True(courier.Tapped);
            }
        }

        [Fact]
        public void EachCourierOfASessionCanBeTappedAndPays()
        {
            using (var run = new GameRun())
            {
                run.Type("EnvironmentManager PurchaseRoom 0");
                double rate = App.Get<CurrencyGeneratorManager>().CalculateTotalMultipliedOutputPerSecond(MultiplierTypes.OnlineSpellOrTrophy);
                // Steps one second at a time, failing past 400 s, and taps the first untapped
                // courier until three have paid.
                for (int paid = 0, seconds = 0; paid < 3; seconds++)
                {
                    Assert.True(seconds < 400);
                    run.Type("wait 1");
                    var courier = System.Linq.Enumerable.FirstOrDefault(Object.FindObjectsOfType<BasicCourierPresent>(), c => !c.Tapped);
                    // Seconds with no untapped courier just move on.
                    if (courier == null) continue;
                    double gold = Wallet(Currency.SoftCurrency), gems = Wallet(Currency.PremiumCurrency);
                    var at = courier.transform.position;
                    run.Type(System.FormattableString.Invariant($"PresentManager TapPresent {at.x},{at.y},{at.z}"), "wait 1");
                    // A minute or more of the rooms' output, or gems.
                    Assert.True(Wallet(Currency.SoftCurrency) - gold > 30 * rate || Wallet(Currency.PremiumCurrency) > gems);
                    paid++;
                }
            }
        }
    }
}
