/*
 * Registers the survivor's display text in English and then in Spanish, keyed by
 * ZabuzaSurvivor.ZABUZA_PREFIX plus a fixed suffix. Init runs AddEnglish and then AddSpanish, and
 * both add the same twenty suffixes: the English calls pass no language and the Spanish calls pass
 * a language code. Every number in the skill descriptions is formatted from a ZabuzaStaticValues
 * constant at registration time, either through P as a percentage or with a whole-number format,
 * so the text follows balance changes without editing the strings.
 */
using BepInEx.Configuration;
using R2API;
using System;
using System.Linq;
using ZabuzaMod.Modules;
using ZabuzaMod.Modules.Survivors;

namespace ZabuzaMod.Survivors.Zabuza
{
    // This class is used to apply tokens to the language file during survivor setup
    public static class ZabuzaTokens
    {
        // Damage numbers are written out from the ZabuzaStaticValues constants.
        private static string P(float coefficient)
        {
            // Turns a damage coefficient into a whole-number percentage without the % sign, which
            // each string adds itself: 2.2 gives "220" and 0.2 gives "20", so a value that needs a
            // fraction of a percent cannot be shown through here.
            return (100f * coefficient).ToString("0");
        }

        /// <summary>
        /// English goes first and Spanish second, and neither method reads anything the other
        /// writes, so the order only sets which keys are added first.
        /// </summary>
        public static void Init()
        {
            AddEnglish();
            AddSpanish();
        }

