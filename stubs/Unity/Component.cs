// Stand-in for Unity's UnityEngine.Component, Behaviour, MonoBehaviour and ScriptableObject, with the attributes that
// steer them. The messages (Awake, Start, Update...) are found and run by the scene loop (Scene.cs).
using System;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject owner;
        internal bool awoken;
        internal bool onEnabled;
        internal bool started;

        public GameObject gameObject
        {
            get => owner;
            internal set => owner = value;
        }

        public Transform transform => owner.transformComponent;

        public override string name
        {
            get => owner != null ? owner.name : base.name;
            set
            {
                if (owner != null) owner.name = value;
            }
        }

        // Whether the scene loop treats the component as switched on; only Behaviours, colliders and renderers can be off.
        internal bool isOn = true;

        internal void SetOn(bool value)
        {
            if (isOn != value)
            {
                isOn = value;
                Scene.Sync(this);
            }
        }

        public T GetComponent<T>() => owner.GetComponent<T>();
        public T[] GetComponents<T>() => owner.GetComponents<T>();
        public T[] GetComponentsInChildren<T>() => owner.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => owner.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => owner.GetComponentInParent<T>();
        public bool CompareTag(string value) => owner.CompareTag(value);
    }

    public class Behaviour : Component
    {
        public bool enabled
        {
            get => isOn;
            set => SetOn(value);
        }

        public bool isActiveAndEnabled => isOn && owner != null && owner.activeInHierarchy && !destroyed;
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var created = (ScriptableObject)Activator.CreateInstance(type, true);
            Scene.Message(created, "Awake");
            Scene.Message(created, "OnEnable");
            return created;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DefaultExecutionOrder : Attribute
    {
        public DefaultExecutionOrder(int order)
        {
            this.order = order;
        }

        public int order { get; }
    }

    /// <summary>
    /// This stub takes one required type per attribute, while Unity's RequireComponent also has
    /// constructors for two or three types (m_Type1, m_Type2).
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;

        public RequireComponent(Type requiredComponent)
        {
            m_Type0 = requiredComponent;
        }
    }
}
