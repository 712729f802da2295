/*
 * Turns a binary glTF file into a tree of GameObjects under a parent; the file comes either as
 * bytes or as a manifest resource. LoadEmbedded fetches the bytes through Resource. Load checks
 * the header, splits out the JSON and BIN chunks, and hands them to a Glb, which walks from the
 * top nodes down and builds each node's transform and mesh. A mesh's positions, normals and
 * indices come from accessors that Locate bounds-checks against the BIN chunk, and its materials
 * come through Models.Mat. If building fails, the half-made root is destroyed and the exception
 * goes on to the caller.
 */
using System.Buffers.Binary;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using UnityEngine;

namespace ZenroLix;

/* MODELS SHIPPED INSIDE THE MOD, AS BINARY glTF.
   A .glb file embedded in the mod is read and built into objects: one per
   node, with its name and transform, a mesh and its materials where the
   node has one, and a box collider fitted to each mesh. Only what the mods'
   models use is read: positions, normals, indices and each material's name
   and base colour. glTF is right-handed and the engine left-handed, so X
   is mirrored and every triangle turned round to keep its front.
   Anything missing or unreadable throws; the callers fall back to simple
   shapes. */
internal static class GltfLoader
{
    private const uint Magic = 0x46546C67, JsonChunk = 0x4E4F534A, BinChunk = 0x004E4942;   // "glTF", "JSON", "BIN\0"

    /// <summary>The embedded model of that name, built under parent.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]   // so the calling assembly is the mod's, not ours
    public static GameObject LoadEmbedded(string file, Transform parent)
    {
        byte[] data = Resource(Assembly.GetCallingAssembly(), file)
            ?? throw new FileNotFoundException("no embedded model named " + file);
        // The root takes the file name minus its last extension, so "Models.crate.glb" gives a
        // root named "Models.crate".
        return Load(data, Path.GetFileNameWithoutExtension(file), parent);
    }

    // The caller's assembly first, then every loaded one, so a model may be
    // shipped by another of the author's assemblies.
    private static byte[] Resource(Assembly first, string name)
    {
        // The caller's assembly is also in the domain's list, so it is asked twice when it lacks
        // the resource; the first stream found wins.
        foreach (var a in new[] { first }.Concat(AppDomain.CurrentDomain.GetAssemblies()))
        {
            Stream s = null;
            // Dynamic assemblies are skipped, and an exception from one assembly is swallowed so
            // the search goes on to the next.
            try { if (!a.IsDynamic) s = a.GetManifestResourceStream(name); } catch { }
            if (s == null) continue;
            using (s) { var ms = new MemoryStream(); s.CopyTo(ms); return ms.ToArray(); }
        }
        return null;
    }

    public static GameObject Load(byte[] b, string name, Transform parent)
    {
        // The 12-byte header: magic, version, total length; then chunks of
        // length, type and data.
        if (b.Length < 20 || U32(b, 0) != Magic) throw new InvalidDataException(name + " isn't a binary glTF file");
        if (U32(b, 4) != 2) throw new InvalidDataException(name + " is glTF version " + U32(b, 4) + ", not 2");
        // The declared length is capped at what was actually read: a header claiming 5000 bytes on
        // a 4000-byte array gives 4000.
        long total = Math.Min(U32(b, 8), (uint)b.Length);
        JsonElement? json = null;
        int bin = -1, binLen = 0;
        // Each pass reads one 8-byte chunk header and skips its data; the loop ends once fewer
        // than 8 bytes remain before total.
        for (long at = 12; at + 8 <= total;)
        {
            uint len = U32(b, (int)at), type = U32(b, (int)at + 4);
            // The sum is done in long, so a length near the uint maximum can't wrap round and pass
            // the check.
            if (at + 8 + len > total) throw new InvalidDataException(name + ": a chunk runs past the end of the file");
            // Only the first JSON and first BIN chunks are kept; later ones of either type, and
            // chunks of other types, are stepped over.
            if (type == JsonChunk && json == null) json = JsonDocument.Parse(new ReadOnlyMemory<byte>(b, (int)at + 8, (int)len)).RootElement;
            else if (type == BinChunk && bin < 0) { bin = (int)at + 8; binLen = (int)len; }
            at += 8 + len;
        }
        if (json == null) throw new InvalidDataException(name + " has no JSON chunk");

        // Bin is an offset into the whole array B, not a copy; it stays -1 with no BIN chunk, and
        // Locate then rejects every accessor.
        var g = new Glb { Json = json.Value, B = b, Bin = bin, BinLen = binLen, Name = name };
        var root = new GameObject(name);
        // Passing false keeps the local transform, so the model sits relative to parent rather
        // than at the world origin.
        root.transform.SetParent(parent, false);
        try
        {
            foreach (int n in g.TopNodes()) g.Node(n, root.transform);
        }
        catch
        {
            // Unity destroys the object at the end of the frame, not at once; the rethrow lets the
            // caller fall back.
            UnityEngine.Object.Destroy(root);
            throw;
        }
        return root;
    }

