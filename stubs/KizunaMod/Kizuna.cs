// Stand-in for the outside mod KizunaMod's registry: characters and their parts, partners, checks, counts, shared
// effects, places, signals and small helpers, as the project calls them. Partner mods are played by KizunaHost.
using System;
using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace KizunaMod
{
    public static class Kizuna
    {
        public class Signal
        {
            public CharacterBody source;
            public CharacterBody other;
            public Vector3 point;
        }

        internal static readonly Dictionary<string, GameObject> chargeEffects = new Dictionary<string, GameObject>();
        internal static readonly Dictionary<(string combo, string body), Func<KizunaPart>> parts = new Dictionary<(string, string), Func<KizunaPart>>();
        internal static readonly Dictionary<string, List<Func<CharacterBody, List<Vector3>>>> places = new Dictionary<string, List<Func<CharacterBody, List<Vector3>>>>();
        internal static readonly Dictionary<string, List<Func<CharacterBody, bool>>> checks = new Dictionary<string, List<Func<CharacterBody, bool>>>();
        internal static readonly Dictionary<string, Dictionary<CharacterBody, int>> counts = new Dictionary<string, Dictionary<CharacterBody, int>>();
        internal static readonly Dictionary<string, GameObject> shared = new Dictionary<string, GameObject>();
        internal static readonly Dictionary<string, List<Action<Signal>>> handlers = new Dictionary<string, List<Action<Signal>>>();
        internal static readonly Dictionary<(GameObject owner, string name), Transform> published = new Dictionary<(GameObject, string), Transform>();
        private static readonly List<(float left, Action action)> later = new List<(float, Action)>();
        private static bool ticking;

        public static void RegisterCharacter(string body, Sprite icon, GameObject chargeEffect)
        {
            chargeEffects[body] = chargeEffect;
        }

        public static void RegisterPart<T>(string combo, string body) where T : KizunaPart, new()
        {
            parts[(combo, body)] = () => new T();
        }

        public static void RegisterPlaces(string key, Func<CharacterBody, List<Vector3>> find)
        {
            AddOnce(places, key, find);
        }

        // Several mods may answer the same check; any true answer counts.
        public static void RegisterCheck(string key, Func<CharacterBody, bool> check)
        {
            AddOnce(checks, key, check);
        }

        public static void On(string key, Action<Signal> handler)
        {
            AddOnce(handlers, key, handler);
        }

        // A plug-in loaded again (tests) registers the same cached lambdas again; they are kept once.
        private static void AddOnce<T>(Dictionary<string, List<T>> table, string key, T item)
        {
            if (item == null)
            {
                return;
            }
            if (!table.TryGetValue(key, out var list))
            {
                table[key] = list = new List<T>();
            }
            if (!list.Contains(item))
            {
                list.Add(item);
            }
        }

        // Every bond is optional, so an unknown key or a failing provider answers false.
        public static bool Check(string key, CharacterBody body)
        {
            if (!body || !checks.TryGetValue(key, out var list))
            {
                return false;
            }
            foreach (var check in list.ToArray())
            {
                if (check(body))
                {
                    return true;
                }
            }
            return false;
        }

        public static int Count(string key, CharacterBody body)
        {
            return body && counts.TryGetValue(key, out var table) && table.TryGetValue(body, out var n) ? n : 0;
        }

        public static GameObject Shared(string key)
        {
            return shared.TryGetValue(key, out var effect) && effect ? effect : null;
        }

        // The name of the prefab the body was spawned from: a partner body cloned from another prefab keeps the
        // catalog index it was copied with, but not its name.
        internal static string NameOf(CharacterBody body)
        {
            var name = body.gameObject.name;
            return name.EndsWith("(Clone)") ? name.Substring(0, name.Length - "(Clone)".Length) : name;
        }

        public static bool Is(CharacterBody body, string character)
        {
            return body && NameOf(body) == character;
        }

        // The list is walked in spawn order, so callers that pick the first or the last of equals stay stable.
        public static List<CharacterBody> Partners(CharacterBody body, string character)
        {
            var found = new List<CharacterBody>();
            if (!body)
            {
                return found;
            }
            var team = body.teamComponent ? body.teamComponent.teamIndex : TeamIndex.None;
            foreach (var other in CharacterBody.readOnlyInstancesList)
            {
                if (other && other != body && other.healthComponent && other.healthComponent.alive
                    && other.teamComponent && other.teamComponent.teamIndex == team && Is(other, character))
                {
                    found.Add(other);
                }
            }
            return found;
        }

        public static void Raise(string key, CharacterBody source, Vector3 point)
        {
            Raise(key, new Signal { source = source, point = point });
        }

        // One failing listener must not keep the signal from the others.
        public static void Raise(string key, Signal signal)
        {
            if (!handlers.TryGetValue(key, out var list))
            {
                return;
            }
            foreach (var handler in list.ToArray())
            {
                handler(signal);
            }
        }

        // The bond thread is only a visual, so the host's record shows it.
        public static void Thread(CharacterBody from, CharacterBody to)
        {
            if (from && to)
            {
                GameHost.Note("kizuna thread " + NameOf(from) + " -> " + NameOf(to));
            }
        }

        // Counted down in fixed steps rather than against a clock, so a host that resets time cannot make it fire early.
        public static void Later(float seconds, Action action)
        {
            if (seconds <= 0f)
            {
                action();
                return;
            }
            later.Add((seconds, action));
            if (!ticking)
            {
                ticking = true;
                RoR2Application.onFixedUpdate += TickLater;
            }
        }

        private static void TickLater()
        {
            var due = new List<Action>();
            for (var i = later.Count - 1; i >= 0; i--)
            {
                var left = later[i].left - Time.fixedDeltaTime;
                if (left <= 1e-5f)
                {
                    due.Insert(0, later[i].action);
                    later.RemoveAt(i);
                }
                else
                {
                    later[i] = (left, later[i].action);
                }
            }
            foreach (var action in due)
            {
                action();
            }
        }

        // Results feed LookRotation and Cross, so this never returns zero.
        public static Vector3 Level(Vector3 v, Vector3 fallback)
        {
            v.y = 0f;
            if (v.sqrMagnitude > 1e-4f)
            {
                return v.normalized;
            }
            fallback.y = 0f;
            return fallback.sqrMagnitude > 1e-4f ? fallback.normalized : Vector3.forward;
        }

        public static Vector3 Ground(Vector3 point, float above, float below)
        {
            return Physics.Raycast(point + Vector3.up * above, Vector3.down, out var hit, above + below,
                LayerIndex.world.mask, QueryTriggerInteraction.Ignore) ? hit.point : point;
        }

        public static void Publish(GameObject owner, string name, Transform t)
        {
            var gone = new List<(GameObject, string)>();
            foreach (var key in published.Keys)
            {
                if (!key.owner)
                {
                    gone.Add(key);
                }
            }
            foreach (var key in gone)
            {
                published.Remove(key);
            }
            if (owner)
            {
                published[(owner, name)] = t;
            }
        }
    }
}
