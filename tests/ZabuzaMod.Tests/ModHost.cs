// Test helper: starts the mod once per process the way the example host does (BepInEx stand-in, content, run,
// stage, the player's Zabuza), and gives each test a fresh stage.
using System;
using System.Collections.Generic;
using System.IO;
using BepInEx.Bootstrap;
using RoR2;
using UnityEngine;
using Xunit;
using ZabuzaMod.Survivors.Zabuza;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZabuzaMod.Tests
{
    public static class ModHost
    {
        public static readonly string configFolder = Path.Combine(Path.GetTempPath(), "zabuza-tests-" + Environment.ProcessId);

        private static bool started;

        // The content is static in the game and in the mod, so the plug-in loads once; every test gets a new scene.
        public static void Start()
        {
            if (started)
            {
                return;
            }
            started = true;
            GameHost.Boot();
            Chainloader.LoadPlugins(typeof(ZabuzaSurvivor).Assembly, configFolder);
            GameHost.LoadContent();
        }

        // A new run and stage with Zabuza spawned for the player; by default the intro is played out first.
        public static CharacterBody Stage(DifficultyIndex difficulty = DifficultyIndex.Normal, bool skipIntro = true)
        {
            Start();
            EngineHost.Reset();
            GameHost.Record.Clear();
            GameHost.StartRun(difficulty);
            GameHost.BeginStage();
            CharacterBody zabuza = GameHost.SpawnPlayer(ZabuzaSurvivor.instance.bodyName);
            if (skipIntro)
            {
                EngineHost.Advance(6f);
            }
            return zabuza;
        }

        // No crit rolls, so each of his hits deals exactly its coefficient times his damage.
        public static CharacterBody NoCrit()
        {
            CharacterBody zabuza = Stage();
            zabuza.baseCrit = 0f;
            zabuza.RecalculateStats();
            return zabuza;
        }

        // The hits the game deals while the action runs.
        public static List<DamageReport> Hits(Action action)
        {
            var hits = new List<DamageReport>();
            GlobalEventManager.onServerDamageDealt += hits.Add;
            try
            {
                action();
            }
            finally
            {
                GlobalEventManager.onServerDamageDealt -= hits.Add;
            }
            return hits;
        }

        public static CharacterBody Monster(Vector3 feet, float health = 1000f, string body = "CommandoBody")
        {
            CharacterBody monster = GameHost.SpawnBody(body, TeamIndex.Monster, feet);
            monster.baseMaxHealth = health;
            monster.levelMaxHealth = 0f;
            monster.RecalculateStats();
            monster.healthComponent.health = monster.healthComponent.fullHealth;
            return monster;
        }

        // One press lasts one fixed step, as in the example host.
        public static void Press(SkillSlot slot)
        {
            GameHost.SetSkill(slot, true);
            EngineHost.Advance(Time.fixedDeltaTime);
            GameHost.SetSkill(slot, false);
        }
    }
}
