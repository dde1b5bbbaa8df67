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

        public T LoadAsset<T>(string name) where T : Object
        {
            string wanted = Path.GetFileNameWithoutExtension(name);
            foreach (Entry entry in entries)
            {
                if (string.Equals(entry.name, wanted, StringComparison.OrdinalIgnoreCase) && Built(entry) is T asset)
                {
                    return asset;
                }
            }
            return null;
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
                    var material = new Material(Shader.Find("Standard")) { name = entry.name };
                    material.SetColor("_Color", Color.white);
                    return material;
                case "Texture":
                    // A blank 4x4 texture stands in for every texture entry, whereas a real bundle
                    // gives back the stored image with its own size and pixels.
                    return new Texture2D(4, 4) { name = entry.name };
                case "Sprite":
                    // The sprite has no texture or rect behind it, unlike one loaded from a real
                    // bundle.
                    return new Sprite { name = entry.name };
            }
            Debug.LogError("Unknown asset type in bundle: " + entry.type);
            return null;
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
                Type type = FindType(typeName);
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

        // Numbers, booleans and strings, or a vector written "(x,y,z)".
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
            object value = valueType == typeof(Vector3) ? ParseVector(text) : Convert.ChangeType(text.Trim('"'), valueType, CultureInfo.InvariantCulture);
            if (field != null) field.SetValue(target, value);
            else property.SetValue(target, value);
        }

        private static Vector3 ParseVector(string text)
        {
            float[] v = Array.ConvertAll(text.Trim().Trim('(', ')').Split(','), s => float.Parse(s.Trim(), CultureInfo.InvariantCulture));
            return new Vector3(v[0], v[1], v[2]);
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

        // Looks a component's simple type name up among the loaded assemblies; assemblies loaded later are searched on a miss.
        private static Type FindType(string simpleName)
        {
            if (componentTypes.TryGetValue(simpleName, out Type found))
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
                    if (t != null && t.Name == simpleName && typeof(Component).IsAssignableFrom(t) && !t.IsAbstract)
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
