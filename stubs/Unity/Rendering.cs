// Stand-in for Unity's rendering side (renderers, materials, shaders, textures, sprites, meshes, lights, cameras,
// particle systems, trails, animators): each holds the values it is given and draws or plays nothing.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGBA32 = 4,
    }

    public enum TextureWrapMode
    {
        Clamp,
    }

    public enum LineAlignment
    {
        View,
    }

    public enum LineTextureMode
    {
        Stretch,
    }

    public enum ParticleSystemSimulationSpace
    {
        Local,
        World,
    }

    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear,
        StopEmitting,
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
            // Unity returns null for a name it has no shader for, but this Find never returns
            // null.
            if (!byName.TryGetValue(name, out Shader shader) || !shader)
            {
                byName[name] = shader = new Shader { name = name };
            }
            return shader;
        }
    }

    // Without a real shader, the properties a material has are the ones it was given, keyed by Shader.PropertyToID.
    public class Material : Object
    {
        private Dictionary<int, Color> colors = new Dictionary<int, Color>();
        private Dictionary<int, Texture> textures = new Dictionary<int, Texture>();
        private Dictionary<int, float> floats = new Dictionary<int, float>();
        private HashSet<string> keywords = new HashSet<string>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            colors = new Dictionary<int, Color>(source.colors);
            textures = new Dictionary<int, Texture>(source.textures);
            floats = new Dictionary<int, float>(source.floats);
            keywords = new HashSet<string>(source.keywords);
        }

        public Shader shader { get; set; }

        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }

        // No shader is compiled here: a keyword is only held.
        public void EnableKeyword(string keyword) => keywords.Add(keyword);

        public bool HasProperty(string name) => HasProperty(Shader.PropertyToID(name));
        public bool HasProperty(int id) => colors.ContainsKey(id) || textures.ContainsKey(id) || floats.ContainsKey(id);

        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public void SetColor(int id, Color value) => colors[id] = value;
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public Color GetColor(int id) => colors.TryGetValue(id, out Color c) ? c : default;
        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public void SetFloat(int id, float value) => floats[id] = value;
        public float GetFloat(string name) => floats.TryGetValue(Shader.PropertyToID(name), out float f) ? f : 0f;
        public void SetInt(string name, int value) => SetFloat(name, value);
        public void SetTexture(string name, Texture value) => SetTexture(Shader.PropertyToID(name), value);
        public void SetTexture(int id, Texture value) => textures[id] = value;
        public Texture GetTexture(string name) => textures.TryGetValue(Shader.PropertyToID(name), out Texture t) ? t : null;
    }

    // Nothing is drawn: a block only holds the values set on it, and a renderer holds a copy of its block.
    public sealed class MaterialPropertyBlock
    {
        internal Dictionary<int, Color> colors = new Dictionary<int, Color>();
        internal Dictionary<int, float> floats = new Dictionary<int, float>();

        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public void SetColor(int id, Color value) => colors[id] = value;
        public Color GetColor(int id) => colors.TryGetValue(id, out Color c) ? c : default;
        public void SetFloat(int id, float value) => floats[id] = value;
        public float GetFloat(int id) => floats.TryGetValue(id, out float f) ? f : 0f;

        internal void CopyTo(MaterialPropertyBlock to)
        {
            to.colors = new Dictionary<int, Color>(colors);
            to.floats = new Dictionary<int, float>(floats);
        }
    }

    public class Texture : Object
    {
        public TextureWrapMode wrapMode { get; set; }
    }

    // Nothing samples a texture here: its pixels are only held.
    public class Texture2D : Texture
    {
        private static Texture2D white;
        private readonly Color[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        /// <summary>
        /// The format and mip-chain arguments are not kept, whereas a Unity texture records them.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[Math.Max(0, width * height)];
        }

        public int width { get; }
        public int height { get; }

        public static Texture2D whiteTexture
        {
            get
            {
                if (!white)
                {
                    white = new Texture2D(4, 4) { name = "UnityWhite" };
                }
                return white;
            }
        }

        public void SetPixel(int x, int y, Color color)
        {
            // Coordinates outside the texture are dropped here, whereas Unity clamps or repeats
            // them according to the wrap mode.
            if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = color;
        }

        public void SetPixels32(Color32[] colors)
        {
            for (int i = 0; i < Math.Min(colors.Length, pixels.Length); i++)
            {
                pixels[i] = new Color(colors[i].r / 255f, colors[i].g / 255f, colors[i].b / 255f, colors[i].a / 255f);
            }
        }

        // There is no GPU copy to upload to; the pixels are already where readers find them.
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false)
        {
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        /// <summary>
        /// The rect and pivot are not kept: the sprite only refers to the texture and takes its
        /// name.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, name = texture ? texture.name : "" };
    }

    // No mesh here carries vertices (the placeholder art has none), so a mesh is its box and its one sub-mesh.
    public class Mesh : Object
    {
        public Bounds bounds { get; set; }
        public int subMeshCount { get; } = 1;
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Renderer : Component
    {
        private Material[] materials = new Material[0];
        private MaterialPropertyBlock block = new MaterialPropertyBlock();

        public bool enabled
        {
            get => isOn;
            set => SetOn(value);
        }

        public ShadowCastingMode shadowCastingMode { get; set; }
        public bool receiveShadows { get; set; }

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
            set => materials = (Material[])(value ?? new Material[0]).Clone();
        }

        public void GetPropertyBlock(MaterialPropertyBlock properties) => block.CopyTo(properties);

        public void SetPropertyBlock(MaterialPropertyBlock properties) => properties.CopyTo(block);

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

        internal override Mesh BoundsMesh => sharedMesh;

        // Nothing is skinned, so the baked pose is the shared mesh as it is (scaled by the object when asked).
        public void BakeMesh(Mesh mesh, bool useScale)
        {
            mesh.bounds = default;
            if (!sharedMesh)
            {
                return;
            }
            Vector3 scale = useScale ? transform.lossyScale : Vector3.one;
            Bounds b = sharedMesh.bounds;
            mesh.bounds = new Bounds(Vector3.Scale(b.center, scale), Vector3.Scale(b.size, scale));
        }
    }

    public class ParticleSystemRenderer : Renderer
    {
    }

    public class TrailRenderer : Renderer
    {
        public LineAlignment alignment { get; set; }
        public bool emitting { get; set; } = true;
        public Color startColor { get; set; }
        public Color endColor { get; set; }
        public float minVertexDistance { get; set; }
        public LineTextureMode textureMode { get; set; }
        public float time { get; set; }
        public AnimationCurve widthCurve { get; set; }
        public float widthMultiplier { get; set; }
    }

    public class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;
    }

    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; }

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

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);

        public bool isPlaying { get; private set; }

        // Nothing emits here: playing and stopping only hold the state, and a clearing stop empties the particles.
        public void Play(bool withChildren)
        {
            foreach (ParticleSystem system in withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this })
            {
                system.isPlaying = true;
            }
        }

        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (ParticleSystem system in withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this })
            {
                system.isPlaying = false;
            }
            if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear)
            {
                foreach (ParticleSystem system in withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this })
                {
                    system.particles = new Particle[0];
                }
            }
        }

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
            /// <summary>
            /// simulationSpace can only be read here and holds whatever the field was set to, which
            /// is Local by default. Unity's main module also lets it be set.
            /// </summary>
            public ParticleSystemSimulationSpace simulationSpace => system.simulationSpace;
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
            public Vector3 rotation3D { get; set; }
            public float remainingLifetime { get; set; }
            public float startLifetime { get; set; }
            public uint randomSeed { get; set; }
        }
    }

    public class AnimatorControllerParameter
    {
        public string name { get; set; }
    }

    // Holds parameter values; there is no controller or clip to run.
    public class Animator : Behaviour
    {
        private readonly Dictionary<int, string> names = new Dictionary<int, string>();
        private readonly Dictionary<int, float> values = new Dictionary<int, float>();

        public float speed { get; set; } = 1f;

        /// <summary>
        /// Unity lists the controller's parameters and ignores SetFloat for a name the controller
        /// lacks. Here every name ever passed to SetFloat becomes a parameter, and no other name is
        /// one.
        /// </summary>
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
        public float GetFloat(string name) => GetFloat(StringToHash(name));
        public float GetFloat(int id) => values.TryGetValue(id, out float v) ? v : 0f;

        // Without a controller there is only the base layer.
        public int GetLayerIndex(string layerName) => layerName == "Base Layer" ? 0 : -1;

        // The placeholder models carry no controller, so there are no states: the mod's state checks find none.
        public bool HasState(int layerIndex, int stateID) => false;
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off,
        On,
    }
}
