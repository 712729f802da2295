using System;
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using MelonLoader;
using Unity.AI.Navigation;
using UnityEngine;
using UnityEngine.AI;
using ZenroLix;

namespace PrizeFighterMod
{
    /// <summary>
    /// The prize-fight hall. It stands in its own pocket far off the map, and every prop is parented
    /// under one root so they all leave together: a raised ring climbed by two ramps and steps, with
    /// rope walls around it, stands of fans, the lobby with the desk, the bell, the corner tables, the
    /// belt case, the board and the door, and the lights above the ring. One set of models per run,
    /// not per fight.
    /// </summary>
    internal static class Arena
    {
        /// <summary>Pocket origin, far off the map.</summary>
        public static readonly Vector3 Origin = new Vector3(-146f, 520f, 74f);
        public static GameObject Root;

        /// <summary>Hall interior half-extents, metres: a 34.0 x 30.0 floor.</summary>
        public const float HX = 17f;
        public const float HZ = 15f;
        public const float Height = 11f;
        public const float RingTop = 1f;

        private static readonly System.Collections.Generic.Dictionary<string, GameObject> Templates =
            new System.Collections.Generic.Dictionary<string, GameObject>();
        private static readonly System.Collections.Generic.List<GameObject> RopeWalls = new System.Collections.Generic.List<GameObject>();
        private static readonly System.Collections.Generic.List<Fan> Fans = new System.Collections.Generic.List<Fan>();
        private static readonly System.Collections.Generic.List<Light> RingLights = new System.Collections.Generic.List<Light>();
        private static AudioSource _crowd;
        private static float _excite, _exciteTarget = 0.18f, _flash;

        public static bool Built => Root != null;

        // ── Spots (world space), expressed relative to the pocket origin. ────────────
        public static Vector3 EntrySpot => W(0f, 0.1f, -12.4f);
        public static Vector3 ExitDoor => W(0f, 1.2f, -14.8f);
        public static Vector3 DeskFront => W(-5.6f, 0.1f, -11.2f);
        public static Vector3 PromoterSpot => W(-5.6f, 0.02f, -13.2f);
        public static Vector3 BoardSpot => W(5.6f, 1.7f, -14.75f);
        public static Vector3 BeltSpot => W(9.6f, 1.1f, -13.9f);

        /// <summary>Canvas top is at y 1.0 within the room: the fighters stand here.</summary>
        public static Vector3 RingCenter => W(0f, 1.0f, 0f);
        public static Vector3 RedCorner => W(-2.3f, 1.06f, -2.3f);
        public static Vector3 BlueCorner => W(2.3f, 1.06f, 2.3f);
        public static Vector3 RefStart => W(0f, 1.06f, -2.7f);
        public static Vector3 RingExit => W(-2.6f, 0.1f, -5.1f);

        public const float RingIn = 3.1f;
        public const float RingHalf = 3.65f;

        public static Vector3 W(float x, float y, float z) => Origin + new Vector3(x, y, z);

        /// <summary>One of the two neutral corners of the ring: the first for 0, the other for anything else.</summary>
        public static Vector3 NeutralCorner(int i) => i != 0 ? W(2.3f, 1.06f, -2.3f) : W(-2.3f, 1.06f, 2.3f);

        /// <summary>True when a point is inside the arena pocket.</summary>
        public static bool Contains(Vector3 p)
        {
            var d = p - Origin;
            // The pocket reaches 10 m past the walls in x and z, and from 20 m below the origin to
            // 23 m above it.
            return Mathf.Abs(d.x) < HX + 10f && Mathf.Abs(d.z) < HZ + 10f && d.y > -20f && d.y < Height + 12f;
        }

        /// <summary>True when a point is inside the hall itself.</summary>
        public static bool InsideHall(Vector3 p)
        {
            var d = p - Origin;
            // The 0.5 m margin covers the wall thickness. Height is taken from 3 m below the floor
            // to 1 m over the roof line.
            return Mathf.Abs(d.x) < HX + 0.5f && Mathf.Abs(d.z) < HZ + 0.5f && d.y > -3f && d.y < Height + 1f;
        }

