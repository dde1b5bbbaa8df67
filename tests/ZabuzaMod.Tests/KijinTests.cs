/*
 * Checks the demon form bound to a keyboard key: its buff, attack speed, voice line, 60 s cooldown
 * and a mist that follows him. Each test stages a body and casts through Key, then advances time
 * with EngineHost.Advance and reads buffs, health, damage reports and HUD text. The key binding is
 * a shared config entry, so the test that rebinds it restores it in a finally block; language
 * switches are undone the same way. Later tests cover kill extensions, lifesteal, stripped force
 * and stuns, low-health fury, mastery from damage dealt and the HUD slot.
 */
using System.Linq;
using BepInEx.Configuration;
using RoR2;
using RoR2.UI;
using TMPro;
using UnityEngine;
using Xunit;
using ZabuzaMod.Survivors.Zabuza;
using ZabuzaMod.Survivors.Zabuza.Components;

namespace ZabuzaMod.Tests
{
    public class KijinTests
    {
        // A key press lasts one fixed step; the skill's state starts on the step after.
        private static void Key(KeyCode key)
        {
            GameHost.SetKey(key, true);
            EngineHost.Advance(Time.fixedDeltaTime);
            GameHost.SetKey(key, false);
            EngineHost.Advance(0.1f);
        }

        // A blow with force and the stun and goo flags, for the demon to strip when he is the victim.
        private static DamageReport Hit(CharacterBody attacker, CharacterBody victim, float damage, DamageSource source = DamageSource.NoneSpecified)
        {
            // Runs TakeDamage inside ModHost.Hits and keeps the first report, or null when the
            // blow produced none; a null attacker gives a hit with no source.
            return ModHost.Hits(() => victim.healthComponent.TakeDamage(new DamageInfo
            {
                attacker = attacker ? attacker.gameObject : null,
                damage = damage,
                position = victim.corePosition,
                force = Vector3.up * 1000f,
                damageType = new DamageTypeCombo { damageType = DamageType.Stun1s | DamageType.ClayGoo | DamageType.BypassArmor, damageSource = source },
            })).FirstOrDefault();
        }

        private static string SlotText(string child)
        {
            // The search includes inactive children, so the slot is found even while hidden;
            // Single fails the test if the HUD holds none or several.
            Transform slot = GameHost.hud.GetComponentsInChildren<Transform>(true).Single(t => t.name == "ZabuzaKijinSlot");
            return slot.Find(child).GetComponent<TextMeshProUGUI>().text;
        }

        [Fact]
        public void XCastsTheDemonWithItsSpeedVoiceAndAFollowingMist()
        {
            CharacterBody zabuza = ModHost.Stage();
            Key(KeyCode.X);
            Assert.True(zabuza.HasBuff(ZabuzaBuffs.kijinBuff));
            Assert.Equal(1.3f, zabuza.attackSpeed, 3);
            Assert.Contains("sound Play_Zabuza_Demon_0 ZabuzaBody", GameHost.Record);
            // Key advances one fixed step plus 0.1 s, so a 60 s cooldown already reads just under
            // 60 here.
            Assert.InRange(KijinController.SkillOf(zabuza).cooldownRemaining, 59f, 60f);
            // Walking right for a second carries him past x = 5, and the one following mist he
            // owns must sit at his x to one decimal and keep him hidden.
            GameHost.SetMove(Vector3.right);
            EngineHost.Advance(1f);
            GameHost.SetMove(Vector3.zero);
            MistZone mist = MistZone.all.Single(zone => zone.Owner == zabuza.gameObject && zone.follow);
            Assert.True(zabuza.footPosition.x > 5f);
            Assert.Equal(zabuza.footPosition.x, mist.transform.position.x, 1);
            Assert.True(zabuza.HasBuff(ZabuzaBuffs.hiddenBuff));
        }

