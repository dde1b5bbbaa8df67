// Stand-in for R2API's RecalculateStatsAPI: CharacterBody.RecalculateStats raises GetStatCoefficients and applies
// what the handlers add.
namespace R2API
{
    public static class RecalculateStatsAPI
    {
        public delegate void StatHookEventHandler(RoR2.CharacterBody sender, StatHookEventArgs args);

        public static event StatHookEventHandler GetStatCoefficients;

        /// <summary>
        /// Only three of R2API's many stat fields exist here.
        /// </summary>
        public class StatHookEventArgs
        {
            public float damageMultAdd;
            public float attackSpeedMultAdd;
            public float moveSpeedMultAdd;
        }

        internal static StatHookEventArgs Collect(RoR2.CharacterBody body)
        {
            var args = new StatHookEventArgs();
            GetStatCoefficients?.Invoke(body, args);
            return args;
        }
    }
}