        /// <summary>True when a point is over the canvas.</summary>
        public static bool InRing(Vector3 p)
        {
            var d = p - Origin;
            // 3.45 stays inside the 3.65 platform edge. The y range of 0.4 to 4 takes in the
            // canvas at 1.0.
            return Mathf.Abs(d.x) < 3.45f && Mathf.Abs(d.z) < 3.45f && d.y > 0.4f && d.y < 4f;
        }

        public static GameObject Model(string name, Transform parent, Vector3 local, float yaw = 0f)
        {
            // A cached null, or a template Unity has since destroyed, counts as missing. A failed
            // model is therefore loaded again and warned about on every call.
            if (!Templates.TryGetValue(name, out var template) || template == null)
            {
                try { template = GltfLoader.LoadEmbedded(name + ".glb", Models.Root); }
                catch (Exception ex)
                {
                    FightCore.Log?.Warning($"Prize Fighter: model {name} ({ex.Message}).");
                    template = null;
                }
                Templates[name] = template;
            }
            if (template == null) return null;
            var go = UnityEngine.Object.Instantiate(template);
            go.name = name;
            // The copy is switched on whatever state the template was left in.
            go.SetActive(true);
            // With false, the values set next are local to the parent, not world space.
            go.transform.SetParent(parent, false);
            go.transform.localPosition = local;
            go.transform.localRotation = Quaternion.Euler(0f, yaw, 0f);
            return go;
        }

        /// <summary>Coloured box for a plane/wall/stripe, with its own name and optional collider.</summary>
        private static GameObject Box(Transform p, Vector3 c, Vector3 s, Material m, bool collider = true, string name = null)
        {
            var go = Models.Box(p, c, s, m);
            if (name != null) go.name = name;
            if (collider) go.AddComponent<BoxCollider>();
            return go;
        }

        /// <summary>A flat, solid, empty cuboid — for the platform and the real rope walls.</summary>
        private static GameObject Solid(Transform p, Vector3 c, Vector3 s, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(p, false);
            go.transform.localPosition = c;
            go.AddComponent<BoxCollider>().size = s;
            return go;
        }

        public static void Build()
        {
            // While Root exists, Build does nothing, so calling it twice never creates a second
            // hall.
            if (Root != null) return;
            float t0 = Time.realtimeSinceStartup;
            Root = new GameObject("pf_Arena");
            Root.transform.position = Origin;
            var t = Root.transform;
            try
            {
                // The order matters: Nav copies the rope walls that Ring creates, and Update
                // assumes Lights adds its lights in a fixed order. If any step throws, the rest
                // are skipped, including the shelter, but Root stays set, so Built is true and a
                // second Build does nothing.
                Shell(t);
                Ring(t);
                Nav(t);
                Stands(t);
                Lobby(t);
                Lights(t);
                Ambience(t);
                // Only the hall is a shelter, not the whole pocket around it.
                FybCommon.FortifyApi.AddShelter("pf_arena", InsideHall);
            }
            catch (Exception ex) { FightCore.Log?.Error("Prize Fighter: the arena couldn't be built completely (" + ex.Message + ")."); }
            // Excitement is reset on each build so a new hall starts near its 0.18 resting level.
            _excite = 0.15f;
            _exciteTarget = 0.18f;
            FightCore.Log?.Msg($"Prize Fighter: arena up in {(Time.realtimeSinceStartup - t0) * 1000f:0} ms ({Fans.Count} fans in the stands).");
        }

        public static void Teardown()
        {
            // A hall that went with the scene still has its lists cleared, so the next one starts
            // empty; only a hall never built is skipped.
            if (ReferenceEquals(Root, null)) return;
            // Shelter removal errors are ignored so the hall is always destroyed.
            try { FybCommon.FortifyApi.RemoveShelter("pf_arena"); } catch { }
            UnityEngine.Object.Destroy(Root);
            // These lists refer to children of Root. Destroy only takes effect at the end of the
            // frame, but the lists are cleared now so Update stops touching them.
            Root = null; RopeWalls.Clear(); Fans.Clear(); RingLights.Clear(); _crowd = null;
        }