        [Fact]
        public void TheKeyIsIgnoredInTheUiAndFollowsTheConfigFile()
        {
            CharacterBody zabuza = ModHost.Stage();
            // The bound value is saved first so the finally block can put it back for the other
            // tests, which all press X.
            KeyboardShortcut bound = KijinController.key.Value;
            try
            {
                // While any object is selected in the event system, as when typing in a chat box,
                // X must not cast; clearing the selection restores input.
                GameHost.localUser.eventSystem.SetSelectedGameObject(new GameObject("ChatBox"));
                Key(KeyCode.X);
                Assert.False(zabuza.HasBuff(ZabuzaBuffs.kijinBuff));
                GameHost.localUser.eventSystem.SetSelectedGameObject(null);

                // The rebinding shows on the slot label after a step; after it, X no longer casts
                // and Z does.
                KijinController.key.Value = new KeyboardShortcut(KeyCode.Z);
                EngineHost.Advance(0.1f);
                Assert.Equal("Z", SlotText("SkillKeyText"));
                Key(KeyCode.X);
                Assert.False(zabuza.HasBuff(ZabuzaBuffs.kijinBuff));
                Key(KeyCode.Z);
                Assert.True(zabuza.HasBuff(ZabuzaBuffs.kijinBuff));
            }
            finally
            {
                KijinController.key.Value = bound;
            }
        }

        [Fact]
        public void EachKillAddsASecondButNeverPastTwentyFourSeconds()
        {
            CharacterBody zabuza = ModHost.Stage();
            Key(KeyCode.X);
            Hit(zabuza, ModHost.Monster(new Vector3(0f, 0f, 30f), 10f), 100f);
            EngineHost.Advance(12.3f);
            Assert.True(zabuza.HasBuff(ZabuzaBuffs.kijinBuff));
            // The first kill has kept the buff alive through 12.3 s; these 15 kills would add 15 s
            // if nothing held them back.
            for (int i = 0; i < 15; i++)
            {
                Hit(zabuza, ModHost.Monster(new Vector3(i, 0f, 30f), 10f), 100f);
            }
            // About 23.4 s after the cast he is still the demon, and 0.8 s later he is not, so the
            // kills stopped at the 24 s cap.
            EngineHost.Advance(11f);
            Assert.True(zabuza.HasBuff(ZabuzaBuffs.kijinBuff));
            EngineHost.Advance(0.8f);
            Assert.False(zabuza.HasBuff(ZabuzaBuffs.kijinBuff));
        }

        [Fact]
        public void TheDemonHealsFifteenPercentOfHisDamageAndShrugsOffForceAndStuns()
        {
            CharacterBody zabuza = ModHost.Stage();
            CharacterBody monster = ModHost.Monster(new Vector3(0f, 0f, 30f));
            Key(KeyCode.X);
            // Leaving 50 health missing gives room for the whole heal, so it is not clipped at
            // full health.
            zabuza.healthComponent.health = zabuza.healthComponent.fullHealth - 50f;
            float before = zabuza.healthComponent.health;
            DamageReport hit = Hit(zabuza, monster, 100f);
            // The heal is checked against damageDealt rather than the 100 asked for, since what
            // landed is what the 15% is taken from.
            Assert.Equal(before + 0.15f * hit.damageDealt, zabuza.healthComponent.health, 2);

            // The monster's blow carries upward force and the Stun1s, ClayGoo and BypassArmor
            // flags; only BypassArmor and no force may reach him.
            DamageReport taken = Hit(monster, zabuza, 10f);
            Assert.Equal(Vector3.zero, taken.damageInfo.force);
            Assert.Equal(DamageType.BypassArmor, taken.damageInfo.damageType.damageType);
        }

