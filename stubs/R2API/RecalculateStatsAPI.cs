// Stand-in for R2API's RecalculateStatsAPI: CharacterBody.RecalculateStats raises GetStatCoefficients and applies
// what the handlers add.
namespace R2API
{
    public static class RecalculateStatsAPI
    {
        public delegate void StatHookEventHandler(RoR2.CharacterBody sender, StatHookEventArgs args);

        public static event StatHookEventHandler GetStatCoefficients;

        public class StatHookEventArgs
        {
            public float baseDamageAdd;
            public float damageMultAdd;
            public float baseAttackSpeedAdd;
            public float attackSpeedMultAdd;
            public float baseMoveSpeedAdd;
            public float moveSpeedMultAdd;
            public float critAdd;
            public float armorAdd;
            public float baseRegenAdd;
            public float regenMultAdd;
        }

        internal static StatHookEventArgs Collect(RoR2.CharacterBody body)
        {
            var args = new StatHookEventArgs();
            GetStatCoefficients?.Invoke(body, args);
            return args;
        }
    }
}