        // ── Shell ───────────────────────────────────────────────────────────────────────
        private static void Shell(Transform t)
        {
            var floor = Models.Mat("pf_floor", new Color(0.16f, 0.12f, 0.10f), roughness: 0.35f);
            var panel = Models.Mat("pf_wall", new Color(0.10f, 0.11f, 0.14f), roughness: 0.15f);
            var stripe = Models.Mat("pf_stripe", new Color(0.55f, 0.06f, 0.05f), roughness: 0.3f);
            var gold = Models.Mat("pf_goldtrim", new Color(0.75f, 0.58f, 0.20f), metallic: 0.6f, roughness: 0.5f);
            var roof = Models.Mat("pf_roof", new Color(0.04f, 0.04f, 0.05f), roughness: 0.1f);

            // The floor and roof are 35 x 31, one metre larger than the 34 x 30 interior, so they
            // reach under the 0.5 m walls. The floor's top is at y 0.
            Box(t, new Vector3(0f, -0.15f, 0f), new Vector3(HX * 2f + 1f, 0.3f, HZ * 2f + 1f), floor, name: "Floor");
            Box(t, new Vector3(0f, Height + 0.2f, 0f), new Vector3(HX * 2f + 1f, 0.4f, HZ * 2f + 1f), roof, name: "Roof");
            Box(t, new Vector3(0f, Height / 2f, HZ + 0.25f), new Vector3(HX * 2f + 1f, Height, 0.5f), panel, name: "WallN");
            Box(t, new Vector3(0f, Height / 2f, -HZ - 0.25f), new Vector3(HX * 2f + 1f, Height, 0.5f), panel, name: "WallS");
            Box(t, new Vector3(HX + 0.25f, Height / 2f, 0f), new Vector3(0.5f, Height, HZ * 2f), panel, name: "WallE");
            Box(t, new Vector3(-HX - 0.25f, Height / 2f, 0f), new Vector3(0.5f, Height, HZ * 2f), panel, name: "WallW");
            // Stripe rails along all four walls, gold tipped, over the standing height.
            foreach (var rail in new (Vector3 c, Vector3 s)[] {
                (new Vector3(0f, 2.6f,  HZ - 0.02f), new Vector3(HX * 2f, 0.5f, 0.06f)),
                (new Vector3(0f, 2.6f, -HZ + 0.02f), new Vector3(HX * 2f, 0.5f, 0.06f)),
                (new Vector3( HX - 0.02f, 2.6f, 0f), new Vector3(0.06f, 0.5f, HZ * 2f)),
                (new Vector3(-HX + 0.02f, 2.6f, 0f), new Vector3(0.06f, 0.5f, HZ * 2f)) })
            {
                Box(t, rail.c, rail.s, stripe, false);
                // The trim takes at least 0.07 across, so it overhangs the 0.06-thick rail.
                Box(t, rail.c + new Vector3(0f, 0.3f, 0f), new Vector3(Mathf.Max(rail.s.x, 0.07f), 0.05f, Mathf.Max(rail.s.z, 0.07f)), gold, false);
            }
            // A row of banners along each long wall, facing into the hall.
            for (int i = -1; i <= 1; i++)
            {
                Model("PF_Banner", t, new Vector3(-HX + 0.08f, 7.2f, i * 8f), 90f);
                Model("PF_Banner", t, new Vector3( HX - 0.08f, 7.2f, i * 8f), -90f);
            }
            Model("PF_Banner", t, new Vector3(-8f, 7.2f, HZ - 0.08f), 180f);
            Model("PF_Banner", t, new Vector3( 8f, 7.2f, HZ - 0.08f), 180f);
        }

