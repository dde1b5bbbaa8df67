using EntityStates;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using ZabuzaMod.Modules;
using ZabuzaMod.Modules.Survivors;

namespace ZabuzaMod.Survivors.Zabuza
{
    // The sound table: each property picks from its Sfx pool, with a vanilla event as the
    // fallback, and the vanilla soundbanks those fallbacks need.
    public static class ZabuzaSounds
    {
        /// <summary>
        /// Each property picks again on every read, so store the result if the same event name is
        /// needed twice.
        /// </summary>
        public static string swing => StormVoice.Sfx(ZabuzaSfx.Swing, "Play_merc_m1_hard_swing");

        public static string cut => StormVoice.Sfx(ZabuzaSfx.Cut, "Play_merc_sword_impact");

        public static string slam => StormVoice.Sfx(ZabuzaSfx.Slam, "Play_loader_R_variant_slam");

        public static string dragon => StormVoice.Sfx(ZabuzaSfx.Dragon, "Play_acrid_R_shoot");

        public static string splash => StormVoice.Sfx(ZabuzaSfx.Splash, "Play_acrid_m2_explode");

        public static string mist => StormVoice.Sfx(ZabuzaSfx.Mist, "Play_acrid_m2_shoot");

        public static string demon => StormVoice.Sfx(ZabuzaSfx.Demon, "Play_loader_R_activate");

        /// <summary>
        /// These banks hold the vanilla fallback events named above; if a fallback from another
        /// character is added, its bank has to be listed here too.
        /// </summary>
        public static readonly string[] soundbanks =
        {
            "char_Merc",
            "char_Loader",
            "char_Croco",
            "char_Mage",
            "char_Huntress",
        };
    }
}
