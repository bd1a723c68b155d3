/*
 * Exercises localisation through a GameRun. Each test starts a game, reads translated strings,
 * images and number culture, and changes language by typing console commands such as "Localisation
 * SetLanguage german". Persistence is checked by restarting over the same save, where the chosen
 * language must reappear. Application.systemLanguage is static and shared by every test, so any
 * test that changes it must put back English afterwards.
 */
using MelriLor.Localisation;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class LocalisationTests
    {
        [Fact]
        public void KeyGivesTextInCurrentLanguageWithParametersAndSwitchesWithTheLanguage()
        {
            // The using block disposes the run even when an assertion throws.
            using (var run = new GameRun())
            {
                var localisation = Localisation.Instance;
                // The run starts in English because the device language is English unless a test
                // changes it, as the test at the bottom of the class does and then restores.
                Assert.Equal("english", localisation.CurrentLanguage);
                // TranslateWithParameter puts the argument into the key's text, so 5 gives "Rank
                // #5" here and "Rang #5" after the switch.
                Assert.Equal("Rank #5", localisation.TranslateWithParameter("PVP_TIER_RANK", 5));
                Assert.Equal("Crypt", localisation.Translate(LocalisationStrings.GetLocationName(0)));
                // The top bar shows the location's name by its key.
                var text = GameObject.Find("TopBarInEnvironmentLayer").transform.Find("Name").GetComponent<Text>();
                // The top bar shows the numbered name: location index 0 reads "1. Crypt", and
                // index 3 below reads "4. Thronhalle", so the number is the index plus one.
                Assert.Equal("1. Crypt", text.text);
                // Switching language also rewrites text already on screen, which is why the same
                // Text component, found before the switch, reads "1. Gruft" at the end.
                run.Type("Localisation SetLanguage german");
                Assert.Equal("Rang #5", localisation.TranslateWithParameter("PVP_TIER_RANK", 5));
                Assert.Equal("Waffenkammer", localisation.Translate(LocalisationStrings.GetRoomName(0, 1)));
                Assert.Equal("4. Thronhalle", localisation.Translate(LocalisationStrings.GetLocationNameNumbered(3)));
                Assert.Equal("1. Gruft", text.text);
            }
        }

        [Fact]
        public void ChangingLanguageSwapsArtAndCultureAndIsKept()
        {
            // There is no using here because the variable is replaced by Restart below, and the
            // using there disposes the restarted run.
            var run = new GameRun();
            // The prestige sequence's title: a localised image, sprite and material.
            var image = GameObject.Find("PrestigeTitle").GetComponent<Image>();
            var sprite = GameObject.Find("PrestigeTitleSprite").GetComponent<SpriteRenderer>();
            var renderer = GameObject.Find("PrestigeTitleMesh").GetComponent<Renderer>();
            // The short wait lets the localised title art load before its sprite name is read.
            run.Type("wait 0.1");
            Assert.Equal("logo_english", image.sprite.name);
            Assert.Equal("en-US", LocalisationCultureInfo.CultureInfo.Name);
            run.Type("Localisation SetLanguage german");
            Assert.Equal("logo_german", image.sprite.name);
            Assert.Equal("logo_german", sprite.sprite.name);
            // The SpriteRenderer's material swaps along with its sprite, and so does the mesh's
            // material.
            Assert.Equal("logo_material_german", sprite.material.name);
            Assert.Equal("logo_material_german", renderer.material.name);
            Assert.Equal("de-DE", LocalisationCultureInfo.CultureInfo.Name);
            // Each language's image and material bundles open.
            Assert.DoesNotContain(run.Log, l => l.Contains("Unable to open archive file"));
            using (run = run.Restart())
            {
                Assert.Equal("german", Localisation.Instance.CurrentLanguage);
                // After the restart, LocalisationImage looks up the "Logo" key in the saved
                // language without a new SetLanguage.
                Assert.Equal("logo_german", LocalisationImage.Instance.Translate("Logo").name);
                Assert.Equal("de-DE", LocalisationCultureInfo.CultureInfo.Name);
            }
        }

        [Fact]
        public void MissingKeyGivesTheKeyAndUnknownLanguageChangesNothing()
        {
            using (var run = new GameRun())
            {
                // The two commands run in order. The unknown language "klingon" is ignored, so
                // German from the first command stays current.
                run.Type("Localisation SetLanguage german", "Localisation SetLanguage klingon");
                Assert.Equal("german", Localisation.Instance.CurrentLanguage);
                // A missing key returns the key itself and writes a "missing key" line to the log
                // rather than throwing.
                Assert.Equal("NO_SUCH_KEY", Localisation.Instance.Translate("NO_SUCH_KEY"));
                Assert.Contains(run.Log, l => l.Contains("missing key NO_SUCH_KEY"));
                // A null key gives an empty string.
                Assert.Equal("", Localisation.Instance.Translate(null));
            }
        }

        [Fact]
        public void ChosenLanguageIsKeptOverTheDeviceLanguageWhichPicksTheFirstStart()
        {
            // The device language must be set before the GameRun is built, because it only chooses
            // the language on a first start with no saved choice.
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
                // Restored in finally, so later tests start in English even if an assertion above
                // fails.
                Application.systemLanguage = SystemLanguage.English;
            }
        }

        [Fact]
        public void NumbersFollowTheLanguagesCulture()
        {
            using (var run = new GameRun())
            {
                // English groups thousands with commas. ToStringStandard is used on both int and
                // long, and both follow the current culture.
                Assert.Equal("1,234,567", 1234567.ToStringStandard());
                run.Type("Localisation SetLanguage german");
                Assert.Equal("de-DE", LocalisationCultureInfo.CultureInfo.Name);
                Assert.Equal("1.234.567", 1234567L.ToStringStandard());
                // The number is formatted before it is put into the text, so the German grouping
                // "1.500" appears inside "Stufe 1.500".
                Assert.Equal("Stufe 1.500", Localisation.Instance.TranslateWithParameter(LocalisationStrings.TournamentTier, 1500.ToStringStandard()));
            }
        }
    }
}