    /// <summary>
    /// Reads four little-endian bytes at the offset; an offset with fewer than four bytes after it
    /// throws.
    /// </summary>
    private static uint U32(byte[] b, int at) => BinaryPrimitives.ReadUInt32LittleEndian(b.AsSpan(at));

    private sealed class Glb
    {
        public JsonElement Json;
        public byte[] B;
        public int Bin, BinLen;
        public string Name;

        // The default scene's nodes; with no scenes, every node that is no other's child.
        public IEnumerable<int> TopNodes()
        {
            if (Json.TryGetProperty("scenes", out var scenes) && scenes.GetArrayLength() > 0)
            {
                // The scene index defaults to 0; an index past the end of the scenes array throws.
                var scene = scenes[Int(Json, "scene", 0)];
                return scene.TryGetProperty("nodes", out var ns) ? ns.EnumerateArray().Select(e => e.GetInt32()).ToList() : new List<int>();
            }
            if (!Json.TryGetProperty("nodes", out var nodes)) return new List<int>();
            var children = new HashSet<int>();
            foreach (var n in nodes.EnumerateArray())
                if (n.TryGetProperty("children", out var c)) foreach (var k in c.EnumerateArray()) children.Add(k.GetInt32());
            // Any index named as a child anywhere is left out: with four nodes where node 0 has
            // children [1,2], the tops are 0 and 3.
            return Enumerable.Range(0, nodes.GetArrayLength()).Where(i => !children.Contains(i)).ToList();
        }

        public void Node(int i, Transform parent)
        {
            var n = Json.GetProperty("nodes")[i];
            // An unnamed node 3 is called "Node3".
            var go = new GameObject(Str(n, "name") ?? "Node" + i);
            var t = go.transform;
            t.SetParent(parent, false);
            if (n.TryGetProperty("translation", out var p)) t.localPosition = new Vector3(-F(p, 0), F(p, 1), F(p, 2));
            // Mirroring X turns the rotation about Y and Z the other way.
            if (n.TryGetProperty("rotation", out var r)) t.localRotation = new Quaternion(F(r, 0), -F(r, 1), -F(r, 2), F(r, 3));
            // Scale is not mirrored, because reflecting X and scaling along the axes commute.
            if (n.TryGetProperty("scale", out var s)) t.localScale = new Vector3(F(s, 0), F(s, 1), F(s, 2));
            if (n.TryGetProperty("mesh", out var m)) Mesh(m.GetInt32(), go);
            if (n.TryGetProperty("children", out var kids))
                foreach (var k in kids.EnumerateArray()) Node(k.GetInt32(), t);
        }