        private static void Ring(Transform t)
        {
            var mesh = Model("PF_Ring", t, Vector3.zero);
            // The plain geometry appears only when the PF_Ring model fails to load. The platform
            // collider below is always added.
            if (mesh == null)
            {
                // Plain geometry — 7.3 m across.
                var canvas = Models.Mat("pf_canvas", new Color(0.82f, 0.82f, 0.78f), roughness: 0.2f);
                var apron = Models.Mat("pf_apron", new Color(0.08f, 0.10f, 0.25f), roughness: 0.3f);
                var post = Models.Mat("pf_post", new Color(0.70f, 0.70f, 0.72f), metallic: 0.8f, roughness: 0.5f);
                var rope = Models.Mat("pf_rope", new Color(0.85f, 0.10f, 0.08f), roughness: 0.4f);
                Models.Box(t, new Vector3(0f, 0.5f, 0f), new Vector3(7.3f, 1.0f, 7.3f), apron);
                Models.Box(t, new Vector3(0f, 1.005f, 0f), new Vector3(7.28f, 0.01f, 7.28f), canvas);
                foreach (float sx in new[] { -1f, 1f })
                    foreach (float sz in new[] { -1f, 1f })
                        Models.Rod(t, new Vector3(sx * 3.3f, 1.75f, sz * 3.3f), 0.06f, 1.5f, post);
                foreach (float h in new[] { 1.45f, 1.85f, 2.25f })
                {
                    Models.Box(t, new Vector3(0f, h, 3.3f), new Vector3(6.6f, 0.04f, 0.04f), rope);
                    Models.Box(t, new Vector3(0f, h, -3.3f), new Vector3(6.6f, 0.04f, 0.04f), rope);
                    Models.Box(t, new Vector3(3.3f, h, 0f), new Vector3(0.04f, 0.04f, 6.6f), rope);
                    Models.Box(t, new Vector3(-3.3f, h, 0f), new Vector3(0.04f, 0.04f, 6.6f), rope);
                }
            }
            // This is 7.3 m square and 1.0 m tall, so its top matches RingTop and RingCenter.
            // RingHalf, 3.65, is half its width, which puts the ramps at its edge.
            Solid(t, new Vector3(0f, 0.5f, 0f), new Vector3(7.3f, 1.0f, 7.3f), "RingPlatform");
            // Two ramps up to it.
            Ramp(t, new Vector3(-2.6f, 0f, -RingHalf), 180f);
            Ramp(t, new Vector3(2.6f, 0f, RingHalf), 0f);
            // And a step set at each ramp, so there's a clean way up.
            Model("PF_Steps", t, new Vector3(-2.6f, 0f, -RingHalf), 180f);
            Model("PF_Steps", t, new Vector3(2.6f, 0f, RingHalf), 0f);
            // Four "ropes": flat solid walls on the rope line, off until a fight starts.
            RopeWalls.Clear();
            // Each wall spans y 1.0 to 4.2, from the canvas up, on the 3.3 m rope line. They stay
            // active until Nav has baked against copies of them.
            foreach (var w in new (Vector3 c, Vector3 s)[] {
                (new Vector3(0f, 2.6f,  3.3f), new Vector3(7.0f, 3.2f, 0.4f)),
                (new Vector3(0f, 2.6f, -3.3f), new Vector3(7.0f, 3.2f, 0.4f)),
                (new Vector3( 3.3f, 2.6f, 0f), new Vector3(0.4f, 3.2f, 7.0f)),
                (new Vector3(-3.3f, 2.6f, 0f), new Vector3(0.4f, 3.2f, 7.0f)) })
                RopeWalls.Add(Solid(t, w.c, w.s, "RopeWall"));
        }

        /// <summary>
        /// A ramp — 2.2 m long, 1.0 m rise, about 24.5 degrees. The collider is a plain angled face.
        /// </summary>
        private static void Ramp(Transform t, Vector3 at, float yaw)
        {
            var go = new GameObject("RingRamp");
            go.transform.SetParent(t, false);
            const float run = 2.2f, rise = 1.0f;
            // atan2(1.0, 2.2) gives about 24.4 degrees, and the slab's length is sqrt(2.2² +
            // 1.0²), about 2.42 m.
            float pitch = Mathf.Atan2(rise, run) * Mathf.Rad2Deg;
            var basis = Quaternion.Euler(0f, yaw, 0f);
            // The centre sits halfway along the run, outward from the ring edge, and 0.08 m below
            // mid-rise. With that pitch, the outer end is the low end.
            go.transform.localPosition = at + basis * new Vector3(0f, rise / 2f - 0.08f, run / 2f);
            go.transform.localRotation = basis * Quaternion.Euler(pitch, 0f, 0f);
            go.AddComponent<BoxCollider>().size = new Vector3(1.1f, 0.12f, Mathf.Sqrt(run * run + rise * rise));
        }

        /// <summary>Turns the rope walls on or off; closed during a fight.</summary>
        public static void SetRopesClosed(bool closed)
        {
            // Entries are checked for null because Unity objects may already be destroyed.
            foreach (var r in RopeWalls) if (r != null) r.SetActive(closed);
        }

        // ── Walkway: one hand-built ring nav mesh ────────────────────────────────────────

