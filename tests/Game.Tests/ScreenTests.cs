using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class ScreenTests
    {
        [Fact]
        public void DarkenatorShowsUntilAFlagHidesItAndReturnsWhenEveryHidingFlagShowsIt()
        {
            using (new GameRun())
            {
                var darkenator = App.Get<FullScreenDarkenator>();
                Assert.False(darkenator.gameObject.activeSelf);

                darkenator.ShowDarkenator(DarkenatorFlag.PurchaseManager);
                Assert.True(darkenator.gameObject.activeSelf);
                Assert.NotNull(GameObject.Find("Darkenator"));

                darkenator.HideDarkenator(DarkenatorFlag.PurchaseManager);
                darkenator.HideDarkenator(DarkenatorFlag.AdvertisingManager);
                darkenator.ShowDarkenator(DarkenatorFlag.PurchaseManager);
                Assert.False(darkenator.gameObject.activeSelf);

                darkenator.ShowDarkenator(DarkenatorFlag.AdvertisingManager);
                darkenator.ShowSpinner(DarkenatorFlag.AdvertisingManager);
                Assert.NotNull(GameObject.Find("Spinner"));
                // The layer stays while the spinner still shows.
                darkenator.HideDarkenator(DarkenatorFlag.AdvertisingManager);
                Assert.Null(GameObject.Find("Darkenator"));
                Assert.True(darkenator.gameObject.activeSelf);
                darkenator.HideSpinner(DarkenatorFlag.AdvertisingManager);
                Assert.False(darkenator.gameObject.activeSelf);
            }
        }

        [Fact]
        public void CountBadgeShowsItsCountAndFillBarShowsItsPercentage()
        {
            using (new GameRun())
            {
                var badge = new GameObject("Badge").AddComponent<CountBadge>();
                var text = new GameObject("Count").AddComponent<Text>();
                Set(badge, "m_text", text);
                badge.SetCount(3);
                Assert.Equal("3", text.text);
                badge.SetCount(12);
                Assert.Equal("9+", text.text);

                var bar = new GameObject("Bar").AddComponent<PercentageFillBar>();
                var fill = (RectTransform)new GameObject("Fill").transform;
                var bounds = (RectTransform)new GameObject("Bounds").transform;
                fill.sizeDelta = new Vector2(0, 20);
                bounds.sizeDelta = new Vector2(200, 30);
                Set(bar, "m_horizontalFill", true);
                Set(bar, "m_fillImage", fill);
                Set(bar, "m_boundsRect", bounds);
                bar.SetPercentage(0.25f);
                Assert.Equal(new Vector2(50, 20), fill.sizeDelta);
                bar.SetPercentage(1.5f);
                Assert.Equal(new Vector2(200, 20), fill.sizeDelta);
            }
        }

        static void Set(object target, string field, object value)
        {
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
        }
    }
}
