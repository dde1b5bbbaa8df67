// Stand-in for Unity's player loop: the one scene's objects, the messages (Awake, OnEnable, Start, FixedUpdate, Update,
// LateUpdate, OnDisable, OnDestroy) found by reflection, deferred destruction and the frame step EngineHost drives.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Scene
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Collider> colliders = new List<Collider>();
        private static readonly List<Component> behaviours = new List<Component>();
        private static Component[] ordered = new Component[0];
        private static bool reorder;
        private static readonly List<(Object target, double due)> pending = new List<(Object, double)>();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        private static readonly Dictionary<Type, int> orders = new Dictionary<Type, int>();
        // While Instantiate or the bundle reader builds a hierarchy, no message runs: the fields are not wired yet.
        internal static int building;

        internal static void Register(Component c)
        {
            if (c is Collider collider)
            {
                colliders.Add(collider);
            }
            if (c is MonoBehaviour)
            {
                behaviours.Add(c);
                reorder = true;
            }
        }

        private static void Unregister(Component c)
        {
            if (c is Collider collider)
            {
                colliders.Remove(collider);
            }
            if (c is MonoBehaviour && behaviours.Remove(c))
            {
                reorder = true;
            }
        }

        internal static void Message(object target, string name)
        {
            Type type = target.GetType();
            if (!messages.TryGetValue((type, name), out MethodInfo method))
            {
                for (Type t = type; method == null && t != null && t != typeof(Object); t = t.BaseType)
                {
                    method = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                        null, Type.EmptyTypes, null);
                }
                messages[(type, name)] = method;
            }
            if (method == null)
            {
                return;
            }
            // Unity logs an exception thrown by a message and carries on with the next object.
            try
            {
                method.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }

        // Brings a component's Awake/OnEnable/OnDisable state in line with whether its object is active and it is on.
        internal static void Sync(Component c)
        {
            if (building > 0 || c.destroyed || c.owner == null)
            {
                return;
            }
            bool live = c.owner.activeInHierarchy;
            if (live && !c.awoken)
            {
                c.awoken = true;
                Message(c, "Awake");
                if (c.destroyed)
                {
                    return;
                }
            }
            bool want = live && c.awoken && c.isOn && c.owner.activeInHierarchy;
            if (want && !c.onEnabled)
            {
                c.onEnabled = true;
                Message(c, "OnEnable");
            }
            else if (!want && c.onEnabled)
            {
                c.onEnabled = false;
                Message(c, "OnDisable");
            }
        }

        internal static void Sync(GameObject go)
        {
            if (building > 0 || go.destroyed)
            {
                return;
            }
            foreach (Component c in go.components.ToArray())
            {
                Sync(c);
            }
            foreach (Transform child in go.transformComponent.children.ToArray())
            {
                Sync(child.gameObject);
            }
        }

        internal static void DestroyLater(Object target, float delay)
        {
            pending.Add((target, Time.timeAsDouble + delay));
        }

        internal static void DestroyNow(Object target)
        {
            if (target.destroyed)
            {
                return;
            }
            switch (target)
            {
                case GameObject go:
                    Disable(go);
                    Destroy(go);
                    go.transformComponent.parentTransform?.children.Remove(go.transformComponent);
                    break;
                case Transform _:
                    Debug.LogError("Can't destroy Transform component of '" + target.name + "'.");
                    break;
                case Component c:
                    if (c.onEnabled)
                    {
                        c.onEnabled = false;
                        Message(c, "OnDisable");
                    }
                    if (c.awoken)
                    {
                        Message(c, "OnDestroy");
                    }
                    c.destroyed = true;
                    c.owner.components.Remove(c);
                    Unregister(c);
                    break;
                default:
                    Message(target, "OnDestroy");
                    target.destroyed = true;
                    break;
            }
        }

        private static void Disable(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (c.onEnabled)
                {
                    c.onEnabled = false;
                    Message(c, "OnDisable");
                }
            }
            foreach (Transform child in go.transformComponent.children.ToArray())
            {
                Disable(child.gameObject);
            }
        }

        private static void Destroy(GameObject go)
        {
            go.destroyed = true;
            foreach (Component c in go.components.ToArray())
            {
                if (c.awoken && !c.destroyed)
                {
                    Message(c, "OnDestroy");
                }
                c.destroyed = true;
                Unregister(c);
            }
            foreach (Transform child in go.transformComponent.children.ToArray())
            {
                Destroy(child.gameObject);
            }
            objects.Remove(go);
        }

        private static void DestroyDue()
        {
            for (int guard = 0; guard < 100; guard++)
            {
                var due = pending.FindAll(p => p.due <= Time.timeAsDouble + 1e-6);
                if (due.Count == 0)
                {
                    return;
                }
                pending.RemoveAll(p => p.due <= Time.timeAsDouble + 1e-6);
                foreach (var p in due)
                {
                    DestroyNow(p.target);
                }
            }
        }

        private static int OrderOf(Type type)
        {
            if (!orders.TryGetValue(type, out int order))
            {
                var attribute = (DefaultExecutionOrder)Attribute.GetCustomAttribute(type, typeof(DefaultExecutionOrder), true);
                orders[type] = order = attribute?.order ?? 0;
            }
            return order;
        }

        private static Component[] Ordered()
        {
            if (reorder)
            {
                var list = new List<Component>(behaviours);
                list.Sort((a, b) =>
                {
                    int byOrder = OrderOf(a.GetType()).CompareTo(OrderOf(b.GetType()));
                    // Two behaviours with equal execution order are run here in instanceId order,
                    // which is fixed between runs; Unity does not define the order among scripts
                    // that share an execution order.
                    return byOrder != 0 ? byOrder : a.instanceId.CompareTo(b.instanceId);
                });
                ordered = list.ToArray();
                reorder = false;
            }
            return ordered;
        }

        private static void RunStarts()
        {
            foreach (Component c in Ordered())
            {
                if (c.onEnabled && !c.started && !c.destroyed)
                {
                    c.started = true;
                    Message(c, "Start");
                }
            }
        }

        private static void Run(string message)
        {
            foreach (Component c in Ordered())
            {
                if (c.onEnabled && c.started && !c.destroyed)
                {
                    Message(c, message);
                }
            }
        }

        // One frame: the fixed steps that fit in the scaled time that passed, then Update and LateUpdate.
        internal static void Frame(float unscaledDelta)
        {
            DestroyDue();
            Time.BeginFrame(unscaledDelta);
            RunStarts();
            while (Time.NextFixedStep())
            {
                RunStarts();
                Run("FixedUpdate");
            }
            RunStarts();
            Run("Update");
            Run("LateUpdate");
            DestroyDue();
            Input.EndFrame();
        }

        internal static void Reset()
        {
            pending.Clear();
            foreach (GameObject go in objects.ToArray())
            {
                if (!go.destroyed && go.transformComponent.parentTransform == null && !go.asset)
                {
                    DestroyNow(go);
                }
            }
            Time.Reset();
            Input.Reset();
            // Random is seeded here with a fixed 1 on every reset, so runs repeat exactly; Unity
            // gives Random a different seed each time the player starts.
            Random.InitState(1);
        }

        internal static T[] Cast<T>(Component[] found) => Array.ConvertAll(found, c => (T)(object)c);

        internal static Component[] InChildren(GameObject go, Type type, bool includeInactive, bool firstOnly)
        {
            var found = new List<Component>();
            if (includeInactive || go.activeChain)
            {
                Collect(go, type, includeInactive, firstOnly, found);
            }
            return found.ToArray();
        }

        private static void Collect(GameObject go, Type type, bool includeInactive, bool firstOnly, List<Component> found)
        {
            foreach (Component c in go.components)
            {
                if (type.IsInstanceOfType(c))
                {
                    found.Add(c);
                    if (firstOnly) return;
                }
            }
            foreach (Transform child in go.transformComponent.children)
            {
                if (includeInactive || child.gameObject.activeSelf)
                {
                    Collect(child.gameObject, type, includeInactive, firstOnly, found);
                    if (firstOnly && found.Count > 0) return;
                }
            }
        }
    }
}
