/*
 * Covers the survivor outside a stage. At character select, the display has the model's scale and
 * skins and says one delayed voice line that stops when the screen closes. Every name and
 * description token must resolve in English and in both Spanish locales. Each skin must switch on
 * its own body object, and only the right run ending may unlock the mastery skin. Language changes
 * are undone in finally blocks so later tests read English.
 */
using System.Linq;
using RoR2;
using UnityEngine;
using Xunit;
using ZabuzaMod.Survivors.Zabuza;

namespace ZabuzaMod.Tests
{
    public class LobbyTests
    {
        private const string prefix = "QUANENIA_ZABUZA_";
        /// <summary>
        /// Achievement tokens use their own prefix, with NAME and DESCRIPTION appended.
        /// </summary>
        private const string achievement = "ACHIEVEMENT_QUANENIAZABUZACLEARGAMEMONSOON_";

        [Fact]
        public void CharacterSelectShowsTheDisplayAndSaysALobbyLineThenHushesIt()
        {
            ModHost.Stage(skipIntro: false);
            GameObject display = GameHost.ShowCharacterSelect(ZabuzaSurvivor.instance.bodyName);
            Assert.Equal(Vector3.one * 1.17f, display.transform.localScale);
            Assert.Equal(ZabuzaSkins.skins, display.GetComponent<ModelSkinController>().skins);
            // No lobby line has played by 0.2 s and exactly one has by 0.3 s, played on the
            // display object, so the delay falls between the two.
            EngineHost.Advance(0.2f);
            Assert.DoesNotContain(GameHost.Record, line => line.StartsWith("sound Play_Zabuza_Lobby_"));
            EngineHost.Advance(0.1f);
            Assert.Single(GameHost.Record, line => line.StartsWith("sound Play_Zabuza_Lobby_") && line.EndsWith(" ZabuzaDisplay"));
            GameHost.HideCharacterSelect();
            // Hiding the screen must leave a stop as the last recorded entry, cutting the line
            // off.
            Assert.StartsWith("sound stop #", GameHost.Record.Last());
        }

        [Fact]
        public void EveryTokenResolvesInEnglishAndBothSpanishes()
        {
            ModHost.Start();
            // Tokens in `same` keep identical text in every language; those in `translated` must
            // differ from English.
            string[] same = { "NAME", "PRIMARY_KENJUTSU_NAME", "UTILITY_MIST_NAME", "KIJIN_NAME" };
            string[] translated = { "DESCRIPTION", "SUBTITLE", "LORE", "CLONE_NAME", "OUTRO_FLAVOR", "OUTRO_FAILURE", "KIRI_SKIN_NAME", "PASSIVE_NAME",
                "PASSIVE_DESCRIPTION", "PRIMARY_KENJUTSU_DESCRIPTION", "SECONDARY_DRAGON_NAME", "SECONDARY_DRAGON_DESCRIPTION",
                "UTILITY_MIST_DESCRIPTION", "SPECIAL_DECAPITATION_NAME", "SPECIAL_DECAPITATION_DESCRIPTION", "KIJIN_DESCRIPTION" };
            // The `same` tokens come first, so an index below same.Length tells the two kinds
            // apart in the loop; the two achievement tokens come last and must be translated.
            string[] tokens = same.Concat(translated).Select(t => prefix + t).Concat(new[] { achievement + "NAME", achievement + "DESCRIPTION" }).ToArray();
            try
            {
                // The English texts are captured before any language switch, to compare against.
                string[] english = tokens.Select(Language.GetString).ToArray();
                Assert.Equal("The Demon of the Hidden Mist", Language.GetString(prefix + "SUBTITLE"));
                Assert.Contains("600%</style> in 7m", Language.GetString(prefix + "SPECIAL_DECAPITATION_DESCRIPTION"));
                // the heal is a fraction of a percent, which the whole-percent format would round to 1
                Assert.Contains("heals 0.5%", Language.GetString(prefix + "SPECIAL_DECAPITATION_DESCRIPTION"));
                // The expected percent is derived from the coefficient with no decimals, so the
                // test follows any change to it.
                Assert.Contains((100f * ZabuzaStaticValues.dragonDamageCoefficient).ToString("0") + "%", Language.GetString(prefix + "SECONDARY_DRAGON_DESCRIPTION"));
                foreach (string spanish in new[] { "es-419", "es-ES" })
                {
                    GameHost.SetLanguage(spanish);
                    Assert.Equal("El Demonio de la Niebla Oculta", Language.GetString(prefix + "SUBTITLE"));
                    Assert.Contains("cura un 0.5%", Language.GetString(prefix + "SPECIAL_DECAPITATION_DESCRIPTION"));
                    Assert.Equal("Zabuza: Maestría", Language.GetString(achievement + "NAME"));
                    for (int i = 0; i < tokens.Length; i++)
                    {
                        // A token that comes back unchanged has no text in that language.
                        Assert.NotEqual(tokens[i], Language.GetString(tokens[i]));
                        Assert.Equal(i < same.Length, english[i] == Language.GetString(tokens[i]));
                    }
                }
            }
            finally
            {
                GameHost.SetLanguage(Language.english);
            }
        }

        [Fact]
        public void EachSkinShowsItsBodyAndHidesTheOther()
        {
            CharacterBody zabuza = ModHost.Stage();
            ModelSkinController model = zabuza.modelLocator.modelTransform.GetComponent<ModelSkinController>();
            // Parts reports ZabuzaBody then ZabuzaKiriBody: skin 0 shows the first, skin 1 the
            // second, and reapplying 0 checks that switching back works.
            Assert.Equal(new[] { true, false }, Parts(model));
            model.ApplySkin(1);
            Assert.Equal(new[] { false, true }, Parts(model));
            model.ApplySkin(0);
            Assert.Equal(new[] { true, false }, Parts(model));
        }

        // The achievement is earned once per process, so every run that must not earn it comes before the one that does.
        [Fact]
        public void OnlyAMonsoonWinOrObliterationAsZabuzaUnlocksTheUniform()
        {
            ModHost.Start();
            UserProfile profile = GameHost.localUser.userProfile;
            Assert.False(profile.HasUnlockable(ZabuzaMastery.unlockableIdentifier));
            // A Normal win, a Hard loss and a Hard win with a CommandoBody player spawned must all
            // leave it locked.
            ModHost.Stage(DifficultyIndex.Normal, false);
            GameHost.EndRun(true);
            ModHost.Stage(DifficultyIndex.Hard, false);
            GameHost.EndRun(false);
            ModHost.Stage(DifficultyIndex.Hard, false);
            GameHost.SpawnPlayer("CommandoBody");
            GameHost.EndRun(true);
            Assert.False(profile.HasUnlockable(ZabuzaMastery.unlockableIdentifier));
            ModHost.Stage(DifficultyIndex.Hard, false);
            // Ending a Hard run without a win but with the second flag set, which the test's name
            // calls obliteration, is what earns it.
            GameHost.EndRun(false, true);
            Assert.True(profile.HasUnlockable(ZabuzaMastery.unlockableIdentifier));
            Assert.Contains("unlocked Skins.Quanenia.Zabuza.Mastery (Kirigakure Uniform)", GameHost.Record);
        }

        /// <summary>
        /// Find returns the named child under the model, and a missing one throws, failing the
        /// test.
        /// </summary>
        private static bool[] Parts(ModelSkinController model) =>
            new[] { "ZabuzaBody", "ZabuzaKiriBody" }.Select(name => model.transform.Find(name).gameObject.activeSelf).ToArray();
    }
}
