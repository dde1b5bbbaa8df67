// Stand-in for Unity's Instantiate: a deep copy of a hierarchy and its components' fields made by reflection, with
// references into the original hierarchy pointed at the copy; other engine objects (assets) stay shared.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Cloner
    {
        private static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
        private static readonly Dictionary<Type, bool> mappable = new Dictionary<Type, bool>();
        private static readonly MethodInfo memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>
        /// Unity's Instantiate also takes a lone component, copying its whole GameObject and
        /// returning the matching component, or a ScriptableObject; this stub accepts only a
        /// GameObject, and any other Object fails the cast with an InvalidCastException.
        /// </summary>
        internal static Object Clone(Object original, Transform parent, bool worldSpace, (Vector3 position, Quaternion rotation)? pose, bool asAsset = false)
        {
            if (!original)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            // Every caller instantiates a GameObject (a prefab or a live object), so only hierarchies are copied.
            return CloneTree((GameObject)original, parent, worldSpace, pose, asAsset);
        }

        private static GameObject CloneTree(GameObject original, Transform parent, bool worldSpace, (Vector3 position, Quaternion rotation)? pose, bool asAsset)
        {
            var map = new Dictionary<Object, Object>();
            Scene.building++;
            GameObject root;
            try
            {
                root = CopyObject(original, map);
                root.asset = true;
                foreach (var pair in new List<KeyValuePair<Object, Object>>(map))
                {
                    if (pair.Key is Component from && !(from is Transform))
                    {
                        CopyFields(from, pair.Value, map);
                    }
                }
                root.name = original.name + "(Clone)";
                Transform t = root.transformComponent;
                Transform source = original.transformComponent;
                if (parent != null)
                {
                    t.SetParent(parent, false);
                }
                if (pose.HasValue)
                {
                    t.position = pose.Value.position;
                    t.rotation = pose.Value.rotation;
                }
                else if (worldSpace || parent == null)
                {
                    t.position = source.position;
                    t.rotation = source.rotation;
                    if (parent != null)
                    {
                        t.localScale = Vector3.Scale(source.lossyScale, new Vector3(1f / parent.lossyScale.x, 1f / parent.lossyScale.y, 1f / parent.lossyScale.z));
                    }
                }
                root.asset = asAsset;
            }
            finally
            {
                Scene.building--;
            }
            Scene.Sync(root);
            return root;
        }

        private static GameObject CopyObject(GameObject original, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(original.name, original.transformComponent is RectTransform);
            copy.layer = original.layer;
            copy.tag = original.tag;
            if (!original.activeSelf)
            {
                copy.SetActive(false);
            }
            map[original] = copy;
            Transform from = original.transformComponent;
            Transform to = copy.transformComponent;
            map[from] = to;
            to.localPosition = from.localPosition;
            to.localRotation = from.localRotation;
            to.localScale = from.localScale;
            if (from is RectTransform)
            {
                CopyFields(from, to, map);
            }
            foreach (Component c in original.components)
            {
                if (c is Transform)
                {
                    continue;
                }
                var made = (Component)Activator.CreateInstance(c.GetType(), true);
                // switched off before it is attached, so a disabled original's copy gets no OnEnable
                made.isOn = c.isOn;
                copy.Attach(made);
                map[c] = made;
            }
            foreach (Transform child in from.children)
            {
                GameObject childCopy = CopyObject(child.gameObject, map);
                childCopy.transformComponent.parentTransform = to;
                to.children.Add(childCopy.transformComponent);
            }
            return copy;
        }

        // The fields of a type and its bases, down to the engine's own bookkeeping (identity, hierarchy, state).
        private static FieldInfo[] Fields(Type type)
        {
            if (!fieldCache.TryGetValue(type, out FieldInfo[] fields))
            {
                var list = new List<FieldInfo>();
                for (Type t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component)
                    && t != typeof(Behaviour) && t != typeof(Transform) && t != typeof(GameObject); t = t.BaseType)
                {
                    // Unity copies only serialized fields (public ones or those marked
                    // SerializeField) and leaves the rest as the constructor made them; this stub
                    // copies every instance field, private ones too, so a clone keeps state that
                    // Unity would reset.
                    list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
                }
                fieldCache[type] = fields = list.ToArray();
            }
            return fields;
        }

        private static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in Fields(from.GetType()))
            {
                // Unity never copies delegates; the copy keeps what its own constructor gave it.
                if (!typeof(Delegate).IsAssignableFrom(f.FieldType))
                {
                    f.SetValue(to, Map(f.GetValue(from), map, 0));
                }
            }
        }

        // Whether a value of this type can hold an engine object reference that would need pointing into the copy.
        private static bool Mappable(Type type)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Delegate).IsAssignableFrom(type))
            {
                return false;
            }
            if (mappable.TryGetValue(type, out bool result))
            {
                return result;
            }
            mappable[type] = false;
            if (typeof(Object).IsAssignableFrom(type) || type == typeof(object) || type.IsInterface || type.IsArray || IsCollection(type) || IsSerializableClass(type))
            {
                result = true;
            }
            else if (type.IsValueType)
            {
                result = Array.Exists(Fields(type), f => Mappable(f.FieldType));
            }
            return mappable[type] = result;
        }

        private static bool IsCollection(Type type)
        {
            Type definition = type.IsGenericType ? type.GetGenericTypeDefinition() : null;
            return definition == typeof(List<>) || definition == typeof(Dictionary<,>) || definition == typeof(HashSet<>);
        }

        private static bool IsSerializableClass(Type type) =>
            type.IsClass && type.IsSerializable && type.Assembly != typeof(object).Assembly && !typeof(Object).IsAssignableFrom(type);

        private static object Map(object value, Dictionary<Object, Object> map, int depth)
        {
            if (value == null)
            {
                return null;
            }
            if (value is Object o)
            {
                return map.TryGetValue(o, out Object copy) ? copy : o;
            }
            Type type = value.GetType();
            if (!Mappable(type))
            {
                return value;
            }
            if (value is Array array)
            {
                var copy = (Array)array.Clone();
                if (array.Rank == 1 && Mappable(type.GetElementType()))
                {
                    for (int i = 0; i < array.Length; i++)
                    {
                        copy.SetValue(Map(array.GetValue(i), map, depth), i);
                    }
                }
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value)
                {
                    list.Add(Map(item, map, depth));
                }
                return list;
            }
            // Unity does not serialize dictionaries or sets, so its clone keeps whatever its
            // constructor gave it; this stub hands the copy the original's entries.
            if (IsCollection(type))
            {
                // Sets and dictionaries get their own copy so the two objects do not share state; entries are kept.
                return Activator.CreateInstance(type, value);
            }
            if ((type.IsValueType || IsSerializableClass(type)) && depth < 6)
            {
                object copy = memberwiseClone.Invoke(value, null);
                foreach (FieldInfo f in Fields(type))
                {
                    f.SetValue(copy, Map(f.GetValue(value), map, depth + 1));
                }
                return copy;
            }
            return value;
        }
    }
}
