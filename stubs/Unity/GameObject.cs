// Stand-in for Unity's UnityEngine.GameObject: a named holder of components with an active flag, a layer and a place
// in the Transform hierarchy.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Transform transformComponent;
        private bool active = true;
        // A root that is an asset (a bundle's prefab or a clone being built) is outside the scene: never live.
        internal bool asset;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, false)
        {
        }

        // Callers only name a RectTransform here: a UI object is made with it from the start.
        public GameObject(string name, params Type[] components) : this(name, Array.IndexOf(components, typeof(RectTransform)) >= 0)
        {
        }

        internal GameObject(string name, bool rect)
        {
            base.name = name;
            transformComponent = rect ? new RectTransform() : new Transform();
            transformComponent.gameObject = this;
            components.Add(transformComponent);
            Scene.objects.Add(this);
        }

        public Transform transform => transformComponent;
        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";
        public bool activeSelf => active;

        public bool activeInHierarchy => active && (transformComponent.parentTransform != null
            ? transformComponent.parentTransform.gameObject.activeInHierarchy
            : !asset);

        // Active along the parent chain, whether or not the root is a prefab: what the children searches filter on.
        internal bool activeChain => active && (transformComponent.parentTransform == null || transformComponent.parentTransform.gameObject.activeChain);

        public void SetActive(bool value)
        {
            if (active != value && !destroyed)
            {
                active = value;
                Scene.Sync(this);
            }
        }

        public bool CompareTag(string value) => tag == value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (type == typeof(Transform))
            {
                return null;
            }
            // A UI component's RectTransform requirement: UI objects are made with one (see the constructor above).
            if (type == typeof(RectTransform))
            {
                return transformComponent as RectTransform;
            }
            foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (!GetComponent(require.m_Type0))
                {
                    AddComponent(require.m_Type0);
                }
            }
            var component = (Component)Activator.CreateInstance(type, true);
            Attach(component);
            Scene.Sync(component);
            return component;
        }

        // Puts a component on without running its messages: Instantiate and the bundle reader wire fields first.
        internal void Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            Scene.Register(component);
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
            {
                if (type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            return null;
        }

        public T[] GetComponents<T>() => Scene.Cast<T>(GetComponents(typeof(T)));

        public Component[] GetComponents(Type type) => components.FindAll(type.IsInstanceOfType).ToArray();

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            Component[] found = Scene.InChildren(this, typeof(T), includeInactive, true);
            return found.Length > 0 ? (T)(object)found[0] : default;
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive) => Scene.Cast<T>(Scene.InChildren(this, typeof(T), includeInactive, false));

        public T GetComponentInParent<T>()
        {
            for (Transform t = transformComponent; t != null; t = t.parentTransform)
            {
                if (t.gameObject.GetComponent(typeof(T)) is T found)
                {
                    return found;
                }
            }
            return default;
        }

        // Unity's Find looks at active objects in the scene only.
        public static GameObject Find(string name)
        {
            return Scene.objects.Find(go => go.name == name && go.activeInHierarchy);
        }
    }
}
