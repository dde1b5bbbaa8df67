// Stand-in for Unity's rendering side (renderers, materials, shaders, textures, sprites, meshes, lights, cameras,
// particle systems, trails, animators): each holds the values it is given and draws or plays nothing.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8 = 1,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
    }

    public enum TextureWrapMode
    {
        Repeat,
        Clamp,
        Mirror,
    }

    public enum FilterMode
    {
        Point,
        Bilinear,
        Trilinear,
    }

    public enum LineAlignment
    {
        View,
        TransformZ,
    }

    public enum LineTextureMode
    {
        Stretch,
        Tile,
    }

    public enum ParticleSystemSimulationSpace
    {
        Local,
        World,
        Custom,
    }

    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear,
        StopEmitting,
    }

    // Material and property block values, keyed by Shader.PropertyToID.
    internal sealed class PropertySheet
    {
        internal Dictionary<int, Color> colors = new Dictionary<int, Color>();
        internal Dictionary<int, float> floats = new Dictionary<int, float>();
        internal Dictionary<int, Vector4> vectors = new Dictionary<int, Vector4>();
        internal Dictionary<int, Texture> textures = new Dictionary<int, Texture>();

        internal bool Has(int id) => colors.ContainsKey(id) || floats.ContainsKey(id) || vectors.ContainsKey(id) || textures.ContainsKey(id);

        internal PropertySheet Copy() => new PropertySheet
        {
            colors = new Dictionary<int, Color>(colors),
            floats = new Dictionary<int, float>(floats),
            vectors = new Dictionary<int, Vector4>(vectors),
            textures = new Dictionary<int, Texture>(textures),
        };

        internal Color Color(int id) => colors.TryGetValue(id, out Color c) ? c : default;
        internal float Float(int id) => floats.TryGetValue(id, out float f) ? f : 0f;
        internal Vector4 Vector(int id) => vectors.TryGetValue(id, out Vector4 v) ? v : default;
        internal Texture Texture(int id) => textures.TryGetValue(id, out Texture t) ? t : null;
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        private static readonly Dictionary<string, Shader> byName = new Dictionary<string, Shader>();

        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out int id))
            {
                ids[name] = id = ids.Count + 1;
            }
            return id;
        }

        // No shader is compiled here, so any name finds a placeholder shader of that name.
        public static Shader Find(string name)
        {
            if (!byName.TryGetValue(name, out Shader shader) || !shader)
            {
                byName[name] = shader = new Shader { name = name };
            }
            return shader;
        }
    }

    public class Material : Object
    {
        private PropertySheet sheet = new PropertySheet();
        private HashSet<string> keywords = new HashSet<string>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            renderQueue = source.renderQueue;
            sheet = source.sheet.Copy();
            keywords = new HashSet<string>(source.keywords);
        }

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }

        public string[] shaderKeywords
        {
            get => new List<string>(keywords).ToArray();
            set => keywords = new HashSet<string>(value ?? new string[0]);
        }

        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public void DisableKeyword(string keyword) => keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);

        // Without a real shader, the properties a material has are the ones it was given.
        public bool HasProperty(string name) => sheet.Has(Shader.PropertyToID(name));
        public bool HasProperty(int id) => sheet.Has(id);

        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public void SetColor(int id, Color value) => sheet.colors[id] = value;
        public Color GetColor(string name) => sheet.Color(Shader.PropertyToID(name));
        public Color GetColor(int id) => sheet.Color(id);
        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public void SetFloat(int id, float value) => sheet.floats[id] = value;
        public float GetFloat(string name) => sheet.Float(Shader.PropertyToID(name));
        public float GetFloat(int id) => sheet.Float(id);
        public void SetInt(string name, int value) => SetFloat(name, value);
        public void SetInt(int id, int value) => SetFloat(id, value);
        public int GetInt(string name) => (int)GetFloat(name);
        public void SetVector(string name, Vector4 value) => sheet.vectors[Shader.PropertyToID(name)] = value;
        public Vector4 GetVector(string name) => sheet.Vector(Shader.PropertyToID(name));
        public void SetTexture(string name, Texture value) => SetTexture(Shader.PropertyToID(name), value);
        public void SetTexture(int id, Texture value) => sheet.textures[id] = value;
        public Texture GetTexture(string name) => sheet.Texture(Shader.PropertyToID(name));
        public Texture GetTexture(int id) => sheet.Texture(id);

        public void CopyPropertiesFromMaterial(Material source)
        {
            sheet = source.sheet.Copy();
            keywords = new HashSet<string>(source.keywords);
        }
    }

    public sealed class MaterialPropertyBlock
    {
        internal PropertySheet sheet = new PropertySheet();

        public bool isEmpty => sheet.colors.Count + sheet.floats.Count + sheet.vectors.Count + sheet.textures.Count == 0;
        public void Clear() => sheet = new PropertySheet();
        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public void SetColor(int id, Color value) => sheet.colors[id] = value;
        public Color GetColor(string name) => sheet.Color(Shader.PropertyToID(name));
        public Color GetColor(int id) => sheet.Color(id);
        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public void SetFloat(int id, float value) => sheet.floats[id] = value;
        public float GetFloat(string name) => sheet.Float(Shader.PropertyToID(name));
        public float GetFloat(int id) => sheet.Float(id);
        public void SetVector(int id, Vector4 value) => sheet.vectors[id] = value;
        public Vector4 GetVector(int id) => sheet.Vector(id);
        public void SetTexture(string name, Texture value) => sheet.textures[Shader.PropertyToID(name)] = value;
        public Texture GetTexture(string name) => sheet.Texture(Shader.PropertyToID(name));
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    public class Texture2D : Texture
    {
        private static Texture2D white;
        private Color[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            format = textureFormat;
            pixels = new Color[Math.Max(0, width * height)];
        }

        public TextureFormat format { get; }

        public static Texture2D whiteTexture
        {
            get
            {
                if (!white)
                {
                    white = new Texture2D(4, 4) { name = "UnityWhite" };
                    for (int i = 0; i < white.pixels.Length; i++) white.pixels[i] = Color.white;
                }
                return white;
            }
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = color;
        }

        public Color GetPixel(int x, int y) => pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];
        public void SetPixels(Color[] colors) => Array.Copy(colors, pixels, Math.Min(colors.Length, pixels.Length));
        public void SetPixels32(Color32[] colors) => SetPixels(Array.ConvertAll(colors, c => (Color)c));

        // There is no GPU copy to upload to; the pixels are already where readers find them.
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false)
        {
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect, pivot = pivot, name = texture ? texture.name : "" };
    }

    public class Mesh : Object
    {
        private Vector3[] points = new Vector3[0];

        public Vector3[] vertices
        {
            get => (Vector3[])points.Clone();
            set
            {
                points = (Vector3[])value.Clone();
                RecalculateBounds();
            }
        }

        public int[] triangles { get; set; } = new int[0];
        public Bounds bounds { get; set; }
        public int subMeshCount { get; set; } = 1;
        public int vertexCount => points.Length;

        public void RecalculateBounds()
        {
            if (points.Length == 0)
            {
                bounds = default;
                return;
            }
            var b = new Bounds(points[0], Vector3.zero);
            foreach (Vector3 p in points) b.Encapsulate(p);
            bounds = b;
        }

        public void Clear()
        {
            points = new Vector3[0];
            triangles = new int[0];
            bounds = default;
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
        public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
    }

    public class Renderer : Component
    {
        private bool enabledFlag = true;
        private Material[] materials = new Material[0];
        private PropertySheet block;
        private Material instance;

        public bool enabled
        {
            get => enabledFlag;
            set
            {
                if (enabledFlag != value)
                {
                    enabledFlag = value;
                    Scene.Sync(this);
                }
            }
        }

        internal override bool isOn => enabledFlag;

        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;

        public Material sharedMaterial
        {
            get => materials.Length > 0 ? materials[0] : null;
            set
            {
                if (materials.Length == 0) materials = new Material[1];
                materials[0] = value;
            }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])materials.Clone();
            set => materials = (Material[])(value ?? new Material[0]).Clone();
        }

        // Unity gives a renderer its own copy of a shared material the first time .material is read.
        public Material material
        {
            get
            {
                Material shared = sharedMaterial;
                if (shared && shared != instance)
                {
                    sharedMaterial = instance = new Material(shared) { name = shared.name + " (Instance)" };
                }
                return sharedMaterial;
            }
            set => sharedMaterial = value;
        }

        public void GetPropertyBlock(MaterialPropertyBlock properties) => properties.sheet = block != null ? block.Copy() : new PropertySheet();
        public void SetPropertyBlock(MaterialPropertyBlock properties) => block = properties?.sheet.Copy();
        public bool HasPropertyBlock() => block != null;

        internal virtual Mesh BoundsMesh => GetComponent<MeshFilter>()?.sharedMesh;

        // The world box around the mesh's local bounds, or a point at the object when there is no mesh.
        public Bounds bounds
        {
            get
            {
                Mesh mesh = BoundsMesh;
                if (!mesh)
                {
                    return new Bounds(transform.position, Vector3.zero);
                }
                Bounds local = mesh.bounds;
                var world = new Bounds(transform.TransformPoint(local.center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                {
                    var corner = new Vector3((i & 1) == 0 ? local.min.x : local.max.x, (i & 2) == 0 ? local.min.y : local.max.y, (i & 4) == 0 ? local.min.z : local.max.z);
                    world.Encapsulate(transform.TransformPoint(corner));
                }
                return world;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        public Transform[] bones { get; set; } = new Transform[0];
        public Transform rootBone { get; set; }

        internal override Mesh BoundsMesh => sharedMesh;

        // Nothing is skinned, so the baked pose is the shared mesh as it is (scaled by the object when asked).
        public void BakeMesh(Mesh mesh, bool useScale)
        {
            mesh.Clear();
            if (!sharedMesh)
            {
                return;
            }
            Vector3 scale = useScale ? transform.lossyScale : Vector3.one;
            mesh.vertices = Array.ConvertAll(sharedMesh.vertices, v => Vector3.Scale(v, scale));
            mesh.triangles = (int[])sharedMesh.triangles.Clone();
            mesh.subMeshCount = sharedMesh.subMeshCount;
            if (sharedMesh.vertexCount == 0)
            {
                Bounds b = sharedMesh.bounds;
                mesh.bounds = new Bounds(Vector3.Scale(b.center, scale), Vector3.Scale(b.size, scale));
            }
        }

        public void BakeMesh(Mesh mesh) => BakeMesh(mesh, false);
    }

    public class ParticleSystemRenderer : Renderer
    {
    }

    public class TrailRenderer : Renderer
    {
        public LineAlignment alignment { get; set; }
        public bool emitting { get; set; } = true;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public float minVertexDistance { get; set; } = 0.1f;
        public LineTextureMode textureMode { get; set; }
        public float time { get; set; } = 5f;
        public AnimationCurve widthCurve { get; set; } = new AnimationCurve(new Keyframe(0f, 1f));
        public float widthMultiplier { get; set; } = 1f;

        public void Clear()
        {
        }
    }

    public class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public Color color { get; set; } = Color.white;
    }

    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public int cullingMask { get; set; } = -1;

        // As in Unity: the first live, enabled camera tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (Camera camera in Object.FindObjectsOfType<Camera>())
                {
                    if (camera.isActiveAndEnabled && camera.CompareTag("MainCamera"))
                    {
                        return camera;
                    }
                }
                return null;
            }
        }
    }

    public class ParticleSystem : Component
    {
        private Particle[] particles = new Particle[0];
        internal int maxParticles = 1000;
        internal ParticleSystemSimulationSpace simulationSpace;
        internal float rateOverTimeMultiplier = 10f;

        public bool isPlaying { get; private set; }
        public bool isEmitting { get; private set; }
        public int particleCount => particles.Length;
        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);

        public void Play() => Play(true);

        public void Play(bool withChildren)
        {
            foreach (ParticleSystem system in Systems(withChildren))
            {
                system.isPlaying = true;
                system.isEmitting = true;
            }
        }

        public void Stop() => Stop(true, ParticleSystemStopBehavior.StopEmitting);
        public void Stop(bool withChildren) => Stop(withChildren, ParticleSystemStopBehavior.StopEmitting);

        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (ParticleSystem system in Systems(withChildren))
            {
                system.isEmitting = false;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear)
                {
                    system.isPlaying = false;
                    system.particles = new Particle[0];
                }
            }
        }

        public void Clear(bool withChildren = true)
        {
            foreach (ParticleSystem system in Systems(withChildren))
            {
                system.particles = new Particle[0];
            }
        }

        private ParticleSystem[] Systems(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

        public int GetParticles(Particle[] into)
        {
            int n = Math.Min(into.Length, particles.Length);
            Array.Copy(particles, into, n);
            return n;
        }

        public void SetParticles(Particle[] from, int size)
        {
            particles = new Particle[Math.Max(0, Math.Min(Math.Min(size, from.Length), maxParticles))];
            Array.Copy(from, particles, particles.Length);
        }

        public struct MainModule
        {
            private readonly ParticleSystem system;

            internal MainModule(ParticleSystem system)
            {
                this.system = system;
            }

            public int maxParticles { get => system.maxParticles; set => system.maxParticles = value; }
            public ParticleSystemSimulationSpace simulationSpace { get => system.simulationSpace; set => system.simulationSpace = value; }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem system;

            internal EmissionModule(ParticleSystem system)
            {
                this.system = system;
            }

            public float rateOverTimeMultiplier { get => system.rateOverTimeMultiplier; set => system.rateOverTimeMultiplier = value; }
        }

        public struct Particle
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public Vector3 rotation3D { get; set; }
            public float remainingLifetime { get; set; }
            public float startLifetime { get; set; }
            public uint randomSeed { get; set; }
        }
    }

    public class AnimatorControllerParameter
    {
        public string name { get; set; }
        public int nameHash => Animator.StringToHash(name);
    }

    // Holds parameter values and the states it was told to play; there is no controller or clip to run.
    public class Animator : Behaviour
    {
        private readonly Dictionary<int, string> names = new Dictionary<int, string>();
        private readonly Dictionary<int, float> values = new Dictionary<int, float>();
        private readonly List<string> layerNames = new List<string> { "Base Layer" };
        private readonly Dictionary<int, float> layerWeights = new Dictionary<int, float>();

        public float speed { get; set; } = 1f;
        public bool applyRootMotion { get; set; }

        public AnimatorControllerParameter[] parameters
        {
            get
            {
                var list = new List<AnimatorControllerParameter>();
                foreach (string name in names.Values) list.Add(new AnimatorControllerParameter { name = name });
                return list.ToArray();
            }
        }

        // A stable string hash (FNV-1a), standing in for Unity's name hash.
        public static int StringToHash(string name)
        {
            unchecked
            {
                uint h = 2166136261;
                foreach (char c in name)
                {
                    h = (h ^ c) * 16777619;
                }
                return (int)h;
            }
        }

        private int Remember(string name)
        {
            int id = StringToHash(name);
            names[id] = name;
            return id;
        }

        public void SetFloat(string name, float value) => values[Remember(name)] = value;
        public void SetFloat(int id, float value) => values[id] = value;
        public float GetFloat(string name) => GetFloat(StringToHash(name));
        public float GetFloat(int id) => values.TryGetValue(id, out float v) ? v : 0f;
        public void SetBool(string name, bool value) => SetFloat(name, value ? 1f : 0f);
        public void SetBool(int id, bool value) => SetFloat(id, value ? 1f : 0f);
        public bool GetBool(string name) => GetFloat(name) != 0f;
        public void SetInteger(string name, int value) => SetFloat(name, value);
        public int GetInteger(string name) => (int)GetFloat(name);
        public void SetTrigger(string name) => SetFloat(name, 1f);
        public void ResetTrigger(string name) => SetFloat(name, 0f);
        public int layerCount => layerNames.Count;

        public int GetLayerIndex(string layerName) => layerNames.IndexOf(layerName);
        public string GetLayerName(int layerIndex) => layerNames[layerIndex];

        public void SetLayerWeight(int layerIndex, float weight) => layerWeights[layerIndex] = weight;
        public float GetLayerWeight(int layerIndex) => layerWeights.TryGetValue(layerIndex, out float w) ? w : layerIndex == 0 ? 1f : 0f;

        // The placeholder models carry no controller, so there are no states: playing one that is not there does
        // nothing (Unity only logs a warning), and the mod's state checks find none.
        public bool HasState(int layerIndex, int stateID) => false;

        public void Play(string stateName, int layer = -1, float normalizedTime = 0f) => Play(StringToHash(stateName), layer, normalizedTime);
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = 0f)
        {
        }
        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f) => Play(stateName, layer);
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off,
        On,
        TwoSided,
        ShadowsOnly,
    }
}
