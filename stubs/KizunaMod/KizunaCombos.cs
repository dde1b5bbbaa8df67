// Stand-in for KizunaMod's combo table and the positions and times it gives the parts. The data is this stand-in's
// own, chosen so every part's events fall in the order the part expects and end before the combo does.
using System.Collections.Generic;
using UnityEngine;

namespace KizunaMod
{
    public static class KizunaCombos
    {
        internal static readonly Dictionary<string, KizunaCombo> table = new Dictionary<string, KizunaCombo>
        {
            // The dragon's rise (freeze - dragon - 0.35) is 0.65 s and the dive lands at dive + diveTime = impact.
            ["IceDragon"] = Combo("IceDragon", 10f, 4f,
                ("dragon", 0.5f), ("freeze", 1.5f), ("dive", 1.9f), ("impact", 2.25f), ("leap", 2.35f), ("burst", 2.95f),
                ("diveTime", 0.35f), ("domeRadius", 8f), ("impactRadius", 7f), ("impactDamage", 6f), ("finalDamage", 12f),
                ("apexHeight", 9f), ("apexBack", 2f)),
            // Six drowning ticks between prison and plunge; the casing bursts at geyser + 0.35, well before the end.
            ["WhirlpoolPrison"] = Combo("WhirlpoolPrison", 8f, 4f,
                ("seal", 0.3f), ("prison", 0.7f), ("plunge", 2.1f), ("geyser", 2.7f),
                ("prisonTicks", 6f), ("prisonRadius", 3.5f), ("prisonDamage", 1.2f), ("geyserHeight", 7f), ("finalDamage", 10f),
                ("prisonLift", 1.5f)),
            // His odd strikes land at 1.55, 2.25 and 2.95: shown 0.16 before, hidden 0.12 after, all before the drop.
            ["MistKumite"] = Combo("MistKumite", 9f, 4.6f,
                ("mist", 0.2f), ("vanish", 0.8f), ("drop", 3.4f), ("last", 3.9f),
                ("mistRadius", 9f), ("strikeReach", 4f), ("strikeDamage", 2.5f), ("dropHeight", 7f), ("finalDamage", 10f),
                ("strikes", 6f), ("strikeStart", 1.2f), ("strikeGap", 0.35f), ("strikeDistance", 2.5f)),
            // The rise ends 0.35 s before hold; the dive lands at dive + diveTime, when the flood starts.
            ["WaterKirin"] = Combo("WaterKirin", 10f, 3.8f,
                ("dragon", 0.5f), ("hold", 1.4f), ("dive", 1.8f), ("impact", 2.15f), ("flood", 2.15f), ("leap", 2.3f), ("burst", 2.9f),
                ("diveTime", 0.35f), ("impactRadius", 8f), ("impactDamage", 6f), ("floodRadius", 7f), ("finalDamage", 12f),
                ("apexHeight", 9f), ("apexBack", 2f)),
            // The dragon's whole flight is impact - dragon - 0.35; the leap runs from strike to last.
            ["UnquenchedFlames"] = Combo("UnquenchedFlames", 9f, 3.6f,
                ("dragon", 0.4f), ("impact", 1.3f), ("vanish", 1.6f), ("strike", 2.3f), ("last", 2.8f),
                ("steamRadius", 8f), ("impactRadius", 7f), ("impactDamage", 5f), ("finalDamage", 12f),
                ("killDistance", 4f), ("apexHeight", 9f), ("apexBack", 2f)),
            // The blade reaches the mark before the first hop; the last hop ends at 2.16, before the toss.
            ["FlashCleaver"] = Combo("FlashCleaver", 9f, 4f,
                ("throw", 0.4f), ("marked", 0.9f), ("leap", 2.2f), ("toss", 2.3f), ("catch", 2.75f), ("slam", 3.25f),
                ("hopTravel", 0.16f), ("hopGap", 0.3f), ("cutRadius", 4f), ("cutDamage", 3f), ("finalDamage", 10f),
                ("hops", 4f), ("hopStart", 1.1f), ("hopReach", 5f), ("catchHeight", 7f)),
            // The blade breaks at impact + 1 = 3.4, before the end.
            ["TruthCleaver"] = Combo("TruthCleaver", 10f, 3.8f,
                ("forge", 0.5f), ("mount", 1.1f), ("fall", 1.9f), ("impact", 2.4f), ("jump", 2.6f),
                ("bladeLength", 6f), ("finalDamage", 14f), ("hiltRise", 3f)),
            // The last blank bursts at 1.95 + 0.30 = 2.25, before the leap at last.
            ["ExecutionSwap"] = Combo("ExecutionSwap", 9f, 3.8f,
                ("clones", 0.4f), ("last", 2.6f), ("hit", 3.1f),
                ("cutRadius", 4f), ("cutDamage", 2.5f), ("finalDamage", 12f), ("sasukeSide", 3f),
                ("swaps", 4f), ("swapStart", 0.9f), ("swapGap", 0.35f), ("ringRadius", 3f)),
        };

