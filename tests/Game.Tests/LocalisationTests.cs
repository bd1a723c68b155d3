using MelriLor.Localisation;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class LocalisationTests
    {
        [Fact]
        public void KeyGivesTextInCurrentLanguageWithParametersAndSwitchesWithTheLanguage()
        {
            using (var run = new GameRun())
            {
                var localisation = Localisation.Instance;
                Assert.Equal("english", localisation.CurrentLanguage);
                Assert.Equal("Rank #5", localisation.TranslateWithParameter("PVP_TIER_RANK", 5));
                Assert.Equal("Crypt", localisation.Translate(LocalisationStrings.GetLocationName(0)));
                run.Type("Localisation SetLanguage german");
                Assert.Equal("Rang #5", localisation.TranslateWithParameter("PVP_TIER_RANK", 5));
                Assert.Equal("Waffenkammer", localisation.Translate(LocalisationStrings.GetRoomName(0, 1)));
            }
        }

        [Fact]
        public void MissingKeyGivesTheKeyAndUnknownLanguageChangesNothing()
        {
            using (var run = new GameRun())
            {
                run.Type("Localisation SetLanguage german", "Localisation SetLanguage klingon");
                Assert.Equal("german", Localisation.Instance.CurrentLanguage);
                Assert.Equal("NO_SUCH_KEY", Localisation.Instance.Translate("NO_SUCH_KEY"));
                Assert.Contains(run.Log, l => l.Contains("missing key NO_SUCH_KEY"));
                Assert.Equal("", Localisation.Instance.Translate(null));
            }
        }

        [Fact]
        public void ChosenLanguageIsKeptOverTheDeviceLanguageWhichPicksTheFirstStart()
        {
            Application.systemLanguage = SystemLanguage.German;
            try
            {
                var run = new GameRun();
                Assert.Equal("german", Localisation.Instance.CurrentLanguage);
                run.Type("Localisation SetLanguage english");
                using (run = run.Restart())
                {
                    Assert.Equal("english", Localisation.Instance.CurrentLanguage);
                }
            }
            finally
            {
                Application.systemLanguage = SystemLanguage.English;
            }
        }

        [Fact]
        public void NumbersFollowTheLanguagesCulture()
        {
            using (var run = new GameRun())
            {
                Assert.Equal("1,234,567", 1234567.ToStringStandard());
                run.Type("Localisation SetLanguage german");
                Assert.Equal("de-DE", LocalisationCultureInfo.CultureInfo.Name);
                Assert.Equal("1.234.567", 1234567L.ToStringStandard());
                Assert.Equal("Stufe 1.500", Localisation.Instance.TranslateWithParameter(LocalisationStrings.TournamentTier, 1500.ToStringStandard()));
            }
        }
    }
}
