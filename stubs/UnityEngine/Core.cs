// Stand-in for the engine's object model: Object (Unity's null, Instantiate as a deep copy,
// deferred Destroy, DestroyImmediate), GameObject, Component, Behaviour, MonoBehaviour and
// Transform (parents, world and local transforms, Find by path) and the scenes that hold the root
// objects.
using System.Collections;
using System.Reflection;
using Il2CppInterop.Runtime.InteropTypes;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8,
        DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61
    }

    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public class Object : Il2CppObjectBase
    {
        private string _name = "";
        public virtual string name { get => _name; set => _name = value ?? ""; }
        public HideFlags hideFlags;
        /// <summary>Set when a Destroy takes effect (end of frame); from then on the object is == null.</summary>
        internal bool Destroyed;

        // Unity's null: a destroyed object equals null.
        public static bool operator ==(Object a, Object b)
        {
            bool an = a is null || a.Destroyed, bn = b is null || b.Destroyed;
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object x ? this == x : o is null && Destroyed;
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => $"{name} ({GetType().FullName})";

        public static void Destroy(Object obj) => StubEngine.QueueDestroy(obj, float.NegativeInfinity);
        public static void Destroy(Object obj, float t) => StubEngine.QueueDestroy(obj, Time.time + t);
        public static void DestroyImmediate(Object obj) { if (obj != null) obj.DestroyNow(); }

        /// <summary>Keeps a root object (and what hangs under it) through scene unloads.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            var t = go.transform;
            while (t.parent != null) t = t.parent;
            t.gameObject.MoveToScene(SceneManager.Persistent);
        }

        /// <summary>Every component of that type (or active GameObject) on active objects in the loaded scenes.</summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var found = new List<T>();
            foreach (var root in SceneManager.AllRoots())
                foreach (var go in root.Tree())
                {
                    if (!go.activeInHierarchy) continue;
                    if (go is T g) found.Add(g);
                    foreach (var c in go.Components) if (c is T tc) found.Add(tc);
                }
            return found.ToArray();
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Copy(original, null);
        /// <summary>Under parent, keeping the original's local position, rotation and scale.</summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Copy(original, parent);

        // A GameObject (or a component's GameObject) is copied with its whole hierarchy: every
        // component is a field-by-field copy, and references into the copied hierarchy are
        // pointed at the copies. Anything else (a material, a mesh) is a plain copy.
        private static Object Copy(Object original, Transform parent)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var go = original as GameObject ?? (original as Component)?.gameObject;
            if (go == null)
            {
                var o = (Object)original.MemberwiseClone();
                o.Pointer = NewPointer();
                o.name = original.name + "(Clone)";
                return o;
            }
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var copy = CloneTree(go, map);
            foreach (var c in map.Values) if (c is Component comp && !(comp is Transform)) Repoint(comp, map);
            copy.name = go.name + "(Clone)";
            var t = copy.transform;
            if (parent != null) { t.ParentRaw = parent; parent.Children.Add(t); }
            else
            {
                t.LocalPos = go.transform.position;
                t.LocalRot = go.transform.rotation;
                copy.MoveToScene(SceneManager.Active);
            }
            return map[original];
        }

        private static GameObject CloneTree(GameObject g, Dictionary<Object, Object> map)
        {
            var n = (GameObject)g.MemberwiseClone();
            n.Pointer = NewPointer();
            n.Scene = null;
            n.Components = new List<Component>();
            map[g] = n;
            foreach (var c in g.Components)
            {
                if (c.Destroyed) continue;
                var cc = (Component)c.MemberwiseClone();
                cc.Pointer = NewPointer();
                cc.gameObject = n;
                n.Components.Add(cc);
                map[c] = cc;
            }
            var nt = (Transform)map[g.transform];
            n.transform = nt;
            nt.ParentRaw = null;
            nt.Children = new List<Transform>();
            foreach (var child in g.transform.Children)
            {
                var cg = CloneTree(child.gameObject, map);
                cg.transform.ParentRaw = nt;
                nt.Children.Add(cg.transform);
            }
            return n;
        }

        private static readonly Dictionary<Type, FieldInfo[]> FieldsOf = new();

        private static void Repoint(Component c, Dictionary<Object, Object> map)
        {
            if (!FieldsOf.TryGetValue(c.GetType(), out var fields))
            {
                var list = new List<FieldInfo>();
                for (var t = c.GetType(); t != null && t != typeof(Component); t = t.BaseType)
                    list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
                FieldsOf[c.GetType()] = fields = list.ToArray();
            }
            foreach (var f in fields)
            {
                var v = f.GetValue(c);
                if (v is Object o) { if (map.TryGetValue(o, out var m)) f.SetValue(c, m); }
                else if (v is Array a && typeof(Object).IsAssignableFrom(a.GetType().GetElementType()))
                {
                    // Arrays of engine objects are the copy's own (as a renderer's materials are).
                    var na = (Array)a.Clone();
                    for (int i = 0; i < na.Length; i++)
                        if (na.GetValue(i) is Object e && map.TryGetValue(e, out var me)) na.SetValue(me, i);
                    f.SetValue(c, na);
                }
                else if (v is IList l && v.GetType().IsGenericType && typeof(Object).IsAssignableFrom(v.GetType().GetGenericArguments()[0]))
                {
                    var nl = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var e in l) nl.Add(e is Object eo && map.TryGetValue(eo, out var me) ? me : e);
                    f.SetValue(c, nl);
                }
            }
        }

        // What a Destroy does once its time comes.
        internal virtual void DestroyNow() { Destroyed = true; }
    }

    public sealed class GameObject : Object
    {
        internal List<Component> Components = new List<Component>();
        /// <summary>The scene, for a root object.</summary>
        internal SceneData Scene;
        private bool _active = true;
        public int layer;
        public Transform transform { get; internal set; }

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            Components.Add(transform);
            MoveToScene(SceneManager.Active);
        }

        public bool activeInHierarchy => _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public void SetActive(bool value) { _active = value; }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            if (c is Transform t)
            {
                // A RectTransform takes the plain Transform's place.
                var old = transform;
                t.LocalPos = old.LocalPos; t.LocalRot = old.LocalRot; t.LocalScale = old.LocalScale;
                t.ParentRaw = old.ParentRaw; t.Children = old.Children;
                foreach (var ch in t.Children) ch.ParentRaw = t;
                if (t.ParentRaw != null) t.ParentRaw.Children[t.ParentRaw.Children.IndexOf(old)] = t;
                Components[Components.IndexOf(old)] = t;
                transform = t;
                old.Destroyed = true;
                return t;
            }
            Components.Add(c);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (var c in Components) if (!c.Destroyed && c is T t) return t;
            return default;
        }
        public Component GetComponent(Type type)
        {
            foreach (var c in Components) if (!c.Destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            foreach (var go in Tree(includeInactive)) { var c = go.GetComponent<T>(); if (c != null) return c; }
            return default;
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            foreach (var go in Tree(includeInactive))
                foreach (var c in go.Components) if (!c.Destroyed && c is T t) found.Add(t);
            return found.ToArray();
        }

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (var t = transform; t != null; t = t.parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }

        // This object and everything under it, depth first; inactive branches only when asked.
        internal IEnumerable<GameObject> Tree(bool includeInactive = true)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (var ch in transform.Children.ToArray())
                foreach (var go in ch.gameObject.Tree(includeInactive)) yield return go;
        }

        /// <summary>An active object by name, or by path ("A/B/C") from an object named A.</summary>
        public static GameObject Find(string name)
        {
            // The leading '/' is trimmed away, so "/A" finds an active A at any depth in this
            // stub. In Unity, a leading '/' asks for a root object only.
            var parts = name.Trim('/').Split('/');
            foreach (var root in SceneManager.AllRoots())
                foreach (var go in root.Tree(false))
                {
                    if (go.name != parts[0]) continue;
                    var t = parts.Length == 1 ? go.transform : go.transform.Find(string.Join("/", parts, 1, parts.Length - 1));
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
            return null;
        }

        /// <summary>A placeholder mesh of the primitive's size, a renderer, and Unity's collider for it.</summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = Mesh.Primitive(type);
            go.AddComponent<MeshRenderer>();
            switch (type)
            {
                case PrimitiveType.Sphere: go.AddComponent<SphereCollider>(); break;
                case PrimitiveType.Capsule:
                case PrimitiveType.Cylinder: go.AddComponent<CapsuleCollider>(); break;
                case PrimitiveType.Cube: go.AddComponent<BoxCollider>(); break;
                default: go.AddComponent<MeshCollider>(); break;
            }
            return go;
        }

        internal void MoveToScene(SceneData scene)
        {
            Scene?.Roots.Remove(this);
            Scene = scene;
            scene?.Roots.Add(this);
        }

        internal SceneData SceneOf()
        {
            var t = transform;
            while (t.parent != null) t = t.parent;
            return t.gameObject.Scene;
        }

        internal override void DestroyNow()
        {
            if (Destroyed) return;
            var t = transform;
            if (t.ParentRaw != null) { t.ParentRaw.Children.Remove(t); t.ParentRaw = null; }
            MoveToScene(null);
            foreach (var go in Tree())
            {
                go.Destroyed = true;
                foreach (var c in go.Components) c.Destroyed = true;
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => gameObject.GetComponentInParent<T>(includeInactive);

        /// <summary>
        /// Destroying a Transform on its own silently does nothing in this stub. Unity refuses it
        /// and logs an error.
        /// </summary>
        internal override void DestroyNow()
        {
            // A Transform goes only with its GameObject.
            if (this is Transform || Destroyed) return;
            Destroyed = true;
            gameObject?.Components.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour { }

    public class Transform : Component
    {
        internal Transform ParentRaw;
        internal List<Transform> Children = new List<Transform>();
        internal Vector3 LocalPos;
        internal Quaternion LocalRot = Quaternion.identity;
        internal Vector3 LocalScale = Vector3.one;

        public Transform parent { get => ParentRaw; set => SetParent(value, true); }
        public Vector3 localPosition { get => LocalPos; set => LocalPos = value; }
        public Quaternion localRotation { get => LocalRot; set => LocalRot = value; }
        public Vector3 localScale { get => LocalScale; set => LocalScale = value; }

        public Vector3 position
        {
            get => ParentRaw == null ? LocalPos : ParentRaw.TransformPoint(LocalPos);
            set => LocalPos = ParentRaw == null ? value : ParentRaw.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => ParentRaw == null ? LocalRot : ParentRaw.rotation * LocalRot;
            set => LocalRot = ParentRaw == null ? value : Quaternion.Inverse(ParentRaw.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        /// <summary>
        /// This stub multiplies scales axis by axis up the chain and ignores the rotations in
        /// between. Unity derives lossyScale from the world matrix, so a rotated child under a
        /// non-uniformly scaled parent can read differently there. SetParent uses this value to
        /// keep world scale.
        /// </summary>
        public Vector3 lossyScale => ParentRaw == null ? LocalScale : Vector3.Scale(ParentRaw.lossyScale, LocalScale);

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        public Vector3 TransformPoint(Vector3 p)
        {
            var l = LocalPos + LocalRot * Vector3.Scale(LocalScale, p);
            return ParentRaw == null ? l : ParentRaw.TransformPoint(l);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var l = ParentRaw == null ? p : ParentRaw.InverseTransformPoint(p);
            var v = Quaternion.Inverse(LocalRot) * (l - LocalPos);
            return new Vector3(Div(v.x, LocalScale.x), Div(v.y, LocalScale.y), Div(v.z, LocalScale.z));
        }
        private static float Div(float a, float b) => b == 0f ? 0f : a / b;

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == null) p = null;                       // a destroyed parent counts as none
            if (p != null && p.IsChildOf(this)) return;    // no loops
            Vector3 wp = position, ws = lossyScale;
            Quaternion wr = rotation;
            var scene = gameObject.SceneOf();
            if (ParentRaw != null) ParentRaw.Children.Remove(this);
            ParentRaw = p;
            if (p == null) gameObject.MoveToScene(scene ?? SceneManager.Active);
            else { gameObject.MoveToScene(null); p.Children.Add(this); }
            if (!worldPositionStays) return;
            position = wp;
            rotation = wr;
            var ps = p == null ? Vector3.one : p.lossyScale;
            LocalScale = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
        }

        public void SetPositionAndRotation(Vector3 p, Quaternion r) { position = p; rotation = r; }

        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);
        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            var d = worldPosition - position;
            if (d.sqrMagnitude > 1e-12f) rotation = Quaternion.LookRotation(d, worldUp);
        }

        /// <summary>A child by name, or a path of names ("A/B"), inactive ones included.</summary>
        public Transform Find(string path)
        {
            var t = this;
            foreach (var part in path.Split('/'))
            {
                Transform next = null;
                foreach (var ch in t.Children) if (ch.name == part) { next = ch; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }

        public bool IsChildOf(Transform other)
        {
            if (other == null) return false;
            for (var t = this; t != null; t = t.ParentRaw) if (ReferenceEquals(t, other)) return true;
            return false;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    internal sealed class SceneData
    {
        public string Name;
        public readonly List<GameObject> Roots = new List<GameObject>();
    }

    public struct Scene
    {
        internal SceneData Data;
        public string name => Data?.Name;
    }

    public static class SceneManager
    {
        internal static readonly List<SceneData> Loaded = new List<SceneData> { new SceneData { Name = "" } };
        internal static SceneData Active = Loaded[0];
        /// <summary>Where DontDestroyOnLoad puts objects.</summary>
        internal static readonly SceneData Persistent = new SceneData { Name = "DontDestroyOnLoad" };

        public static event UnityEngine.Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityEngine.Events.UnityAction<Scene> sceneUnloaded;

        public static Scene GetActiveScene() => new Scene { Data = Active };

        /// <summary>An empty scene, loaded but not yet active.</summary>
        public static Scene CreateScene(string name)
        {
            var s = new SceneData { Name = name };
            Loaded.Add(s);
            return new Scene { Data = s };
        }

        public static bool SetActiveScene(Scene scene)
        {
            if (scene.Data == null || !Loaded.Contains(scene.Data)) return false;
            Active = scene.Data;
            return true;
        }

        internal static IEnumerable<GameObject> AllRoots()
        {
            foreach (var s in Loaded) foreach (var go in s.Roots.ToArray()) yield return go;
            foreach (var go in Persistent.Roots.ToArray()) yield return go;
        }

        /// <summary>
        /// Loading only makes the scene active and raises sceneLoaded with LoadSceneMode.Single.
        /// Other loaded scenes and their objects stay in place, whereas a Single load in Unity
        /// unloads them.
        /// </summary>
        internal static void Load(string name)
        {
            var s = Loaded.Find(x => x.Name == name);
            if (s == null) { s = new SceneData { Name = name }; Loaded.Add(s); }
            Active = s;
            sceneLoaded?.Invoke(new Scene { Data = s }, LoadSceneMode.Single);
        }

        internal static void Unload(string name)
        {
            var s = Loaded.Find(x => x.Name == name);
            if (s == null) return;
            foreach (var go in s.Roots.ToArray()) go.DestroyNow();
            Loaded.Remove(s);
            if (Loaded.Count == 0) Loaded.Add(new SceneData { Name = "" });
            if (Active == s) Active = Loaded[Loaded.Count - 1];
            sceneUnloaded?.Invoke(new Scene { Data = s });
        }
    }
}