        /// <summary>
        /// Bakes a walkway over the canvas for every agent type the roster uses. Copies of the rope
        /// walls stand in while baking so the mesh ends at the ropes, and are removed afterwards.
        /// </summary>
        private static void Nav(Transform t)
        {
            var nav = new GameObject("pf_RingNav");
            nav.transform.SetParent(t, false);
            // The surfaces below collect only children of this object. The canvas is duplicated
            // here so that only the ring gets a walkway, not the hall floor.
            Solid(nav.transform, new Vector3(0f, 0.5f, 0f), new Vector3(7.3f, 1.0f, 7.3f), "NavCanvas");
            foreach (var r in RopeWalls)
                if (r != null) UnityEngine.Object.Instantiate(r, nav.transform).SetActive(true);
            var types = new System.Collections.Generic.List<int>();
            foreach (var npc in Roster.All())
            {
                // Each agent type is baked once. A roster member whose agent can't be read is
                // skipped.
                try { var a = Roster.Native(npc)?.Movement?._agent; if (a != null && !types.Contains(a.agentTypeID)) types.Add(a.agentTypeID); }
                catch { }
            }
            // With no agent found, type 0 is baked so the ring still gets a walkway.
            if (types.Count == 0) types.Add(0);
            foreach (var id in types)
            {
                try
                {
                    // Each agent type gets its own surface component on the same object.
                    var surface = nav.AddComponent<NavMeshSurface>();
                    surface.agentTypeID = id;
                    surface.collectObjects = CollectObjects.Children;
                    surface.useGeometry = NavMeshCollectGeometry.PhysicsColliders;
                    surface.layerMask = ~0;
                    surface.defaultArea = 0;
                    surface.BuildNavMesh();
                }
                catch (Exception ex) { FightCore.Log?.Warning($"Prize Fighter: ring walkway for agent {id} ({ex.Message})."); }
            }
            // The copies go only after every bake, and Destroy is deferred, so each bake saw them.
            foreach (var box in nav.GetComponentsInChildren<BoxCollider>(true))
                if (box.gameObject.name.StartsWith("RopeWall", StringComparison.Ordinal)) UnityEngine.Object.Destroy(box.gameObject);
            // This is where the real rope walls are first switched off.
            SetRopesClosed(false);
        }

        private static void Stands(Transform t)
        {
            // The fixed seed gives the same crowd on every build, as long as the sections are
            // drawn in this order.
            var rnd = new System.Random(4242);
            Section(t, new Vector3(0f, 0f,  7.6f), 0f, 18.0f, rnd, 0.55f);      // north side
            Section(t, new Vector3( 7.6f, 0f, 0f), 90f, 12.0f, rnd, 0.50f);     // east side
            Section(t, new Vector3(-7.6f, 0f, 0f), -90f, 12.0f, rnd, 0.50f);    // west side
            Section(t, new Vector3(-11.0f, 0f, -7.6f), 180f, 6.0f, rnd, 0.45f); // lobby side
            Section(t, new Vector3( 11.0f, 0f, -7.6f), 180f, 6.0f, rnd, 0.45f); // lobby side
        }

