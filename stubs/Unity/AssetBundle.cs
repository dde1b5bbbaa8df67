// Stand-in for Unity's UnityEngine.AssetBundle: reads the project's plain-text placeholder bundle (one asset a line,
// children indented, components by type name with simple field values) and builds blank assets from it. A GameObject
// asset is a prefab: outside the scene loop until it is instantiated.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        private sealed class Entry
        {
            public string type;
            public string name;
            public Vector3 position;
            public string components = "";
            public readonly List<Entry> children = new List<Entry>();
        }

        private static readonly Dictionary<string, Type> componentTypes = new Dictionary<string, Type>();
        private readonly List<Entry> entries = new List<Entry>();
        private readonly Dictionary<Entry, Object> built = new Dictionary<Entry, Object>();

        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path))
            {
                Debug.LogError("Unable to open archive file: " + path);
                return null;
            }
            var bundle = new AssetBundle { name = Path.GetFileName(path) };
            var open = new List<Entry>();
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.TrimEnd();
                if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#"))
                {
                    continue;
                }
                int depth = (line.Length - line.TrimStart().Length) / 2;
                Entry entry = Parse(line.Trim(), depth > 0);
                if (depth == 0 || open.Count == 0)
                {
                    bundle.entries.Add(entry);
                    open.Clear();
                }
                else
                {
                    open[Math.Min(depth, open.Count) - 1].children.Add(entry);
                    open.RemoveRange(Math.Min(depth, open.Count), open.Count - Math.Min(depth, open.Count));
                }
                open.Add(entry);
            }
            return bundle;
        }

        // "Type name [@ x,y,z] [: Comp, Comp(field=value; ...)]"; a child line may leave its type word out.
        private static Entry Parse(string line, bool child)
        {
            var entry = new Entry();
            int colon = line.IndexOf(':');
            string head = colon >= 0 ? line.Substring(0, colon) : line;
            if (colon >= 0)
            {
                entry.components = line.Substring(colon + 1).Trim();
            }
            int at = head.IndexOf('@');
            if (at >= 0)
            {
                entry.position = ParseVector(head.Substring(at + 1));
                head = head.Substring(0, at);
            }
            head = head.Trim();
            if (child && !head.StartsWith("GameObject "))
            {
                head = "GameObject " + head;
            }
            int space = head.IndexOf(' ');
            entry.type = space >= 0 ? head.Substring(0, space) : head;
            entry.name = space >= 0 ? head.Substring(space + 1).Trim() : "";
            return entry;
        }

        public T LoadAsset<T>(string name) where T : Object => LoadAsset(name, typeof(T)) as T;

        public Object LoadAsset(string name) => LoadAsset(name, typeof(Object));

        public Object LoadAsset(string name, Type type)
        {
            string wanted = Path.GetFileNameWithoutExtension(name);
            foreach (Entry entry in entries)
            {
                if (!string.Equals(entry.name, wanted, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                Object asset = Built(entry);
                // A texture imported as a sprite is both: each can be loaded as the other, as from a real bundle.
                if (asset is Sprite sprite && !type.IsInstanceOfType(asset) && type.IsAssignableFrom(typeof(Texture2D)))
                {
                    return sprite.texture;
                }
                if (asset is Texture2D texture && !type.IsInstanceOfType(asset) && type == typeof(Sprite))
                {
                    return Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                }
                if (type.IsInstanceOfType(asset))
                {
                    return asset;
                }
            }
            return null;
        }

        public string[] GetAllAssetNames() => entries.ConvertAll(e => e.name.ToLowerInvariant()).ToArray();

        public bool Contains(string name) => entries.Exists(e => string.Equals(e.name, Path.GetFileNameWithoutExtension(name), StringComparison.OrdinalIgnoreCase));

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
            {
                foreach (Object asset in built.Values) DestroyImmediate(asset, true);
            }
            built.Clear();
        }

        private Object Built(Entry entry)
        {
            if (built.TryGetValue(entry, out Object asset) && asset)
            {
                return asset;
            }
            asset = Build(entry);
            built[entry] = asset;
            return asset;
        }

        private Object Build(Entry entry)
        {
            switch (entry.type)
            {
                case "GameObject":
                    Scene.building++;
                    try
                    {
                        return BuildObject(entry, null);
                    }
                    finally
                    {
                        Scene.building--;
                    }
                case "Material":
                    // Unity's standard shader gives every material a main colour, white until painted.
                    return new Material(Shader.Find("Standard")) { name = entry.name, color = Color.white };
                case "Texture":
                case "Texture2D":
                    return new Texture2D(4, 4) { name = entry.name };
                case "Sprite":
                    return Sprite.Create(new Texture2D(4, 4) { name = entry.name }, new Rect(0f, 0f, 4f, 4f), new Vector2(0.5f, 0.5f));
                case "Shader":
                    return Shader.Find(entry.name);
            }
            Type type = FindType(entry.type, typeof(Object));
            if (type == null)
            {
                Debug.LogError("Unknown asset type in bundle: " + entry.type);
                return null;
            }
            Object made = typeof(ScriptableObject).IsAssignableFrom(type) ? ScriptableObject.CreateInstance(type) : (Object)Activator.CreateInstance(type, true);
            made.name = entry.name;
            return made;
        }

        private GameObject BuildObject(Entry entry, Transform parent)
        {
            var go = new GameObject(entry.name);
            if (parent == null)
            {
                go.asset = true;
            }
            else
            {
                go.transform.SetParent(parent, false);
            }
            go.transform.localPosition = entry.position;
            foreach (string part in SplitTop(entry.components, ','))
            {
                string spec = part.Trim();
                if (spec.Length == 0) continue;
                int open = spec.IndexOf('(');
                string typeName = (open >= 0 ? spec.Substring(0, open) : spec).Trim();
                Type type = FindType(typeName, typeof(Component));
                if (type == null)
                {
                    Debug.LogError($"Unknown component '{typeName}' on '{entry.name}' in bundle {name}");
                    continue;
                }
                Component component = type == typeof(Transform) ? go.transform : go.AddComponent(type);
                if (open >= 0)
                {
                    string args = spec.Substring(open + 1, spec.LastIndexOf(')') - open - 1);
                    foreach (string assignment in SplitTop(args, ';'))
                    {
                        int eq = assignment.IndexOf('=');
                        if (eq > 0)
                        {
                            SetMember(component, assignment.Substring(0, eq).Trim(), assignment.Substring(eq + 1).Trim());
                        }
                    }
                }
            }
            foreach (Entry child in entry.children)
            {
                BuildObject(child, go.transform);
            }
            return go;
        }

        private void SetMember(object target, string member, string text)
        {
            Type type = target.GetType();
            FieldInfo field = type.GetField(member, BindingFlags.Instance | BindingFlags.Public);
            PropertyInfo property = field == null ? type.GetProperty(member, BindingFlags.Instance | BindingFlags.Public) : null;
            Type valueType = field?.FieldType ?? property?.PropertyType;
            if (valueType == null || (property != null && !property.CanWrite))
            {
                Debug.LogError($"No settable member '{member}' on {type.Name} in bundle {name}");
                return;
            }
            object value = Convert(text, valueType);
            if (field != null) field.SetValue(target, value);
            else property.SetValue(target, value);
        }

        // Numbers, booleans, strings, enums, vectors and colours written "(x,y,z)"; an engine object type takes the
        // name of another asset of this bundle.
        private object Convert(string text, Type type)
        {
            string plain = text.Trim('"');
            if (type == typeof(string)) return plain;
            if (type == typeof(bool)) return bool.Parse(plain);
            if (type.IsEnum) return Enum.Parse(type, plain, true);
            if (type == typeof(Vector3)) return ParseVector(text);
            if (type == typeof(Vector2)) return (Vector2)ParseVector(text);
            if (type == typeof(Quaternion)) return Quaternion.Euler(ParseVector(text));
            if (type == typeof(Color))
            {
                float[] c = ParseFloats(text);
                return new Color(c[0], c[1], c[2], c.Length > 3 ? c[3] : 1f);
            }
            if (typeof(Object).IsAssignableFrom(type)) return LoadAsset(plain, type);
            return System.Convert.ChangeType(plain, type, CultureInfo.InvariantCulture);
        }

        private static float[] ParseFloats(string text) =>
            Array.ConvertAll(text.Trim().Trim('(', ')').Split(','), s => float.Parse(s.Trim(), CultureInfo.InvariantCulture));

        private static Vector3 ParseVector(string text)
        {
            float[] v = ParseFloats(text);
            return new Vector3(v[0], v.Length > 1 ? v[1] : 0f, v.Length > 2 ? v[2] : 0f);
        }

        private static List<string> SplitTop(string text, char separator)
        {
            var parts = new List<string>();
            int depth = 0;
            int start = 0;
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '(') depth++;
                else if (text[i] == ')') depth--;
                else if (text[i] == separator && depth == 0)
                {
                    parts.Add(text.Substring(start, i - start));
                    start = i + 1;
                }
            }
            parts.Add(text.Substring(start));
            return parts;
        }

        // Looks a simple type name up among the loaded assemblies; assemblies loaded later are searched on a miss.
        private static Type FindType(string simpleName, Type baseType)
        {
            if (componentTypes.TryGetValue(simpleName, out Type found) && baseType.IsAssignableFrom(found))
            {
                return found;
            }
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types;
                }
                foreach (Type t in types)
                {
                    if (t != null && t.Name == simpleName && baseType.IsAssignableFrom(t) && !t.IsAbstract)
                    {
                        componentTypes[simpleName] = t;
                        return t;
                    }
                }
            }
            return null;
        }
    }
}