        private static void AddEnglish()
        {
            // ZabuzaSkins writes its skin token out as a literal, so the KIRI_SKIN_NAME key below
            // names that skin only while this prefix plus KIRI_SKIN_NAME spells the same string.
            string prefix = ZabuzaSurvivor.ZABUZA_PREFIX;
            // Each pair of newlines in the description leaves a blank line between the notes.
            string n = Environment.NewLine;

            // The opening sentence keeps the default colour, and the colour tag tints the four "<
            // ! >" notes that follow it.
            string desc = "Zabuza is a heavy swordsman who hunts inside his own mist, unseen, and feeds his blade with blood." +
             "<color=#CCD3E0>" + n + n +
             "< ! > Your dragon and your Kirigakure leave mist. Inside it, enemies far from you lose you, and your first cut on each is a sure crit." + n + n +
             "< ! > Every cut of the Kubikiribocho drinks Blood Iron (twice from wet enemies); the Decapitation spends it all." + n + n +
             "< ! > X awakens the demon: faster, unstoppable, drinking life, and stronger the closer you are to death." + n + n +
             "< ! > Chakra control: hold Jump against a wall to run on it." + n + n;

            Language.Add(prefix + "NAME", "Zabuza");
            Language.Add(prefix + "DESCRIPTION", desc);
            Language.Add(prefix + "SUBTITLE", "The Demon of the Hidden Mist");
            Language.Add(prefix + "LORE", "One of the Seven Swordsmen of the Mist, who tried to take his village's head and fled with a price on his own. Feared as the Demon, he killed in silence, inside the mist, with a blade that drinks the blood of what it cuts.");
            Language.Add(prefix + "OUTRO_FLAVOR", "..and so Zabuza left, the mist closing behind him.");
            Language.Add(prefix + "OUTRO_FAILURE", "..and so Zabuza fell, a demon to the very end.");
            Language.Add(prefix + "CLONE_NAME", "Water Clone");
            Language.Add(prefix + "KIRI_SKIN_NAME", "Kirigakure Uniform");

            // Passive.
            Language.Add(prefix + "PASSIVE_NAME", "Demon of the Hidden Mist");
            // The ":0" format prints the float constants as whole numbers (hiddenRange 10 gives
            // "10m", ironLifetime 10 gives "10s"), while the iron counts are ints and print as
            // they are, giving "1 (2 from a wet enemy)".
            Language.Add(prefix + "PASSIVE_DESCRIPTION",
                $"Inside <style=cIsUtility>your mist</style> (one at a time) enemies farther than {ZabuzaStaticValues.hiddenRange:0}m lose you. " +
                $"<style=cIsDamage>Silent Killing</style>: your first cut on each enemy from the mist is a <style=cIsDamage>sure crit</style>. " +
                $"<style=cIsHealth>Blood Iron</style>: every cut of the Kubikiribocho drinks {ZabuzaStaticValues.ironPerCut} ({ZabuzaStaticValues.ironPerWetCut} from a wet enemy), {ZabuzaStaticValues.ironLifetime:0}s each, no limit.");

            // Primary.
            Language.Add(prefix + "PRIMARY_KENJUTSU_NAME", "Kenjutsu");
            // Reads indices 0 to 2 of slashDamage, so that array needs at least three entries; the
            // third sweep is written as two hits, and 2.0 gives "2x200%", while the air slash
            // gives 180% and the dive gives 450% in 6m.
            Language.Add(prefix + "PRIMARY_KENJUTSU_DESCRIPTION",
                $"Three wide sweeps of the Kubikiribocho that cut everything in front of you: <style=cIsDamage>{P(ZabuzaStaticValues.slashDamage[0])}%</style>, <style=cIsDamage>{P(ZabuzaStaticValues.slashDamage[1])}%</style> and <style=cIsDamage>2x{P(ZabuzaStaticValues.slashDamage[2])}%</style>. " +
                $"In the air, <style=cIsDamage>{P(ZabuzaStaticValues.airSlashDamage)}%</style>; looking down, a <style=cIsDamage>dive</style> for <style=cIsDamage>{P(ZabuzaStaticValues.diveDamageCoefficient)}%</style> in {ZabuzaStaticValues.diveRadius:0}m.");

            // Secondary.
            Language.Add(prefix + "SECONDARY_DRAGON_NAME", "Suiryudan");
            // Only the damage figure is computed here, 9 giving 900%; the mist and the wet effect
            // are described in words alone.
            Language.Add(prefix + "SECONDARY_DRAGON_DESCRIPTION",
                $"A water dragon rams ahead: <style=cIsDamage>{P(ZabuzaStaticValues.dragonDamageCoefficient)}%</style> to everything in its way, leaving it <style=cIsUtility>wet</style>. It leaves <style=cIsUtility>mist</style> all along its way.");

            // Utility.
            Language.Add(prefix + "UTILITY_MIST_NAME", "Kirigakure no Jutsu");
            // With the current values this reads a 12m mist, 2s of invisibility, +30% speed, 150%
            // clone cuts and a 250% burst.
            Language.Add(prefix + "UTILITY_MIST_DESCRIPTION",
                $"Raise <style=cIsUtility>mist</style> around you ({ZabuzaStaticValues.mistStepRadius:0}m) and vanish for {ZabuzaStaticValues.invisibleDuration:0}s, <style=cIsUtility>+{P(ZabuzaStaticValues.invisibleSpeedBonus)}% speed</style>. " +
                $"A <style=cIsUtility>water clone</style> stays behind, drawing enemies and cutting for <style=cIsDamage>{P(ZabuzaStaticValues.cloneSlashDamage)}%</style>, then bursts for <style=cIsDamage>{P(ZabuzaStaticValues.cloneBurstDamage)}%</style>.");

            // Special.
            Language.Add(prefix + "SPECIAL_DECAPITATION_NAME", "Decapitation");
            // The heal per Iron is 0.005, which P's whole-number format cannot show, so it is
            // scaled by 100 and printed with "0.#", giving "0.5"; a whole value would print
            // without a decimal. The rest reads 600% in 7m, +50% per Iron, a 25m range and an
            // execute at 20% health.
            Language.Add(prefix + "SPECIAL_DECAPITATION_DESCRIPTION",
                $"Rush the enemy at your crosshair (or the nearest ahead, up to {ZabuzaStaticValues.decapitationRange:0}m, even in the air) and bring the blade down: <style=cIsDamage>{P(ZabuzaStaticValues.decapitationDamageCoefficient)}%</style> in {ZabuzaStaticValues.decapitationRadius:0}m, <style=cIsDamage>+{P(ZabuzaStaticValues.decapitationIronDamage)}%</style> per <style=cIsHealth>Blood Iron</style>, spending it all; <style=cIsHealing>heals {ZabuzaStaticValues.decapitationIronHeal * 100f:0.#}%</style> per Iron. " +
                $"Non-bosses left under <style=cIsHealth>{P(ZabuzaStaticValues.executeFraction)}% health</style> die.");

            // Special 2.
            Language.Add(prefix + "KIJIN_NAME", "Kirigakure no Kijin");
            // Durations print as whole seconds (12s, +1s, up to 24s), so a fractional constant
            // would show rounded; the three percentages read 30% attack speed, 15% lifesteal and
            // 50% damage.
            Language.Add(prefix + "KIJIN_DESCRIPTION",
                $"Become the demon for {ZabuzaStaticValues.kijinDuration:0}s (<style=cIsUtility>+{ZabuzaStaticValues.kijinKillExtension:0}s per kill</style>, up to {ZabuzaStaticValues.kijinMaxDuration:0}s): your mist goes with you, " +
                $"<style=cIsDamage>+{P(ZabuzaStaticValues.kijinAttackSpeed)}% attack speed</style>, <style=cIsHealing>{P(ZabuzaStaticValues.kijinLifesteal)}% lifesteal</style>, no stuns or knockback, and up to <style=cIsDamage>+{P(ZabuzaStaticValues.kijinLowHealthBonus)}% damage</style> the lower your health.");
        }

