// Stand-in for the engine's rendering side, with no renderer behind it: textures keep their
// pixels, meshes their vertices and bounds, renderers their materials and world bounds; lights
// and Graphics.DrawTexture only hold or take what they are given.
using Il2CppInterop.Runtime.InteropTypes.Arrays;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        private Color32[] _pixels;
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        /// <summary>
        /// The format and mip-chain flag are ignored here: pixels are always kept as Color32, one
        /// per texel, with no mip levels, where Unity sets both from these arguments.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width; this.height = height;
            _pixels = new Color32[width * height];
        }
        /// <summary>Row by row from the bottom left, as Unity lays them out.</summary>
        public void SetPixels32(Il2CppStructArray<Color32> colors)
        {
            Color32[] c = colors;
            if (c.Length != _pixels.Length) throw new ArgumentException("Texture2D.SetPixels32: size of data to be filled was larger than the size of the texture");
            System.Array.Copy(c, _pixels, c.Length);
        }
        /// <summary>
        /// Out-of-range coordinates are always clamped to the edge here; Unity clamps or repeats
        /// them by the texture's wrap mode, which repeats by default.
        /// </summary>
        public Color GetPixel(int x, int y) =>
            _pixels[Math.Clamp(y, 0, height - 1) * width + Math.Clamp(x, 0, width - 1)];
        // Nothing to upload to.
        public void Apply() { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);
        /// <summary>
        /// Pivot and pixelsPerUnit are dropped here, while Unity stores both on the sprite.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
            new Sprite { texture = texture, rect = rect };
    }

    public class Shader : Object
    {
        // No shader library here: every name is found.
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        private readonly Dictionary<string, float> _floats = new Dictionary<string, float>();
        public Shader shader;
        public Color color = Color.white;
        public Material(Shader shader) { this.shader = shader; }
        public void SetFloat(string name, float value) => _floats[name] = value;
    }

    public class Mesh : Object
    {
        private Vector3[] _vertices = System.Array.Empty<Vector3>();
        /// <summary>Setting them recalculates the bounds, as Unity does.</summary>
        public Vector3[] vertices { get => (Vector3[])_vertices.Clone(); set { _vertices = (Vector3[])(value ?? System.Array.Empty<Vector3>()).Clone(); RecalculateBounds(); } }
        public Vector3[] normals = System.Array.Empty<Vector3>();
        private List<int[]> _subMeshes = new List<int[]> { System.Array.Empty<int>() };
        public Rendering.IndexFormat indexFormat;
        public Bounds bounds;

        public int subMeshCount
        {
            get => _subMeshes.Count;
            set { while (_subMeshes.Count < value) _subMeshes.Add(System.Array.Empty<int>()); if (value >= 0 && value < _subMeshes.Count) _subMeshes.RemoveRange(value, _subMeshes.Count - value); }
        }
        /// <summary>Every submesh's triangles, one after another.</summary>
        public int[] triangles { get => _subMeshes.SelectMany(t => t).ToArray(); set => _subMeshes = new List<int[]> { (int[])value.Clone() }; }
        /// <summary>
        /// Unity recalculates the bounds here by default, but this leaves bounds as they were; only
        /// the vertices setter updates them.
        /// </summary>
        public void SetTriangles(int[] triangles, int submesh) => _subMeshes[submesh] = (int[])triangles.Clone();

        /// <summary>Each vertex's normal: the area-weighted sum of the faces around it.</summary>
        public void RecalculateNormals()
        {
            var n = new Vector3[_vertices.Length];
            var t = triangles;
            for (int i = 0; i + 2 < t.Length; i += 3)
            {
                var f = Vector3.Cross(_vertices[t[i + 1]] - _vertices[t[i]], _vertices[t[i + 2]] - _vertices[t[i]]);
                n[t[i]] += f; n[t[i + 1]] += f; n[t[i + 2]] += f;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            normals = n;
        }

        public void RecalculateBounds()
        {
            if (_vertices.Length == 0) { bounds = default; return; }
            var b = new Bounds(_vertices[0], Vector3.zero);
            foreach (var v in _vertices) b.Encapsulate(v);
            bounds = b;
        }

        // Unity's built-in primitives, as placeholders: the corners of their bounding boxes.
        internal static Mesh Primitive(PrimitiveType type)
        {
            Vector3 e = type switch
            {
                PrimitiveType.Capsule or PrimitiveType.Cylinder => new Vector3(0.5f, 1f, 0.5f),
                PrimitiveType.Plane => new Vector3(5f, 0f, 5f),
                PrimitiveType.Quad => new Vector3(0.5f, 0.5f, 0f),
                _ => new Vector3(0.5f, 0.5f, 0.5f),
            };
            var m = new Mesh { name = type.ToString() };
            var corners = new Vector3[8];
            for (int i = 0; i < 8; i++) corners[i] = new Vector3((i & 1) != 0 ? e.x : -e.x, (i & 2) != 0 ? e.y : -e.y, (i & 4) != 0 ? e.z : -e.z);
            m.vertices = corners;
            return m;
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        /// <summary>
        /// Gives the shared mesh itself; in Unity, reading mesh makes and assigns a copy of the
        /// shared mesh on first use, so edits don't reach other users of it.
        /// </summary>
        public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        private Material[] _materials = System.Array.Empty<Material>();
        public Rendering.ShadowCastingMode shadowCastingMode = Rendering.ShadowCastingMode.On;

        /// <summary>A copy: edit it and assign it back.</summary>
        public Material[] sharedMaterials { get => (Material[])_materials.Clone(); set => _materials = (Material[])(value ?? System.Array.Empty<Material>()).Clone(); }
        public Material sharedMaterial
        {
            get => _materials.Length > 0 ? _materials[0] : null;
            set { if (_materials.Length == 0) _materials = new Material[1]; else _materials = (Material[])_materials.Clone(); _materials[0] = value; }
        }

        protected virtual Mesh DrawnMesh => GetComponent<MeshFilter>()?.sharedMesh;

        /// <summary>The mesh's box carried into the world: an axis-aligned box around its eight corners.</summary>
        public Bounds bounds
        {
            get
            {
                var m = DrawnMesh;
                if (m == null) return new Bounds(transform.position, Vector3.zero);
                Vector3 lo = m.bounds.min, hi = m.bounds.max;
                var b = new Bounds(transform.TransformPoint(lo), Vector3.zero);
                for (int i = 1; i < 8; i++)
                    b.Encapsulate(transform.TransformPoint(new Vector3((i & 1) != 0 ? hi.x : lo.x, (i & 2) != 0 ? hi.y : lo.y, (i & 4) != 0 ? hi.z : lo.z)));
                return b;
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
        public bool updateWhenOffscreen;
        protected override Mesh DrawnMesh => sharedMesh;
    }

    public enum LightType { Spot = 0, Directional = 1, Point = 2 }
    public enum LightShadows { None, Hard, Soft }

    public class Light : Behaviour
    {
        public LightType type = LightType.Point;
        public float range = 10f, spotAngle = 30f, intensity = 1f;
        public Color color = Color.white;
        public LightShadows shadows = LightShadows.None;
    }

    public static class Graphics
    {
        // No renderer: nothing is drawn.
        public static void DrawTexture(Rect screenRect, Texture texture) { }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum IndexFormat { UInt16, UInt32 }
}
