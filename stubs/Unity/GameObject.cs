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

        public GameObject(string name, params Type[] components) : this(name, Array.IndexOf(components, typeof(RectTransform)) >= 0)
        {
            foreach (Type type in components)
            {
                if (type != typeof(RectTransform) && type != typeof(Transform))
                {
                    AddComponent(type);
                }
            }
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
        public GameObject gameObject => this;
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
            if (type == typeof(RectTransform))
            {
                return transformComponent as RectTransform ?? ((Transform)transformComponent).BecomeRect();
            }
            foreach (object attribute in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                var require = (RequireComponent)attribute;
                foreach (Type needed in new[] { require.m_Type0, require.m_Type1, require.m_Type2 })
                {
                    if (needed != null && !GetComponent(needed))
                    {
                        AddComponent(needed);
                    }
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

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>() => Scene.Cast<T>(GetComponents(typeof(T)));

        public Component[] GetComponents(Type type) => components.FindAll(type.IsInstanceOfType).ToArray();

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            Component[] found = Scene.InChildren(this, typeof(T), includeInactive, true);
            return found.Length > 0 ? (T)(object)found[0] : default;
        }

        public Component GetComponentInChildren(Type type, bool includeInactive = false)
        {
            Component[] found = Scene.InChildren(this, type, includeInactive, true);
            return found.Length > 0 ? found[0] : null;
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive) => Scene.Cast<T>(Scene.InChildren(this, typeof(T), includeInactive, false));

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => Scene.InChildren(this, type, includeInactive, false);

        public T GetComponentInParent<T>()
        {
            Component[] found = Scene.InParent(this, typeof(T), true);
            return found.Length > 0 ? (T)(object)found[0] : default;
        }

        public T[] GetComponentsInParent<T>(bool includeInactive = false) => Scene.Cast<T>(Scene.InParent(this, typeof(T), false));

        // Unity's Find looks at active objects in the scene only.
        public static GameObject Find(string name)
        {
            return Scene.objects.Find(go => go.name == name && go.activeInHierarchy);
        }
    }
}