        // All of a mesh's triangle primitives as one mesh, one submesh and material each.
        private void Mesh(int index, GameObject go)
        {
            var verts = new List<Vector3>();
            var norms = new List<Vector3>();
            var subs = new List<int[]>();
            var mats = new List<Material>();
            foreach (var p in Json.GetProperty("meshes")[index].GetProperty("primitives").EnumerateArray())
            {
                if (Int(p, "mode", 4) != 4) continue;   // triangles only; points and lines are skipped
                var attr = p.GetProperty("attributes");
                // The offset where this primitive's vertices start in the merged list; its indices
                // are shifted by it, so after a 24-vertex primitive, index 0 becomes 24.
                int first = verts.Count;
                var pos = Floats(attr.GetProperty("POSITION").GetInt32(), 3);
                for (int k = 0; k < pos.Length; k += 3) verts.Add(new Vector3(-pos[k], pos[k + 1], pos[k + 2]));
                if (attr.TryGetProperty("NORMAL", out var na))
                {
                    var nf = Floats(na.GetInt32(), 3);
                    for (int k = 0; k < nf.Length; k += 3) norms.Add(new Vector3(-nf[k], nf[k + 1], nf[k + 2]));
                }
                // With no index accessor, the vertices are taken in order, three to a triangle:
                // 0,1,2 then 3,4,5.
                int[] idx = p.TryGetProperty("indices", out var ia) ? Ints(ia.GetInt32()) : Enumerable.Range(0, pos.Length / 3).ToArray();
                // A trailing one or two indices are dropped: 8 indices give 6, two triangles.
                var tri = new int[idx.Length - idx.Length % 3];
                // The second and third corners swap: the mirror turned the winding round.
                for (int k = 0; k < tri.Length; k += 3)
                { tri[k] = first + idx[k]; tri[k + 1] = first + idx[k + 2]; tri[k + 2] = first + idx[k + 1]; }
                subs.Add(tri);
                mats.Add(Material(Int(p, "material", -1)));
            }
            // A mesh whose primitives are all points or lines gets no MeshFilter, renderer or
            // collider.
            if (subs.Count == 0) return;

            var mesh = new Mesh();
            mesh.name = Name + "_" + go.name;
            // Unity's default 16-bit index format stops at 65535, so larger meshes switch to
            // 32-bit; this must come before SetTriangles.
            if (verts.Count > 65535) mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
            mesh.vertices = verts.ToArray();
            // Normals are kept only when every primitive had them; otherwise they are worked out.
            bool haveNormals = norms.Count == verts.Count;
            if (haveNormals) mesh.normals = norms.ToArray();
            // Submesh i is drawn with mats[i], because both lists were filled in the same loop.
            mesh.subMeshCount = subs.Count;
            for (int i = 0; i < subs.Count; i++) mesh.SetTriangles(subs[i], i);
            // Recalculating normals uses the triangles, so it must follow SetTriangles.
            if (!haveNormals) mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            go.AddComponent<MeshRenderer>().sharedMaterials = mats.ToArray();
            // The mesh bounds and the collider's centre and size are both in the object's local
            // space, so the box follows the node's transform.
            var box = go.AddComponent<BoxCollider>();
            box.center = mesh.bounds.center;
            box.size = mesh.bounds.size;
        }

        // By name through Models.Mat, so every model and copy shares one
        // material per name. glTF's default finish is fully metallic and rough.
        private Material Material(int i)
        {
            // A primitive with no material gets the shared white default.
            if (i < 0) return Models.Mat("gltf_default", Color.white);
            var m = Json.GetProperty("materials")[i];
            Color c = Color.white;
            float metal = 1f, rough = 1f;
            if (m.TryGetProperty("pbrMetallicRoughness", out var pbr))
            {
                if (pbr.TryGetProperty("baseColorFactor", out var f)) c = new Color(F(f, 0), F(f, 1), F(f, 2), F(f, 3));
                // When pbrMetallicRoughness exists but lacks a factor, that factor stays at 1.
                metal = pbr.TryGetProperty("metallicFactor", out var mf) ? mf.GetSingle() : 1f;
                rough = pbr.TryGetProperty("roughnessFactor", out var rf) ? rf.GetSingle() : 1f;
            }
            // An unnamed material 2 in a file named "crate" is asked for as "crate_material2".
            return Models.Mat(Str(m, "name") ?? Name + "_material" + i, c, metal, rough);
        }

