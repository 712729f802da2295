using UnityEngine;

namespace ZenroLix;

/* SHAPES, MATERIALS, LIGHTS AND SOUNDS MADE IN CODE.
   Templates, the models that copies are made from, live under Root: a
   hidden, inactive object kept across scenes, so a template is never seen
   and its parts never run. Materials are made once per name and shared.
   Box and Rod are bare shapes with no collider; a caller that wants one
   adds its own. */
internal static class Models
{
    private static GameObject _root;
    private static readonly Dictionary<string, Material> Mats = new Dictionary<string, Material>();
    private static readonly Dictionary<PrimitiveType, Mesh> Meshes = new Dictionary<PrimitiveType, Mesh>();

    public static Transform Root
    {
        get
        {
            if (_root == null)
            {
                _root = new GameObject("ZenroLix_Templates");
                _root.SetActive(false);
                _root.hideFlags = HideFlags.HideAndDontSave;
                UnityEngine.Object.DontDestroyOnLoad(_root);
            }
            return _root.transform;
        }
    }

    /// <summary>An empty object under Root, to build a template in.</summary>
    public static GameObject NewRoot(string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(Root, false);
        return go;
    }

    /// <summary>The material of this name, made the first time with this colour and finish.</summary>
    public static Material Mat(string name, Color color, float metallic = 0f, float roughness = 0.5f)
    {
        // A material Unity has since destroyed compares null and is made again.
        if (Mats.TryGetValue(name, out var m) && m != null) return m;
        var shader = Shader.Find("Universal Render Pipeline/Lit");
        if (shader == null) shader = Shader.Find("Standard");
        m = new Material(shader);
        m.name = name;
        m.color = color;
        m.SetFloat("_Metallic", metallic);
        // The render pipeline reads smoothness, the opposite of roughness; the
        // built-in pipeline calls it _Glossiness.
        m.SetFloat("_Smoothness", 1f - roughness);
        m.SetFloat("_Glossiness", 1f - roughness);
        m.hideFlags = HideFlags.DontUnloadUnusedAsset;
        Mats[name] = m;
        return m;
    }

    /// <summary>One of the engine's primitives, placed, scaled and turned (euler, in degrees) under parent.</summary>
    public static GameObject Prim(PrimitiveType type, Transform parent, Vector3 local, Vector3 scale, Material m, Vector3 euler = default)
    {
        var go = GameObject.CreatePrimitive(type);
        go.transform.SetParent(parent, false);
        go.transform.localPosition = local;
        go.transform.localRotation = Quaternion.Euler(euler);
        go.transform.localScale = scale;
        var r = go.GetComponent<Renderer>();
        if (r != null) r.sharedMaterial = m;
        return go;
    }

    /// <summary>A box of this size centred on center.</summary>
    public static GameObject Box(Transform parent, Vector3 center, Vector3 size, Material m)
    {
        return Bare(PrimitiveType.Cube, parent, center, size, m);
    }

    /// <summary>An upright rod of this radius and height centred on center.</summary>
    public static GameObject Rod(Transform parent, Vector3 center, float radius, float height, Material m)
    {
        // The engine's cylinder is 1 across and 2 tall.
        return Bare(PrimitiveType.Cylinder, parent, center, new Vector3(radius * 2f, height / 2f, radius * 2f), m);
    }

    // A primitive's shape and material without the collider a primitive comes
    // with, so a caller can add its own.
    private static GameObject Bare(PrimitiveType type, Transform parent, Vector3 local, Vector3 scale, Material m)
    {
        var go = new GameObject(type.ToString());
        go.transform.SetParent(parent, false);
        go.transform.localPosition = local;
        go.transform.localScale = scale;
        go.AddComponent<MeshFilter>().sharedMesh = MeshOf(type);
        go.AddComponent<MeshRenderer>().sharedMaterial = m;
        return go;
    }

    // The engine's mesh for a primitive, taken once from a primitive kept under Root.
    private static Mesh MeshOf(PrimitiveType type)
    {
        if (Meshes.TryGetValue(type, out var mesh) && mesh != null) return mesh;
        var holder = GameObject.CreatePrimitive(type);
        holder.transform.SetParent(Root, false);
        mesh = holder.GetComponent<MeshFilter>().sharedMesh;
        Meshes[type] = mesh;
        return mesh;
    }

    public static Light AddPointLight(Transform parent, string name, Vector3 local, float range, float intensity, Color color)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.transform.localPosition = local;
        var l = go.AddComponent<Light>();
        l.type = LightType.Point;
        l.range = range;
        l.intensity = intensity;
        l.color = color;
        return l;
    }

    /// <summary>A sound source, not yet playing. clip3d false is heard the same everywhere; max is where a 3D sound fades out.</summary>
    public static AudioSource AddAudio(Transform parent, string name, Vector3 local, AudioClip clip,
        bool loop = false, bool clip3d = true, float volume = 1f, float max = 30f)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.transform.localPosition = local;
        var a = go.AddComponent<AudioSource>();
        a.clip = clip;
        a.loop = loop;
        a.playOnAwake = false;
        a.spatialBlend = clip3d ? 1f : 0f;
        a.volume = volume;
        a.rolloffMode = AudioRolloffMode.Linear;
        a.maxDistance = max;
        return a;
    }

    /// <summary>A plain icon: a square of this colour with a darker edge, for an item whose model hasn't been rendered.</summary>
    public static Sprite FallbackIcon(Color c)
    {
        const int size = 64, edge = 4;
        var fill = (Color32)c;
        var dark = (Color32)new Color(c.r * 0.5f, c.g * 0.5f, c.b * 0.5f, 1f);
        var px = new Color32[size * size];
        for (int y = 0; y < size; y++)
            for (int x = 0; x < size; x++)
                px[y * size + x] = x < edge || y < edge || x >= size - edge || y >= size - edge ? dark : fill;
        var tex = new Texture2D(size, size, TextureFormat.RGBA32, false);
        tex.SetPixels32(new Il2CppInterop.Runtime.InteropTypes.Arrays.Il2CppStructArray<Color32>(px));
        tex.Apply();
        // Kept across scene loads, like the item that shows it.
        tex.hideFlags = HideFlags.HideAndDontSave;
        var s = Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f));
        s.hideFlags = HideFlags.HideAndDontSave;
        return s;
    }
}
