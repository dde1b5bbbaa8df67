/*
 * Checks how an AI-driven Zabuza body behaves when it is placed on the player team, away from the
 * player, and stepped past its spawn. The first test samples the named state machines on every
 * fixed step and records each change of state in order. It then checks the order in which skills
 * were used, how close the bot got and whether the monster was damaged. The theory empties the
 * stock of chosen skill slots, places a monster at a set distance, and reads which skill button
 * the bot presses first and where it moves.
 */
using System.Collections.Generic;
using System.Linq;
using RoR2;
using UnityEngine;
using Xunit;
using ZabuzaMod.Survivors.Zabuza;

namespace ZabuzaMod.Tests
{
    public class AiTests
    {
        /// <summary>
        /// These are the custom names of the state machines that are sampled. The order only sets
        /// how changes that happen on the same step are appended.
        /// </summary>
        private static readonly string[] machines = { "Body", "Weapon", "Slide", "Kijin" };

        // A bot Zabuza on the player's side, away from the player, done with its spawn.
        private static CharacterBody Bot()
        {
            ModHost.Stage();
            CharacterBody bot = GameHost.SpawnBody(ZabuzaSurvivor.instance.bodyName, TeamIndex.Player, new Vector3(40f, 0f, 0f));
            EngineHost.Advance(2f);
            return bot;
        }

        [Fact]
        public void BotClosesInWithDragonAndDecapitationThenSwingsAndCastsTheDemon()
        {
            CharacterBody bot = Bot();
            CharacterBody monster = ModHost.Monster(bot.footPosition + new Vector3(0f, 0f, 20f), 5000f);
            var used = new List<string>();
            var last = new Dictionary<string, string>();
            // The loop runs 480 steps of one fixed delta each, with the four machines sampled
            // after every step.
            for (int step = 0; step < 8 * 60; step++)
            {
                EngineHost.Advance(Time.fixedDeltaTime);
                foreach (string machine in machines)
                {
                    string state = EntityStateMachine.FindByCustomName(bot.gameObject, machine).state.GetType().Name;
                    // A state is appended only when it differs from that machine's last sample. So
                    // used lists transitions in order, a state that comes back is listed again,
                    // and IndexOf finds its first use.
                    if (!last.TryGetValue(machine, out string was) || was != state)
                    {
                        used.Add(state);
                    }
                    last[machine] = state;
                }
            }
            int dragon = used.IndexOf("WaterDragon");
            int decapitation = used.IndexOf("Decapitation");
            // The range 0 to decapitation-1 needs WaterDragon to be present and first; if
            // Decapitation never ran, its index -1 makes the range 0 to -2, which fails.
            Assert.InRange(dragon, 0, decapitation - 1);
            // Slash must first appear after Decapitation. The upper bound used.Count is past every
            // index, so it only bounds the search.
            Assert.InRange(used.IndexOf("Slash"), decapitation + 1, used.Count);
            Assert.Contains("KijinAwaken", used);
            Assert.InRange(Vector3.Distance(bot.footPosition, monster.footPosition), 0f, 5f);
            Assert.True(monster.healthComponent.health < 5000f);
        }

        /// <summary>
        /// In each row the first slot is the expected press and any others go to spent. At 40 m
        /// nothing is pressed. At 7 m with Special empty, Utility is pressed. At 3 m with Special
        /// and Utility empty, Primary is pressed.
        /// </summary>
        [Theory]
        [InlineData(40f, SkillSlot.None)]
        [InlineData(7f, SkillSlot.Utility, SkillSlot.Special)]
        [InlineData(3f, SkillSlot.Primary, SkillSlot.Special, SkillSlot.Utility)]
        public void DriverFollowsTheDistance(float distance, SkillSlot expected, params SkillSlot[] spent)
        {
            CharacterBody bot = Bot();
            foreach (SkillSlot slot in spent)
            {
                bot.skillLocator.GetSkill(slot).stock = 0;
            }
            ModHost.Monster(bot.footPosition + new Vector3(0f, 0f, distance));
            InputBankTest bank = bot.inputBank;
            SkillSlot pressed = SkillSlot.None;
            // Stepping stops on the first step with any skill button down, after at most 30 steps.
            // If several are down at once, the lowest one counts.
            for (int step = 0; step < 30 && pressed == SkillSlot.None; step++)
            {
                EngineHost.Advance(Time.fixedDeltaTime);
                bool[] down = { bank.skill1.down, bank.skill2.down, bank.skill3.down, bank.skill4.down };
                // The index of the first button down, 0 to 3 for skill1 to skill4, is cast to
                // SkillSlot. Any step with none down stays None.
                pressed = down.Contains(true) ? (SkillSlot)System.Array.IndexOf(down, true) : SkillSlot.None;
            }
            Assert.Equal(expected, pressed);
            // every driver chases the enemy
            Assert.True(bank.moveVector.z > 0.9f);
        }
    }
}