        private static void Section(Transform t, Vector3 front, float yaw, float width, System.Random rnd, float fill)
        {
            var basis = Quaternion.Euler(0f, yaw, 0f);
            // Bays are about 6 m wide, with at least one. Widths 18, 12 and 6 give 3, 2 and 1 bays
            // of exactly 6 m, so none is rescaled here.
            int bays = Mathf.Max(1, Mathf.RoundToInt(width / 6f));
            float each = width / bays;
            for (int b = 0; b < bays; b++)
            {
                float off = -width / 2f + each * (b + 0.5f);
                var at = front + basis * new Vector3(off, 0f, 0f);
                var bay = Model("PF_Stand", t, at, yaw);
                if (bay != null && Mathf.Abs(each - 6f) > 0.01f) bay.transform.localScale = new Vector3(each / 6f, 1f, 1f);
                if (bay == null)
                {
                    // Fallback — five steps of a box.
                    var wood = Models.Mat("pf_seat", new Color(0.35f, 0.07f, 0.06f), roughness: 0.3f);
                    for (int rise = 0; rise < 5; rise++)
                        Models.Box(t, at + basis * new Vector3(0f, 0.25f + rise * 0.45f, 0.45f + rise * 0.9f),
                            basis * new Vector3(each, 0.5f + rise * 0.9f, 0.9f), wood);
                }
            }
            // Row r is a solid block 0.45 × (r + 1) m tall covering depth r × 0.9 to (r + 1) ×
            // 0.9, which gives tops of 0.45 up to 2.25 m.
            for (int rise = 0; rise < 5; rise++)
            {
                var ledge = new GameObject("StandRow");
                ledge.transform.SetParent(t, false);
                ledge.transform.localPosition = front + basis * new Vector3(0f, 0.45f * (rise + 1) / 2f, 0.45f + rise * 0.9f);
                ledge.transform.localRotation = basis;
                ledge.AddComponent<BoxCollider>().size = new Vector3(width, 0.45f * (rise + 1), 0.9f);
            }
            // That is one seat per 0.75 m: 24, 16 and 8 across the three widths.
            int rows = 5, cols = Mathf.FloorToInt(width / 0.75f);
            for (int r = 0; r < rows; r++)
                for (int cIdx = 0; cIdx < cols; cIdx++)
                {
                    // Each seat is filled with a chance of about fill.
                    if (rnd.NextDouble() > fill) continue;
                    float off = -width / 2f + 0.375f + cIdx * 0.75f + (float)(rnd.NextDouble() - 0.5) * 0.12f;
                    // The fan sits on its row's top, 0.1 m behind the row's middle, with up to
                    // 0.06 m of sideways jitter.
                    var at = front + basis * new Vector3(off, 0.45f * (r + 1), 0.55f + r * 0.9f);
                    // They face the ring.
                    AddFan(t, at, yaw + 180f, rnd);
                }
        }

        private static void AddFan(Transform t, Vector3 local, float yaw, System.Random rnd)
        {
            var fan = Model("PF_Fan", t, local, yaw);
            if (fan == null) return;
            var shirt = Shirts[rnd.Next(Shirts.Length)];
            var skin = Skins[rnd.Next(Skins.Length)];
            // Names are built from the colour, so each palette entry always produces the same
            // name.
            var shirtMat = Models.Mat("fan_shirt_" + ((int)(shirt.r * 99)) + "_" + ((int)(shirt.g * 99)) + "_" + ((int)(shirt.b * 99)), shirt, roughness: 0.2f);
            var skinMat = Models.Mat("fan_skin_" + ((int)(skin.r * 99)) + "_" + ((int)(skin.g * 99)), skin, roughness: 0.35f);
            foreach (var node in fan.GetComponentsInChildren<MeshRenderer>(true))
            {
                // sharedMaterials hands back a copy of the array, so the edited array must be
                // assigned back.
                var mats = node.sharedMaterials;
                for (int i = 0; i < mats.Length; i++)
                {
                    // A null material slot gets an empty name and is left as it is.
                    var nm = mats[i] != null ? mats[i].name : "";
                    if (nm.Contains("fan_shirt")) mats[i] = shirtMat;
                    else if (nm.Contains("fan_skin")) mats[i] = skinMat;
                }
                node.sharedMaterials = mats;
                node.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            }
            // Fans are scaled between 0.92 and 1.08.
            float scale = 0.92f + (float)rnd.NextDouble() * 0.16f;
            fan.transform.localScale = Vector3.one * scale;
            Transform armL = null, armR = null;
            foreach (var tr in fan.GetComponentsInChildren<Transform>(true))
            {
                if (tr.name == "ArmL") armL = tr;
                else if (tr.name == "ArmR") armR = tr;
            }
            // Base is the seat position, which Update offsets every frame. Seed runs from 0 to 10.
            var f = new Fan { T = fan.transform, ArmL = armL, ArmR = armR, Base = local, Seed = (float)rnd.NextDouble() * 10f };
            Fans.Add(f);
        }

        /// <summary>Raises the crowd's excitement; a big moment also flashes the ring lights.</summary>
        public static void Cheer(float amount)
        {
            // Cheer never lowers excitement, because a smaller amount leaves the current level in
            // place. Only an amount above 0.7 triggers the light flash.
            _excite = Mathf.Clamp01(Mathf.Max(_excite, amount));
            if (amount > 0.7f) _flash = 1f;
        }

        /// <summary>
        /// This sets only the level excitement drifts back to in Update; the current level is left
        /// alone.
        /// </summary>
        public static void SetMood(float baseline) => _exciteTarget = Mathf.Clamp01(baseline);

