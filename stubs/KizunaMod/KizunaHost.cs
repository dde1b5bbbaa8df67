// Stand-in for what KizunaMod and the partner mods would do around the project: start a combo between bodies on a
// target, and play a partner mod (its checks, counts, shared effects, reacting bodies and signals). Host entry only.
using System.Collections.Generic;
using EntityStates;
using RoR2;
using UnityEngine;

namespace KizunaMod
{
    public static class KizunaHost
    {
        private static readonly Dictionary<string, HashSet<CharacterBody>> checks = new Dictionary<string, HashSet<CharacterBody>>();

        // Every participant with a part registered for the combo has it set on its "Body" machine; the rest are left alone.
        public static bool StartCombo(string combo, CharacterBody zabuza, CharacterBody[] partners, CharacterBody target)
        {
            if (!zabuza || !target || !KizunaCombos.table.TryGetValue(combo, out var data))
            {
                return false;
            }
            var members = new List<CharacterBody> { zabuza };
            foreach (var partner in partners ?? new CharacterBody[0])
            {
                if (partner && !members.Contains(partner))
                {
                    members.Add(partner);
                }
            }
            var middle = Vector3.zero;
            foreach (var member in members)
            {
                middle += member.footPosition;
            }
            middle /= members.Count;
            var point = target.footPosition;
            var facing = zabuza.characterDirection ? zabuza.characterDirection.forward : zabuza.transform.forward;
            var forward = Kizuna.Level(point - middle, facing);
            var started = false;
            foreach (var member in members)
            {
                var name = Kizuna.NameOf(member);
                var machine = EntityStateMachine.FindByCustomName(member.gameObject, "Body");
                if (!machine || !Kizuna.parts.TryGetValue((combo, name), out var make))
                {
                    continue;
                }
                var part = make();
                part.Bind(data, point, forward);
                machine.SetInterruptState(part, InterruptPriority.Death);
                if (Kizuna.chargeEffects.TryGetValue(name, out var charge) && charge)
                {
                    EffectManager.SpawnEffect(charge, new EffectData { origin = member.corePosition, rootObject = member.gameObject }, true);
                }
                started = true;
            }
            if (started)
            {
                GameHost.Note("kizuna combo " + combo + " on " + Kizuna.NameOf(target));
            }
            return started;
        }

        public static void SetCheck(string key, CharacterBody body, bool on)
        {
            if (!checks.TryGetValue(key, out var bodies))
            {
                checks[key] = bodies = new HashSet<CharacterBody>();
                Kizuna.RegisterCheck(key, b => bodies.Contains(b));
            }
            if (on)
            {
                bodies.Add(body);
            }
            else
            {
                bodies.Remove(body);
            }
        }

        public static void SetCount(string key, CharacterBody body, int count)
        {
            if (!Kizuna.counts.TryGetValue(key, out var table))
            {
                Kizuna.counts[key] = table = new Dictionary<CharacterBody, int>();
            }
            table[body] = count;
        }

        public static void Share(string key, GameObject effect)
        {
            Kizuna.shared[key] = effect;
        }

        // A reacting body answers KizunaReactions.Touch for the key within radius of its core while it lives.
        public static void React(string key, CharacterBody body, float radius)
        {
            if (!KizunaReactions.reacting.TryGetValue(key, out var list))
            {
                KizunaReactions.reacting[key] = list = new List<(CharacterBody, float)>();
            }
            list.RemoveAll(entry => !entry.body || entry.body == body);
            if (body && radius > 0f)
            {
                list.Add((body, radius));
            }
        }

        public static void Raise(string key, CharacterBody source, CharacterBody other, Vector3 point)
        {
            Kizuna.Raise(key, new Kizuna.Signal { source = source, other = other, point = point });
        }

        // What a partner mod would read back from the project.
        public static List<Vector3> Places(string key, CharacterBody body)
        {
            var found = new List<Vector3>();
            if (body && Kizuna.places.TryGetValue(key, out var list))
            {
                foreach (var find in list)
                {
                    found.AddRange(find(body) ?? new List<Vector3>());
                }
            }
            return found;
        }

        public static Transform Published(GameObject owner, string name)
        {
            return owner && Kizuna.published.TryGetValue((owner, name), out var t) && t ? t : null;
        }

        public static KizunaSkillKey[] Skills(string bodyName)
        {
            return KizunaSkillList.lists.TryGetValue(bodyName, out var list) ? list() : new KizunaSkillKey[0];
        }
    }
}
