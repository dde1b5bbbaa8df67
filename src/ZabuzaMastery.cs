/*
 * Defines the mastery achievement for ZabuzaBody, earned at a difficulty coefficient of 3. It also
 * lazily creates the matching unlockable along with English and Spanish name and description
 * strings.
 */
using RoR2;
using ZabuzaMod.Modules;
using ZabuzaMod.Modules.Achievements;

namespace ZabuzaMod.Survivors.Zabuza
{
    [RegisterAchievement(identifier, unlockableIdentifier, null, 10, null)]
    public class ZabuzaMastery : BaseMasteryAchievement
    {
        public const string identifier = "QuaneniaZabuzaClearGameMonsoon";
        public const string unlockableIdentifier = "Skins.Quanenia.Zabuza.Mastery";
        private static UnlockableDef unlockable;

        public override string RequiredCharacterBody => "ZabuzaBody";

        // Monsoon difficulty.
        public override float RequiredDifficultyCoefficient => 3;

        /// <summary>
        /// Only the first call creates the unlockable and its text. Later calls return the cached
        /// def and ignore their arguments.
        /// </summary>
        public static UnlockableDef Unlockable(string skinNameToken, UnityEngine.Sprite icon)
        {
            if (unlockable)
            {
                return unlockable;
            }

            unlockable = Content.CreateAndAddUnlockableDef(unlockableIdentifier, skinNameToken, icon);
            // The language token is built from the uppercased identifier with an ACHIEVEMENT_
            // prefix.
            string token = "ACHIEVEMENT_" + identifier.ToUpperInvariant();
            Modules.Language.Add(token + "_NAME", "Zabuza: Mastery");
            Modules.Language.Add(token + "_DESCRIPTION", "As Zabuza, beat the game or obliterate on Monsoon.");

            // The same Spanish strings are registered for both the es-419 and es-ES locales.
            string[] spanish = new[] { "es-419", "es-ES" };
            foreach (string language in spanish)
            {
                Modules.Language.Add(token + "_NAME", "Zabuza: Maestría", language);
                Modules.Language.Add(token + "_DESCRIPTION", "Con Zabuza, completa el juego o destrúyete en Monzón.", language);
            }

            return unlockable;
        }
    }
}
