using System.Linq;
using RoR2;
using Xunit;
using ZabuzaMod.Survivors.Zabuza;

namespace ZabuzaMod.Tests
{
    public class StartTests
    {
        [Fact]
        public void PluginRegistersZabuzaWithPassiveAndFiveSkills()
        {
            ModHost.Start();
            SurvivorDef survivor = SurvivorCatalog.orderedSurvivorDefs.Single(def => def.bodyPrefab.name == "ZabuzaBody");
            Assert.Equal("Zabuza", Language.GetString(survivor.displayNameToken));
            Assert.True(ZabuzaSurvivor.IsZabuza(survivor.bodyPrefab.GetComponent<CharacterBody>()));
            SkillLocator locator = survivor.bodyPrefab.GetComponent<SkillLocator>();
            Assert.Equal("Demon of the Hidden Mist", Language.GetString(locator.passiveSkill.skillNameToken));
            string[] skills = survivor.bodyPrefab.GetComponents<GenericSkill>()
                .Select(skill => Language.GetString(skill.skillFamily.variants[0].skillDef.skillNameToken)).ToArray();
            Assert.Equal(new[] { "Kenjutsu", "Suiryudan", "Kirigakure no Jutsu", "Decapitation", "Kirigakure no Kijin" }, skills);
        }

        [Fact]
        public void FirstSwingHitsAMonsterForTwoHundredTwentyPercent()
        {
            CharacterBody zabuza = ModHost.Stage();
            // no crit, so the swing deals its coefficient times his damage
            zabuza.baseCrit = 0f;
            zabuza.RecalculateStats();
            CharacterBody monster = ModHost.Monster(new UnityEngine.Vector3(0f, 0f, 4f));
            DamageReport hit = null;
            void Seen(DamageReport report) => hit = hit ?? report;
            GlobalEventManager.onServerDamageDealt += Seen;
            try
            {
                ModHost.Press(SkillSlot.Primary);
                UnityEngine.EngineHost.Advance(1f);
            }
            finally
            {
                GlobalEventManager.onServerDamageDealt -= Seen;
            }
            Assert.NotNull(hit);
            Assert.Equal(zabuza, hit.attackerBody);
            Assert.Equal(monster, hit.victimBody);
            Assert.Equal(26.4f, hit.damageDealt, 2);
            Assert.True(R2API.DamageAPI.HasModdedDamageType(hit.damageInfo, ZabuzaDamage.cut));
            // a second of the monster's own regeneration follows the hit
            Assert.InRange(monster.healthComponent.health, 1000f - 26.4f, 1000f - 25f);
        }
    }
}