        // Zabuza stands on the combo's left, standDistance back from the target, in every combo.
        private static KizunaCombo Combo(string name, float radius, float duration, params (string, float)[] keys)
        {
            var all = new List<(string, float)> { ("zabuzaSide", -3f), ("standDistance", 6f) };
            all.AddRange(keys);
            return new KizunaCombo(name, radius, duration, all.ToArray());
        }

        public static Vector3 IceDragonApex(KizunaCombo c, Vector3 target, Vector3 forward)
        {
            return target - forward * c["apexBack"] + Vector3.up * c["apexHeight"];
        }

        public static Vector3 PrisonCenter(KizunaCombo c, Vector3 target)
        {
            return target + Vector3.up * c["prisonLift"];
        }

        public static int MistStrikeCount(KizunaCombo c)
        {
            return Mathf.RoundToInt(c["strikes"]);
        }

        public static float MistStrikeTime(KizunaCombo c, int k)
        {
            return c["strikeStart"] + k * c["strikeGap"];
        }

        // The golden angle spreads the strikes around the target without two landing on the same side in a row.
        public static Vector3 MistStrikeSpot(KizunaCombo c, Vector3 target, Vector3 forward, int k)
        {
            var around = Quaternion.AngleAxis(k * 137.5f, Vector3.up) * -forward;
            return Kizuna.Ground(target + around * c["strikeDistance"], 3f, 6f);
        }

        public static int FlashHopCount(KizunaCombo c)
        {
            return Mathf.RoundToInt(c["hops"]);
        }

        public static float FlashHopTime(KizunaCombo c, int k)
        {
            return c["hopStart"] + k * c["hopGap"];
        }

        // Each hop crosses through the target at chest height, turned 70 degrees from the last and going the other way.
        public static void FlashHop(KizunaCombo c, Vector3 target, Vector3 forward, int k, ref Vector3 from, ref Vector3 to)
        {
            var way = Quaternion.AngleAxis(k * 70f, Vector3.up) * forward * (c["hopReach"] * (k % 2 == 0 ? 1f : -1f));
            var middle = target + Vector3.up * 1.2f;
            from = middle - way;
            to = middle + way;
        }

        public static Vector3 FlashCatchPoint(KizunaCombo c, Vector3 target)
        {
            return target + Vector3.up * c["catchHeight"];
        }

        // The blade waits where the first hop starts.
        public static Vector3 FlashMarkPoint(KizunaCombo c, Vector3 target, Vector3 forward)
        {
            Vector3 from = default, to = default;
            FlashHop(c, target, forward, 0, ref from, ref to);
            return from;
        }

        // The hilt hangs high until the fall, then eases down so the blade's lower part goes through the target at impact.
        public static Vector3 TruthHilt(KizunaCombo c, Vector3 target, float time)
        {
            var k = Mathf.Clamp01((time - c["fall"]) / Mathf.Max(0.05f, c["impact"] - c["fall"]));
            var height = Mathf.Lerp(c["bladeLength"] + c["hiltRise"], c["bladeLength"] * 0.55f, k * k * (3f - 2f * k));
            return target + Vector3.up * height;
        }

        public static Vector3 SilentKillSpot(KizunaCombo c, Vector3 target, Vector3 forward)
        {
            return Kizuna.Ground(target + forward * c["killDistance"], 3f, 6f);
        }

        public static int ExecutionCount(KizunaCombo c)
        {
            return Mathf.RoundToInt(c["swaps"]);
        }

        public static float ExecutionTime(KizunaCombo c, int k)
        {
            return c["swapStart"] + k * c["swapGap"];
        }

        // The ring starts 45 degrees off the heading, so no clone stands on the spot ExecutionBehind takes.
        public static Vector3 ExecutionSpot(KizunaCombo c, Vector3 target, Vector3 forward, int k)
        {
            var around = Quaternion.AngleAxis(45f + k * 360f / ExecutionCount(c), Vector3.up) * forward;
            return Kizuna.Ground(target + around * c["ringRadius"], 3f, 6f);
        }

        public static Vector3 ExecutionBehind(KizunaCombo c, Vector3 target, Vector3 forward)
        {
            return Kizuna.Ground(target + forward * c["ringRadius"], 3f, 6f);
        }
    }
}
