/*
 * Starts the mod once through ModHost and checks the registered survivor's name, passive, skill
 * families and KizunaMod key entry. It also checks that a first primary press against a nearby
 * monster yields one cut hit of the expected size.
 */
using System.Linq;
using KizunaMod;
using RoR2;
using Xunit;
using ZabuzaMod.Survivors.Zabuza;
using ZabuzaMod.Survivors.Zabuza.Components;

namespace ZabuzaMod.Tests
{
    public class StartTests
    {
        [Fact]
        public void PluginRegistersZabuzaWithPassiveAndFiveSkills()
        {
            ModHost.Start();
            // Single throws unless exactly one survivor uses the ZabuzaBody prefab, so a duplicate
            // registration also fails here.
            SurvivorDef survivor = SurvivorCatalog.orderedSurvivorDefs.Single(def => def.bodyPrefab.name == "ZabuzaBody");
            Assert.Equal("Zabuza", Language.GetString(survivor.displayNameToken));
            Assert.True(ZabuzaSurvivor.IsZabuza(survivor.bodyPrefab.GetComponent<CharacterBody>()));
            SkillLocator locator = survivor.bodyPrefab.GetComponent<SkillLocator>();
            Assert.Equal("Demon of the Hidden Mist", Language.GetString(locator.passiveSkill.skillNameToken));
            // GetComponents returns the GenericSkill components in the prefab's component order,
            // and only each family's first variant is read, so the expected array below fixes both
            // the names and their slot order.
            string[] skills = survivor.bodyPrefab.GetComponents<GenericSkill>()
                .Select(skill => Language.GetString(skill.skillFamily.variants[0].skillDef.skillNameToken)).ToArray();
            Assert.Equal(new[] { "Kenjutsu", "Suiryudan", "Kirigakure no Jutsu", "Decapitation", "Kirigakure no Kijin" }, skills);
            // KizunaMod's skill list names the demon and its key
            KizunaSkillKey demon = KizunaHost.Skills(ZabuzaSurvivor.instance.bodyName).Single();
            Assert.Equal("QUANENIA_ZABUZA_KIJIN_NAME", demon.nameToken);
            Assert.Equal(KijinController.KeyText(), demon.keyText);
        }

        [Fact]
        public void FirstSwingHitsAMonsterForTwoHundredTwentyPercent()
        {
            // The NoCrit body keeps damage fixed, so the exact value below holds without a crit
            // multiplier.
            CharacterBody zabuza = ModHost.NoCrit();
            CharacterBody monster = ModHost.Monster(new UnityEngine.Vector3(0f, 0f, 4f));
            DamageReport hit = ModHost.Hits(() =>
            {
                ModHost.Press(SkillSlot.Primary);
                UnityEngine.EngineHost.Advance(1f);
            }).First();
            Assert.Equal(zabuza, hit.attackerBody);
            Assert.Equal(monster, hit.victimBody);
            // 26.4 is 220% of a damage of 12, checked to two decimal places.
            Assert.Equal(26.4f, hit.damageDealt, 2);
            Assert.True(R2API.DamageAPI.HasModdedDamageType(hit.damageInfo, ZabuzaDamage.cut));
            // a second of the monster's own regeneration follows the hit
            Assert.InRange(monster.healthComponent.health, 1000f - 26.4f, 1000f - 25f);
        }
    }
}
