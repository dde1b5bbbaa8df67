/*
 * Names the survivor's voice events, grouped into one pool per situation, along with the bank and
 * file that hold them. Attack holds five events, Lobby three and Hurt two, and every other pool
 * holds a single event.
 */
using EntityStates;
using UnityEngine;
using UnityEngine.Networking;
using ZabuzaMod.Modules;
using ZabuzaMod.Modules.Survivors;

namespace ZabuzaMod.Survivors.Zabuza
{
    // The voice line event pools and the bank that holds them.
    public static class ZabuzaVoiceLines
    {
        /// <summary>
        /// The voice bank's name, followed by the file it is stored in.
        /// </summary>
        public const string bank = "Zabuza_Voices";
        public const string resource = "Zabuza_Voices.bnk";

        /// <summary>
        /// Every name follows Play_Zabuza_&lt;Situation&gt;_&lt;index&gt;, counting from 0.
        /// </summary>
        public static readonly string[] Attack =
        {
            "Play_Zabuza_Attack_0",
            "Play_Zabuza_Attack_1",
            "Play_Zabuza_Attack_2",
            "Play_Zabuza_Attack_3",
            "Play_Zabuza_Attack_4",
        };

        public static readonly string[] Dragon = { "Play_Zabuza_Dragon_0" };

        public static readonly string[] Mist = { "Play_Zabuza_Mist_0" };

        public static readonly string[] Decapitation = { "Play_Zabuza_Decapitation_0" };

        public static readonly string[] Demon = { "Play_Zabuza_Demon_0" };

        /// <summary>
        /// Kept apart from Demon, which names a separate single event.
        /// </summary>
        public static readonly string[] DemonReady = { "Play_Zabuza_DemonReady_0" };

        public static readonly string[] Intro = { "Play_Zabuza_Intro_0" };

        public static readonly string[] Lobby =
        {
            "Play_Zabuza_Lobby_0",
            "Play_Zabuza_Lobby_1",
            "Play_Zabuza_Lobby_2",
        };

        public static readonly string[] Hurt =
        {
            "Play_Zabuza_Hurt_0",
            "Play_Zabuza_Hurt_1",
        };

        public static readonly string[] Death = { "Play_Zabuza_Death_0" };
    }
}
