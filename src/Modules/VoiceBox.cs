using System.Runtime.CompilerServices;
using RoR2;
using UnityEngine;

namespace ZabuzaMod.Modules
{
    // One voice per speaker: a line holds its speaker for a while, so lines never talk over each
    // other. The speaker is only weakly held, so a destroyed body or display is not kept alive.
    public static class VoiceBox
    {
        // The banks tell nothing of a line's length; this covers the longest of his lines.
        private const float hold = 2.5f;

        private class Line
        {
            public uint playing;
            public float until;
        }

        private static readonly ConditionalWeakTable<GameObject, Line> lines = new ConditionalWeakTable<GameObject, Line>();

        public static bool Speak(GameObject speaker, string line, bool force)
        {
            Line current = lines.GetOrCreateValue(speaker);
            // Unscaled, so lines in menus (where time may stand still) still end.
            float now = Time.unscaledTime;
            if (now < current.until)
            {
                if (!force)
                {
                    return false;
                }
                AkSoundEngine.StopPlayingID(current.playing);
            }
            current.playing = Util.PlaySound(line, speaker);
            current.until = now + hold;
            return true;
        }

        // Called while the speaker is disabled or being destroyed, so it only needs the reference.
        public static void Hush(GameObject speaker)
        {
            if (lines.TryGetValue(speaker, out Line current) && Time.unscaledTime < current.until)
            {
                AkSoundEngine.StopPlayingID(current.playing);
                current.until = 0f;
            }
        }
    }
}
