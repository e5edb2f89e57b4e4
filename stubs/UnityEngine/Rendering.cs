// Stand-in for Unity's render objects (Renderer, MeshRenderer, LineRenderer, MeshFilter, Mesh, Material,
// Shader, Texture, Texture2D, RenderTexture, GL, Graphics, GUI, GUIStyle, Gradient, AnimationCurve, Light,
// RenderSettings): plain data holders, no renderer and no pixels drawn. They keep what the code sets and
// give it back with Unity's copy rules (Renderer.material and MeshFilter.mesh are per-object copies).
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        // Any name is found: there are no real shaders, a material only keeps its properties.
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> props = new Dictionary<string, object>();
        internal Renderer owner;   // the renderer that made this copy through Renderer.material

        public Material(Shader shader) { name = shader != null ? shader.name : ""; }
        public Material(Material source)
        {
            name = source.name;
            foreach (var kv in source.props) props[kv.Key] = kv.Value;
            renderQueue = source.renderQueue;
        }

        public int renderQueue { get; set; } = -1;
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

        public bool HasProperty(string name) { return name == "_Color" || name == "_MainTex" || props.ContainsKey(name); }
        T Get<T>(string name, T fallback) { object v; return props.TryGetValue(name, out v) && v is T t ? t : fallback; }

        public void SetFloat(string name, float value) { props[name] = value; }
        public float GetFloat(string name) { return Get(name, 0f); }
        public void SetColor(string name, Color value) { props[name] = value; }
        public Color GetColor(string name) { return Get(name, name == "_Color" ? new Color(1f, 1f, 1f, 1f) : new Color(0f, 0f, 0f, 0f)); }
        public void SetTexture(string name, Texture value) { props[name] = value; }
        public Texture GetTexture(string name) { return Get<Texture>(name, null); }
        public void SetVector(string name, Vector4 value) { props[name] = value; }
        public Vector4 GetVector(string name) { return Get(name, new Vector4(0f, 0f, 0f, 0f)); }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
        public Material sharedMaterial { get; set; }

        // Unity semantics: the first read gives this renderer its own copy of the shared material.
        public Material material
        {
            get
            {
                if (sharedMaterial != null && sharedMaterial.owner != this)
                {
                    sharedMaterial = new Material(sharedMaterial) { name = sharedMaterial.name + " (Instance)", owner = this };
                }
                return sharedMaterial;
            }
            set
            {
                sharedMaterial = value;
                if (value != null && value.owner == null) value.owner = this;
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        Vector3[] positions = new Vector3[0];
        Gradient gradient = new Gradient();

        public bool useWorldSpace { get; set; } = true;
        public int positionCount
        {
            get { return positions.Length; }
            set { System.Array.Resize(ref positions, System.Math.Max(0, value)); }
        }
        public void SetPositions(Vector3[] points)
        {
            System.Array.Copy(points, positions, System.Math.Min(points.Length, positions.Length));
        }
        // Kept as a copy of the keys, as Unity does, so later changes to the given gradient don't show.
        public Gradient colorGradient
        {
            get { return gradient.Copy(); }
            set { gradient = value == null ? new Gradient() : value.Copy(); }
        }
    }

    public class Mesh : Object
    {
        Vector3[] _vertices = new Vector3[0], _normals = new Vector3[0];
        Vector2[] _uv = new Vector2[0];
        Vector4[] _tangents = new Vector4[0];
        Color[] _colors = new Color[0];
        int[] _triangles = new int[0];
        internal MeshFilter owner;   // the filter that made this copy through MeshFilter.mesh

        static T[] Copy<T>(T[] a) { return a == null ? new T[0] : (T[])a.Clone(); }

        // Like Unity, each getter returns a copy: changing it changes nothing until it is set back.
        public Vector3[] vertices { get { return Copy(_vertices); } set { _vertices = Copy(value); } }
        public int[] triangles { get { return Copy(_triangles); } set { _triangles = Copy(value); } }
        public Vector2[] uv { get { return Copy(_uv); } set { _uv = Copy(value); } }
        public Vector3[] normals { get { return Copy(_normals); } set { _normals = Copy(value); } }
        public Vector4[] tangents { get { return Copy(_tangents); } set { _tangents = Copy(value); } }
        public Color[] colors { get { return Copy(_colors); } set { _colors = Copy(value); } }

        public void Clear()
        {
            _vertices = new Vector3[0]; _normals = new Vector3[0]; _uv = new Vector2[0];
            _tangents = new Vector4[0]; _colors = new Color[0]; _triangles = new int[0];
        }
        // Bounds only serve culling, which is not rebuilt.
        public void RecalculateBounds() { }

        internal Mesh Clone()
        {
            return new Mesh { name = name + " Instance", _vertices = Copy(_vertices), _normals = Copy(_normals), _uv = Copy(_uv),
                _tangents = Copy(_tangents), _colors = Copy(_colors), _triangles = Copy(_triangles) };
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }

        // Unity semantics: the first read gives this filter its own copy of the shared mesh.
        public Mesh mesh
        {
            get
            {
                if (sharedMesh == null) sharedMesh = new Mesh { owner = this };
                else if (sharedMesh.owner != this) { sharedMesh = sharedMesh.Clone(); sharedMesh.owner = this; }
                return sharedMesh;
            }
            set
            {
                sharedMesh = value;
                if (value != null && value.owner == null) value.owner = this;
            }
        }
    }

    public class Texture : Object
    {
        internal int texWidth, texHeight;
        public virtual int width { get { return texWidth; } }
        public virtual int height { get { return texHeight; } }
    }

    public class Texture2D : Texture
    {
        internal byte[] pixels;   // RGBA8, row-major
        public Texture2D(int width, int height)
        {
            texWidth = width; texHeight = height;
            pixels = new byte[width * height * 4];
        }
    }

    public enum RenderTextureFormat { ARGB32 }
    public enum RenderTextureReadWrite { Default }
    public enum FilterMode { Bilinear, Trilinear }

    public class RenderTexture : Texture
    {
        static RenderTexture current;
        static RenderTexture() { EngineHost.OnReset += () => current = null; }

        // The image last drawn into this texture (Graphics.DrawTexture): a smoothed copy's origin.
        internal Texture source;

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            texWidth = width; texHeight = height;
        }

        public static RenderTexture active { get { return current; } set { current = value; } }
        public bool autoGenerateMips { get; set; } = true;
        public bool useMipMap { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public int anisoLevel { get; set; } = 1;

        public bool Create() { return true; }
        public void Release() { source = null; }
        protected internal override void OnDestroyEngine() { Release(); }
    }

    // Matrix state of a renderer that is not rebuilt: these calls only bracket a draw and track nothing.
    public static class GL
    {
        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void LoadPixelMatrix(float left, float right, float bottom, float top) { }
    }

    public static class Graphics
    {
        // The active render texture now holds a scaled copy of the texture: it records where it came from.
        public static void DrawTexture(Rect screenRect, Texture texture, Material mat)
        {
            var target = RenderTexture.active;
            if (target != null) target.source = texture;
        }
    }

    public class GUIStyleState { public Color textColor { get; set; } }

    public class GUIStyle
    {
        public int fontSize { get; set; }
        public GUIStyleState normal { get; } = new GUIStyleState();
    }

    public static class GUI
    {
        internal static string LastLabel;   // the last text drawn, for the host to show
        static GUI() { EngineHost.OnReset += () => LastLabel = null; }
        public static void Label(Rect position, string text, GUIStyle style) { LastLabel = text; }
    }

    public struct GradientColorKey
    {
        public Color color { get; set; }
        public float time { get; set; }
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    public struct GradientAlphaKey
    {
        public float alpha { get; set; }
        public float time { get; set; }
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    public class Gradient
    {
        GradientColorKey[] ck = { new GradientColorKey(new Color(1f, 1f, 1f, 1f), 0f), new GradientColorKey(new Color(1f, 1f, 1f, 1f), 1f) };
        GradientAlphaKey[] ak = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            ck = (GradientColorKey[])colorKeys.Clone();
            ak = (GradientAlphaKey[])alphaKeys.Clone();
            System.Array.Sort(ck, (a, b) => a.time.CompareTo(b.time));
            System.Array.Sort(ak, (a, b) => a.time.CompareTo(b.time));
        }

        internal Gradient Copy() { var g = new Gradient(); g.SetKeys(ck, ak); return g; }
    }

    public struct Keyframe
    {
        public float time { get; set; }
        public float value { get; set; }
        public float inTangent { get; set; }
        public float outTangent { get; set; }
        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent;
        }
    }

    public class AnimationCurve
    {
        Keyframe[] k;

        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }
        public Keyframe[] keys
        {
            get { return (Keyframe[])k.Clone(); }
            set { k = value == null ? new Keyframe[0] : (Keyframe[])value.Clone(); System.Array.Sort(k, (a, b) => a.time.CompareTo(b.time)); }
        }
        // Cubic Hermite between the keys around the time, from their values and tangents; clamped outside.
        public float Evaluate(float time)
        {
            if (k.Length == 0) return 0f;
            if (time <= k[0].time) return k[0].value;
            if (time >= k[k.Length - 1].time) return k[k.Length - 1].value;
            int i = 0;
            while (time >= k[i + 1].time) i++;
            Keyframe a = k[i], b = k[i + 1];
            float dt = b.time - a.time, s = (time - a.time) / dt, s2 = s * s, s3 = s2 * s;
            return (2 * s3 - 3 * s2 + 1) * a.value + (s3 - 2 * s2 + s) * dt * a.outTangent
                 + (-2 * s3 + 3 * s2) * b.value + (s3 - s2) * dt * b.inTangent;
        }
    }

    public class Light : Behaviour
    {
        public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
    }

    public static class RenderSettings
    {
        static RenderSettings() { EngineHost.OnReset += () => skybox = null; }
        public static Material skybox { get; set; }
    }
}