        // ── Lobby: desk, board, belt case, door, tables ─────────────────────────────────
        private static void Lobby(Transform t)
        {
            Model("PF_Desk", t, new Vector3(-5.6f, 0f, -12.3f));
            Solid(t, new Vector3(-5.6f, 0.55f, -12.3f), new Vector3(2.6f, 1.1f, 0.9f), "DeskSolid");
            Model("PF_Board", t, new Vector3(5.6f, 0f, -14.94f));
            Model("PF_BeltCase", t, new Vector3(9.6f, 0f, -13.9f));
            Solid(t, new Vector3(9.6f, 0.75f, -13.9f), new Vector3(1.4f, 1.5f, 1.0f), "CaseSolid");
            Model("PF_Door", t, new Vector3(0f, 0f, -HZ + 0.02f));
            // Corner tables either side of the ring, the bell on the west one.
            Model("PF_Table", t, new Vector3(-5.2f, 0f, -0.6f), 90f);
            Solid(t, new Vector3(-5.2f, 0.4f, -0.6f), new Vector3(0.9f, 0.8f, 2.4f), "TableW");
            Model("PF_Bell", t, new Vector3(-5.05f, 0.78f, -1.2f), 90f);
            Model("PF_Table", t, new Vector3(5.2f, 0f, 0.6f), -90f);
            Solid(t, new Vector3(5.2f, 0.4f, 0.6f), new Vector3(0.9f, 0.8f, 2.4f), "TableE");
            // A long carpet runner down the hall, door to ring, so you know where you're going.
            Models.Box(t, new Vector3(-1.3f, 0.012f, -9.6f), new Vector3(1.6f, 0.02f, 10.6f), Models.Mat("pf_carpet", new Color(0.42f, 0.05f, 0.05f), roughness: 0.05f));
        }

        /// <summary>
        /// The truss over the ring, four warm spots aimed at the canvas from its corners, one straight
        /// down, and four dim house lights for the stands and the lobby.
        /// </summary>
        private static void Lights(Transform t)
        {
            Model("PF_Truss", t, new Vector3(0f, 7.6f, 0f));
            // Update relies on this order. Entries 0 to 3 must be the corner spots at 5.5 and
            // entry 4 the top spot at 4, because it rewrites intensities from those two base
            // values.
            RingLights.Clear();
            var warm = new Color(1f, 0.95f, 0.85f);
            foreach (float sx in new[] { -1f, 1f })
                foreach (float sz in new[] { -1f, 1f })
                {
                    var spot = new GameObject("RingSpot");
                    spot.transform.SetParent(t, false);
                    spot.transform.localPosition = new Vector3(sx * 4.2f, 7.4f, sz * 4.2f);
                    // LookAt takes a world point, so the canvas centre is converted through the
                    // root, which is already at Origin.
                    spot.transform.LookAt(t.TransformPoint(new Vector3(0f, 1f, 0f)));
                    var l = spot.AddComponent<Light>();
                    l.type = LightType.Spot; l.range = 16f; l.spotAngle = 62f; l.intensity = 5.5f;
                    l.color = warm; l.shadows = LightShadows.None;
                    RingLights.Add(l);
                }
            // Plus one straight down for the ring surface itself.
            var topSpot = new GameObject("TopSpot");
            topSpot.transform.SetParent(t, false);
            topSpot.transform.localPosition = new Vector3(0f, 7.2f, 0f);
            topSpot.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
            var top = topSpot.AddComponent<Light>();
            top.type = LightType.Spot; top.range = 12f; top.spotAngle = 75f; top.intensity = 4f;
            top.color = Color.white; top.shadows = LightShadows.Soft;
            RingLights.Add(top);
            // Four dim fills to lift the stands and corners.
            foreach (var p in new[] { new Vector3(-11, 8.5f, 0), new Vector3(11, 8.5f, 0), new Vector3(0, 8.5f, 10), new Vector3(0, 5.5f, -11.5f) })
                Models.AddPointLight(t, "HouseLight", p, 16f, 1.3f, new Color(0.75f, 0.8f, 1f));
        }

        private static void Ambience(Transform t)
        {
            try
            {
                _crowd = Models.AddAudio(t, "Crowd", new Vector3(0f, 4f, 0f), Sound.CrowdLoop(), loop: true, clip3d: false, volume: 0.3f, max: 60f);
                // A blend of 0.35 keeps the crowd mostly non-positional.
                _crowd.spatialBlend = 0.35f;
                _crowd.Play();
            }
            catch { }
        }

