/*
 * Names the survivor's own sound events, grouped into one pool per action, along with the bank and
 * file that hold them; ZabuzaSounds passes each pool to StormVoice.Sfx together with a vanilla
 * fallback event.
 */
using UnityEngine;
using ZabuzaMod.Modules;

namespace ZabuzaMod.Survivors.Zabuza
{
    // The sound effect event pools and the bank that holds them.
    public static class ZabuzaSfx
    {
        /// <summary>
        /// The bank's name, followed by the file it is stored in.
        /// </summary>
        public const string bank = "Zabuza_Sfx";
        public const string resource = "Zabuza_Sfx.bnk";

        /// <summary>
        /// Slam and Mist hold two events and the other pools hold three; every name follows
        /// Play_ZabuzaSfx_&lt;Action&gt;_&lt;index&gt;, counting from 0.
        /// </summary>
        public static readonly string[] Swing = { "Play_ZabuzaSfx_Swing_0", "Play_ZabuzaSfx_Swing_1", "Play_ZabuzaSfx_Swing_2" };
        public static readonly string[] Cut = { "Play_ZabuzaSfx_Cut_0", "Play_ZabuzaSfx_Cut_1", "Play_ZabuzaSfx_Cut_2" };
        public static readonly string[] Slam = { "Play_ZabuzaSfx_Slam_0", "Play_ZabuzaSfx_Slam_1" };
        public static readonly string[] Dragon = { "Play_ZabuzaSfx_Dragon_0", "Play_ZabuzaSfx_Dragon_1", "Play_ZabuzaSfx_Dragon_2" };
        public static readonly string[] Splash = { "Play_ZabuzaSfx_Splash_0", "Play_ZabuzaSfx_Splash_1", "Play_ZabuzaSfx_Splash_2" };
        public static readonly string[] Mist = { "Play_ZabuzaSfx_Mist_0", "Play_ZabuzaSfx_Mist_1" };
        public static readonly string[] Demon = { "Play_ZabuzaSfx_Demon_0", "Play_ZabuzaSfx_Demon_1", "Play_ZabuzaSfx_Demon_2" };
    }
}