        // Where an accessor's elements start in the file, how far apart they
        // are and how many there are, checked against the BIN chunk.
        private (int at, int stride, int count) Locate(JsonElement a, int elemSize)
        {
            int count = a.GetProperty("count").GetInt32();
            if (!a.TryGetProperty("bufferView", out var bv)) throw new InvalidDataException(Name + ": an accessor without data");
            var v = Json.GetProperty("bufferViews")[bv.GetInt32()];
            // Only the file's own BIN chunk (buffer 0) is read, never an outside file.
            if (Int(v, "buffer", 0) != 0 || Bin < 0) throw new InvalidDataException(Name + ": data outside the file");
            // The three offsets add up: with the BIN chunk at byte 1000, a view offset of 64 and
            // an accessor offset of 12, the first element starts at 1076.
            int at = Bin + Int(v, "byteOffset", 0) + Int(a, "byteOffset", 0);
            int stride = Int(v, "byteStride", 0);
            // A stride of 0 means tightly packed, so three floats are 12 bytes apart.
            if (stride == 0) stride = elemSize;
            // The last element's end must lie within the BIN chunk: 10 elements of 12 bytes at
            // 1076 end at 1196. An empty accessor skips the check and reads nothing.
            if (count > 0 && (long)at + (long)(count - 1) * stride + elemSize > Bin + BinLen)
                throw new InvalidDataException(Name + ": an accessor runs past its data");
            return (at, stride, count);
        }

        private float[] Floats(int accessor, int comps)
        {
            var a = Json.GetProperty("accessors")[accessor];
            if (a.GetProperty("componentType").GetInt32() != 5126) throw new InvalidDataException(Name + ": expected float values");
            var (at, stride, count) = Locate(a, comps * 4);
            var f = new float[count * comps];
            // Elements are stride bytes apart and components 4 bytes apart within each element, so
            // interleaved data reads correctly.
            for (int i = 0; i < count; i++)
                for (int c = 0; c < comps; c++)
                    f[i * comps + c] = BinaryPrimitives.ReadSingleLittleEndian(B.AsSpan(at + i * stride + c * 4));
            return f;
        }

        // Indices as unsigned bytes (5121), shorts (5123) or ints (5125).
        private int[] Ints(int accessor)
        {
            var a = Json.GetProperty("accessors")[accessor];
            int type = a.GetProperty("componentType").GetInt32();
            int size = type == 5121 ? 1 : type == 5123 ? 2 : type == 5125 ? 4 : throw new InvalidDataException(Name + ": indices of type " + type);
            // The index size doubles as the element size, so packed indices are 1, 2 or 4 bytes
            // apart.
            var (at, stride, count) = Locate(a, size);
            var r = new int[count];
            for (int i = 0; i < count; i++)
            {
                int o = at + i * stride;
                r[i] = size == 1 ? B[o] : size == 2 ? BinaryPrimitives.ReadUInt16LittleEndian(B.AsSpan(o)) : (int)BinaryPrimitives.ReadUInt32LittleEndian(B.AsSpan(o));
            }
            return r;
        }
    }

    /// <summary>
    /// GetInt32 throws when the property is present but is not a whole number that fits an int.
    /// </summary>
    private static int Int(JsonElement e, string key, int fallback) => e.TryGetProperty(key, out var v) ? v.GetInt32() : fallback;
    /// <summary>
    /// A property that is present but not a string counts as missing.
    /// </summary>
    private static string Str(JsonElement e, string key) => e.TryGetProperty(key, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;
    private static float F(JsonElement arr, int i) => arr[i].GetSingle();
}
