using System.Collections.Generic;
using System.IO;
using RoR2;
using UnityEngine;

namespace ZabuzaMod.Modules
{
    // Every sound and voice line of the mod goes through here. The mod's own events play only
    // once its banks are loaded; until then the effects fall back to the game's own events and
    // the voice stays silent, since the game has no voice of his to stand in.
    public static class StormVoice
    {
        private static bool loaded;
        private static readonly Dictionary<string, int> turns = new Dictionary<string, int>();

        // The banks ship beside the mod's assembly.
        public static void Init(params string[] banks)
        {
            AkSoundEngine.AddBasePath(Path.GetDirectoryName(typeof(StormVoice).Assembly.Location));
            loaded = banks.Length > 0;
            foreach (string bank in banks)
            {
                if (AkSoundEngine.LoadBank(bank, out _) != AKRESULT.AK_Success)
                {
                    Log.Error($"failed to load soundbank {bank}");
                    loaded = false;
                }
            }
        }

        // Picks again on every call, so a sound heard twice need not be the same take.
        public static string Sfx(string[] pool, string fallback)
        {
            return loaded && pool.Length > 0 ? pool[Random.Range(0, pool.Length)] : fallback;
        }

        // chance thins out lines that would come on every swing; force lets a one-off line cut
        // off whatever the speaker is saying, where a bark waits its turn and is dropped.
        public static void Say(GameObject speaker, string[] lines, float chance = 1f, bool force = false)
        {
            if (!loaded || !speaker || lines.Length == 0 || chance < 1f && Random.value >= chance)
            {
                return;
            }
            VoiceBox.Speak(speaker, lines[Random.Range(0, lines.Length)], force);
        }

        // Goes through the pool in order rather than at random, keeping its place under key, so
        // a skill used again and again never repeats one line while another waits.
        public static void SayInTurn(GameObject speaker, string[] lines, string key, bool force)
        {
            if (!loaded || !speaker || lines.Length == 0)
            {
                return;
            }
            turns.TryGetValue(key, out int turn);
            if (VoiceBox.Speak(speaker, lines[turn % lines.Length], force))
            {
                turns[key] = turn + 1;
            }
        }
    }
}
