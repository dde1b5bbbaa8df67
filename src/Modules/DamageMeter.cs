using System;
using RoR2;

namespace ZabuzaMod.Modules
{
    // Reports every hit the survivor's bodies deal: the damage, what kind of hit it was and
    // what the body was carrying when it struck, one line each, for whoever listens.
    public static class DamageMeter
    {
        public static Func<DamageInfo, string> tag;
        public static Func<CharacterBody, string> bodyNote;

        public static event Action<DamageReport, string> Reported;

        private static string label;
        private static Func<CharacterBody, bool> isMine;

        public static void Init(string meterLabel, Func<CharacterBody, bool> mine)
        {
            label = meterLabel;
            isMine = mine;
            GlobalEventManager.onServerDamageDealt += OnServerDamageDealt;
        }

        private static void OnServerDamageDealt(DamageReport report)
        {
            CharacterBody attacker = Mine(report.attackerBody);
            if (!attacker)
            {
                return;
            }
            // An untagged hit reads as the plain label; the note starts with its own separator.
            string kind = tag?.Invoke(report.damageInfo);
            string line = label + " " + report.damageDealt.ToString("0.#")
                + (string.IsNullOrEmpty(kind) ? "" : ": " + kind)
                + (bodyNote?.Invoke(attacker) ?? "");
            Reported?.Invoke(report, line);
        }

        // A minion's hits count for the body that owns it, so a summon's tagged hits ("Water clone") reach the meter.
        private static CharacterBody Mine(CharacterBody body)
        {
            if (!body || isMine(body))
            {
                return body;
            }
            CharacterMaster owner = body.master && body.master.minionOwnership ? body.master.minionOwnership.ownerMaster : null;
            CharacterBody ownerBody = owner ? owner.GetBody() : null;
            return ownerBody && isMine(ownerBody) ? ownerBody : null;
        }
    }
}