        // Spanish copies, the same texts for each of these languages.
        private static readonly string[] spanishLanguages = { "es-419", "es-ES" };

        /// <summary>
        /// Builds the Spanish copies once and adds them for every code in spanishLanguages, so
        /// es-419 and es-ES get identical strings, and a code added to that array gets the same
        /// set.
        /// </summary>
        private static void AddSpanish()
        {
            string prefix = ZabuzaSurvivor.ZABUZA_PREFIX;
            string n = Environment.NewLine;

            // Built once outside the loop and reused for each language; it uses the same colour
            // tag and blank-line layout as the English description.
            string desc = "Zabuza es un espadachín pesado que caza dentro de su niebla, sin ser visto, y alimenta su espada con sangre." +
             "<color=#CCD3E0>" + n + n +
             "< ! > Tu dragón y tu Kirigakure dejan niebla. Dentro, los enemigos lejanos te pierden y tu primer corte a cada uno es crítico seguro." + n + n +
             "< ! > Cada corte de la Kubikiribōchō bebe Hierro de sangre (el doble de enemigos mojados); la Decapitación lo gasta todo." + n + n +
             "< ! > La X despierta al demonio: más rápido, imparable, bebiendo vida y más fuerte cuanto más cerca de la muerte." + n + n +
             "< ! > Control del chakra: mantén Saltar contra una pared para correr por ella." + n + n;

            // Every Add in this loop passes the current language code, which keeps these entries
            // apart from the English ones that share the same keys.
            foreach (string language in spanishLanguages)
            {
                Language.Add(prefix + "NAME", "Zabuza", language);
                Language.Add(prefix + "DESCRIPTION", desc, language);
                Language.Add(prefix + "SUBTITLE", "El Demonio de la Niebla Oculta", language);
                Language.Add(prefix + "LORE", "Uno de los Siete Espadachines de la Niebla, que intentó acabar con el líder de su aldea y huyó con precio sobre su cabeza. Temido como el Demonio, mataba en silencio, dentro de la niebla, con una espada que bebe la sangre de lo que corta.", language);
                Language.Add(prefix + "OUTRO_FLAVOR", "..y así se fue Zabuza, cerrándose la niebla tras él.", language);
                Language.Add(prefix + "OUTRO_FAILURE", "..y así cayó Zabuza, un demonio hasta el final.", language);
                Language.Add(prefix + "CLONE_NAME", "Clon de agua", language);
                Language.Add(prefix + "KIRI_SKIN_NAME", "Uniforme de Kirigakure", language);

                Language.Add(prefix + "PASSIVE_NAME", "Demonio de la Niebla Oculta", language);
                // The numbers come from the same constants and formats as the English text, so
                // they cannot drift apart, but the wording is kept separately and a change to a
                // description has to be made in both methods.
                Language.Add(prefix + "PASSIVE_DESCRIPTION",
                    $"Dentro de <style=cIsUtility>tu niebla</style> (una a la vez) los enemigos a más de {ZabuzaStaticValues.hiddenRange:0}m te pierden. " +
                    $"<style=cIsDamage>Asesinato silencioso</style>: tu primer corte a cada enemigo desde la niebla es <style=cIsDamage>crítico seguro</style>. " +
                    $"<style=cIsHealth>Hierro de sangre</style>: cada corte de la Kubikiribōchō bebe {ZabuzaStaticValues.ironPerCut} ({ZabuzaStaticValues.ironPerWetCut} de un enemigo mojado), {ZabuzaStaticValues.ironLifetime:0}s cada uno, sin tope.", language);

                Language.Add(prefix + "PRIMARY_KENJUTSU_NAME", "Kenjutsu", language);
                // Reads the same three slashDamage entries as the English primary, so it shares
                // that array's length requirement.
                Language.Add(prefix + "PRIMARY_KENJUTSU_DESCRIPTION",
                    $"Tres tajos amplios de la Kubikiribōchō que cortan todo lo que tienes delante: <style=cIsDamage>{P(ZabuzaStaticValues.slashDamage[0])}%</style>, <style=cIsDamage>{P(ZabuzaStaticValues.slashDamage[1])}%</style> y <style=cIsDamage>2x{P(ZabuzaStaticValues.slashDamage[2])}%</style>. " +
                    $"En el aire, <style=cIsDamage>{P(ZabuzaStaticValues.airSlashDamage)}%</style>; mirando abajo, un <style=cIsDamage>picado</style> de <style=cIsDamage>{P(ZabuzaStaticValues.diveDamageCoefficient)}%</style> en {ZabuzaStaticValues.diveRadius:0}m.", language);

                Language.Add(prefix + "SECONDARY_DRAGON_NAME", "Suiryūdan", language);
                Language.Add(prefix + "SECONDARY_DRAGON_DESCRIPTION",
                    $"Un dragón de agua embiste hacia delante: <style=cIsDamage>{P(ZabuzaStaticValues.dragonDamageCoefficient)}%</style> a todo lo que pilla y lo deja <style=cIsUtility>mojado</style>. Deja <style=cIsUtility>niebla</style> por todo su recorrido.", language);

                Language.Add(prefix + "UTILITY_MIST_NAME", "Kirigakure no Jutsu", language);
                // Gives the same figures as the English utility: 12m, 2s, +30%, 150% and 250%.
                Language.Add(prefix + "UTILITY_MIST_DESCRIPTION",
                    $"Levanta <style=cIsUtility>niebla</style> a tu alrededor ({ZabuzaStaticValues.mistStepRadius:0}m) y desaparece {ZabuzaStaticValues.invisibleDuration:0}s, <style=cIsUtility>+{P(ZabuzaStaticValues.invisibleSpeedBonus)}% de velocidad</style>. " +
                    $"Un <style=cIsUtility>clon de agua</style> se queda atrás atrayendo a los enemigos y cortando por <style=cIsDamage>{P(ZabuzaStaticValues.cloneSlashDamage)}%</style>; al final revienta por <style=cIsDamage>{P(ZabuzaStaticValues.cloneBurstDamage)}%</style>.", language);

                Language.Add(prefix + "SPECIAL_DECAPITATION_NAME", "Decapitación", language);
                // Formats the heal per Iron with "0.#", the same way the English text does, so
                // both languages show "0.5".
                Language.Add(prefix + "SPECIAL_DECAPITATION_DESCRIPTION",
                    $"Abalánzate sobre el enemigo de la mira (o el más cercano delante, hasta {ZabuzaStaticValues.decapitationRange:0}m, también en el aire) y deja caer la espada: <style=cIsDamage>{P(ZabuzaStaticValues.decapitationDamageCoefficient)}%</style> en {ZabuzaStaticValues.decapitationRadius:0}m, <style=cIsDamage>+{P(ZabuzaStaticValues.decapitationIronDamage)}%</style> por <style=cIsHealth>Hierro de sangre</style>, gastándolo todo; <style=cIsHealing>cura un {ZabuzaStaticValues.decapitationIronHeal * 100f:0.#}%</style> por Hierro. " +
                    $"Los que no son jefes y quedan por debajo del <style=cIsHealth>{P(ZabuzaStaticValues.executeFraction)}% de vida</style> mueren.", language);

                Language.Add(prefix + "KIJIN_NAME", "Kirigakure no Kijin", language);
                // Uses the same whole-second formats and percentages as the English ult text.
                Language.Add(prefix + "KIJIN_DESCRIPTION",
                    $"Conviértete en el demonio {ZabuzaStaticValues.kijinDuration:0}s (<style=cIsUtility>+{ZabuzaStaticValues.kijinKillExtension:0}s por muerte</style>, hasta {ZabuzaStaticValues.kijinMaxDuration:0}s): tu niebla va contigo, " +
                    $"<style=cIsDamage>+{P(ZabuzaStaticValues.kijinAttackSpeed)}% de velocidad de ataque</style>, <style=cIsHealing>{P(ZabuzaStaticValues.kijinLifesteal)}% de robo de vida</style>, ni aturdimientos ni empujones, y hasta <style=cIsDamage>+{P(ZabuzaStaticValues.kijinLowHealthBonus)}% de daño</style> cuanta menos vida te queda.", language);
            }
        }
    }
}