        // ── Per-frame: fans react, crowd swells, lights flare on a knockdown ───────────
        public static void Update()
        {
            if (Root == null) return;
            float dt = Time.deltaTime;
            // Excitement climbs at 0.3 per second and sinks at 0.12 per second. Falling from 1
            // back to the 0.18 resting target takes about 6.8 s.
            _excite = Mathf.MoveTowards(_excite, _exciteTarget, dt * (_excite > _exciteTarget ? 0.12f : 0.3f));
            _flash = Mathf.MoveTowards(_flash, 0f, dt * 2.5f);
            // This overrides the 0.3 volume set in Ambience from the first frame on. Volume runs
            // from 0.09 at rest to 0.39 at full excitement, and pitch from 0.95 to 1.07.
            if (_crowd != null) { _crowd.volume = (0.18f + _excite * 0.6f) * 0.5f; _crowd.pitch = 0.95f + _excite * 0.12f; }
            // The ring lights flare with the flash.
            for (int i = 0; i < RingLights.Count; i++)
                if (RingLights[i] != null) RingLights[i].intensity = (i < 4 ? 5.5f : 4f) * (1f + _flash * 0.6f);
            float now = Time.time;
            foreach (var f in Fans)
            {
                if (f.T == null) continue;
                // Seed % 1 spreads each fan's threshold between 0.55 and 0.85, so fans stand up
                // one by one as excitement builds rather than all at once.
                bool up = _excite > 0.55f + (f.Seed % 1f) * 0.3f;
                // A full rise or fall of Lift takes about 0.45 s.
                f.Lift = Mathf.MoveTowards(f.Lift, up ? 1f : 0f, dt * 2.2f);
                float idle = Mathf.Sin(now * (2.2f + f.Seed * 0.15f) + f.Seed * 6f) * (0.01f + 0.05f * _excite);
                // The position is rebuilt from Base every frame, so moving a fan elsewhere has no
                // lasting effect unless Base moves too. At full lift a fan rises 0.32 m.
                f.T.localPosition = f.Base + new Vector3(0f, idle + f.Lift * 0.32f, 0f);
                float oscillation = Mathf.Sin(now * (5f + f.Seed * 0.3f) + f.Seed) * 18f;
                float armUp = Mathf.Lerp(8f, 150f + oscillation, f.Lift);
                float otherUp = Mathf.Lerp(8f, 140f - oscillation, f.Lift);
                // A seated fan claps with both arms at 55 degrees once excitement passes 0.3. It
                // does so in one half-second slot out of every three, and Seed offsets the slots
                // between fans.
                if (f.Lift < 0.05f && _excite > 0.3f && ((int)(now * 2f + f.Seed) % 3 == 0)) { armUp = 55f; otherUp = 55f; }
                if (f.ArmL != null) f.ArmL.localRotation = Quaternion.Euler(-armUp, 0f, -6f);
                if (f.ArmR != null) f.ArmR.localRotation = Quaternion.Euler(-otherUp, 0f, 6f);
            }
        }

        private sealed class Fan
        {
            public Transform T, ArmL, ArmR;
            public Vector3 Base;
            public float Seed, Lift;
        }

        // Shirt/skin palette, tinted onto the shared PF_Fan figure so the crowd isn't one colour.
        private static readonly Color[] Shirts = {
            new Color(0.75f, 0.10f, 0.08f), new Color(0.10f, 0.25f, 0.65f), new Color(0.90f, 0.85f, 0.75f),
            new Color(0.12f, 0.12f, 0.13f), new Color(0.20f, 0.50f, 0.25f), new Color(0.90f, 0.60f, 0.10f),
            new Color(0.45f, 0.20f, 0.55f), new Color(0.55f, 0.55f, 0.58f), new Color(0.20f, 0.65f, 0.75f),
            new Color(0.60f, 0.35f, 0.20f)
        };
        private static readonly Color[] Skins = { new Color(0.92f, 0.76f, 0.64f), new Color(0.80f, 0.60f, 0.45f), new Color(0.62f, 0.43f, 0.30f), new Color(0.42f, 0.28f, 0.20f), new Color(0.30f, 0.20f, 0.15f) };
    }
}
