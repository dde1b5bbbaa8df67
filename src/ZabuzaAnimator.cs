/*
 * Holds the animator layer and parameter names and the clip names for the slash combos. It also
 * keeps a table of base clip lengths in seconds that ClipLength looks up by name.
 */
using System.Collections.Generic;

namespace ZabuzaMod.Survivors.Zabuza
{
    public static class ZabuzaAnimator
    {
        // Layer and rate paths on the animator.
        public const string FullBody = "FullBody, Override";
        public const string Rate = "Roll.playbackRate";
        public const string Gesture = "Gesture, Override";
        public const string GestureRate = "ThrowBomb.playbackRate";
        public const string FaceLayer = "Face, Override";

        // Clip names for the standard attacks.
        public static readonly string[] SlashStates = new string[] { "Slash1", "Slash2", "Slash3" };
        public static readonly string[] AirSlashStates = new string[] { "AirSlash1", "AirSlash2" };

        // Base clip lengths in seconds.
        private static readonly Dictionary<string, float> clipLengths = new Dictionary<string, float>
        {
            { "Slash1", 0.8666667f },
            { "Slash2", 1f },
            { "Slash3", 1.1333333f },
            { "AirSlash1", 0.73333335f },
            { "AirSlash2", 0.6f },
            { "DiveStart", 0.36666667f },
            { "DiveFall", 1.3333334f },
            { "DiveLand", 0.73333335f },
            { "Dragon", 0.53333336f },
            { "MistSeal", 0.73333335f },
            { "Decapitation", 1.3333334f },
            { "Awaken", 1.3333334f },
            { "Arrive", 0.6333333f },
            { "Point", 1.7333333f }
        };

        /// <summary>
        /// ClipLength falls back to 1 second for any name not in the table, and it raises no error.
        /// For example, "Slash3" returns 1.1333333, while an unknown name such as "Spin" returns 1.
        /// </summary>
        public static float ClipLength(string clip)
        {
            float length;
            return clipLengths.TryGetValue(clip, out length) ? length : 1f;
        }
    }
}