        [Fact]
        public void FuryMakesHisSkillHitsHalfAgainAtAQuarterHealth()
        {
            CharacterBody zabuza = ModHost.Stage();
            // The monster has 100000 health, so it survives every hit and each damage figure is
            // read in full.
            CharacterBody monster = ModHost.Monster(new Vector3(0f, 0f, 30f), 100000f);
            Key(KeyCode.X);
            // The first hit from inside his mist is a silent kill, a crit; the next ones within 3 s are plain.
            Hit(zabuza, monster, 100f, DamageSource.Primary);
            Assert.Equal(100f, Hit(zabuza, monster, 100f, DamageSource.Primary).damageDealt, 2);
            // At exactly a quarter of full health, the same 100 primary hit lands as 150, half
            // again.
            zabuza.healthComponent.health = zabuza.healthComponent.fullHealth * 0.25f;
            Assert.Equal(150f, Hit(zabuza, monster, 100f, DamageSource.Primary).damageDealt, 2);
            // Not a skill hit: no fury.
            Assert.Equal(100f, Hit(zabuza, monster, 100f).damageDealt, 2);
        }

        [Fact]
        public void DamageDealtRaisesTheMasteryShownOnTheSlot()
        {
            CharacterBody zabuza = ModHost.Stage();
            // Taken before any mastery, so the later check sees only the bonus from the two
            // levels.
            float damage = zabuza.damage;
            // 5% of 8000 is 400 experience: 125 for the first level, 200 for the second, 75 left.
            Hit(zabuza, ModHost.Monster(new Vector3(0f, 0f, 30f), 100000f), 8000f);
            // Overkill counts only up to the victim's full health: 5 more.
            Hit(zabuza, ModHost.Monster(new Vector3(5f, 0f, 30f), 100f), 10000f);
            // Mastery lives on the master, not the body.
            KijinMastery mastery = zabuza.master.GetComponent<KijinMastery>();
            Assert.Equal(2, mastery.level);
            Assert.Equal(80f, mastery.experience, 2);
            EngineHost.Advance(0.1f);
            // After a step lets the stats recalculate, level 2 shows as 8% more damage, a "Lv2"
            // label and a cooldown scale of 1/1.025.
            Assert.Equal(damage * 1.08f, zabuza.damage, 3);
            Assert.Equal("X  Lv2", SlotText("SkillKeyText"));
            Assert.Equal(1f / 1.025f, KijinController.SkillOf(zabuza).cooldownScale, 4);
        }

        [Fact]
        public void TheSlotTintsCountsDownAndFlashesWhenReady()
        {
            CharacterBody zabuza = ModHost.Stage();
            Key(KeyCode.X);
            Transform slot = GameHost.hud.GetComponentsInChildren<Transform>(true).Single(t => t.name == "ZabuzaKijinSlot");
            // The slot sits above the HUD's skill icon at index 3.
            Assert.True(slot.localPosition.y > GameHost.hud.skillIcons[3].transform.localPosition.y);
            Assert.Equal(new Color(1f, 0.55f, 0.5f), slot.Find("IconPanel").GetComponent<UnityEngine.UI.Image>().color);
            // Right after the cast the count is blank, although the cooldown is already running.
            Assert.Equal("", SlotText("CooldownText"));
            EngineHost.Advance(13f);
            // After 13 s about 46.9 s of the cooldown remain, and the label shows 47.
            Assert.Equal("47", SlotText("CooldownText"));
            Assert.Equal("X", SlotText("SkillKeyText"));
            GameHost.SetLanguage("es-419");
            try
            {
                // The tooltip is rebuilt in the new language after a step; the finally block
                // restores English for later tests.
                EngineHost.Advance(0.1f);
                Assert.Contains("Maestría 0/40", slot.GetComponent<TooltipProvider>().overrideBodyText);
            }
            finally
            {
                GameHost.SetLanguage(RoR2.Language.english);
            }
            // The remaining 47 s end the cooldown: the refresh sound and the demon's ready line
            // both play, and the count clears.
            EngineHost.Advance(47f);
            Assert.Contains("sound Play_UI_cooldownRefresh RoR2Application", GameHost.Record);
            Assert.Contains("sound Play_Zabuza_DemonReady_0 ZabuzaBody", GameHost.Record);
            Assert.Equal("", SlotText("CooldownText"));
        }
    }
}
