using System;
using System.Collections.Generic;
using UnityEngine;
using ZenroLix;
using UnityEngine.Rendering;
using Il2CppInterop.Runtime.InteropTypes.Arrays;

// Boxing gloves on a rig's hands.
//
// Each glove is parented to the Mixamo hand bone and fitted to it: its long axis runs
// towards the middle finger, the thumb gives the other axis, and it is scaled against
// the hand bone's lossy scale so it comes out the same size on any rig.

namespace PrizeFighterMod
{
    /// <summary>
    /// Puts boxing gloves on rigs, tracks who wears them, and takes them off again.
    /// </summary>
    internal static class Gloves
    {
        private static GameObject _template;

        /// <summary>
        /// Loaded once and cached. If the embedded model fails, a sphere-and-cylinder glove is
        /// built instead. Colliders are stripped from the template so copies don't carry them.
        /// </summary>
        private static GameObject Template()
        {
            if (_template != null) return _template;
            try { _template = GltfLoader.LoadEmbedded("PF_Glove.glb", Models.Root); }
            catch (Exception e)
            {
                FightCore.Log?.Warning("Prize Fighter: glove model missing (" + e.Message + "); using a simple one.");
                _template = Models.NewRoot("pf_GloveSimple");
                // Only this part uses a "tint" material key, so only it takes the owner's colour
                // in Put. The cuff stays white.
                var gm = Models.Prim(PrimitiveType.Sphere, _template.transform,
                    new Vector3(0f, 0.01f, 0.12f), new Vector3(0.12f, 0.12f, 0.2f),
                    Models.Mat("pf_tint_glove_default", new Color(0.7f, 0.08f, 0.06f), 0f, 0.3f));
                gm.name = "Glove_tint";
                Models.Prim(PrimitiveType.Cylinder, _template.transform,
                    new Vector3(0f, 0f, 0f), new Vector3(0.10f, 0.05f, 0.10f),
                    Models.Mat("pf_glove_cuff", Color.white, 0f, 0.3f), new Vector3(90f, 0f, 0f));
            }
            foreach (var c in _template.GetComponentsInChildren<Collider>(true))
                UnityEngine.Object.DestroyImmediate(c);
            return _template;
        }

        private static Material Tint(Color c)
        {
            // One shared material per colour, keyed on channels truncated to 0-255. Example: (0.7,
            // 0.08, 0.06) gives glove_178_20_15, so colours that close share a material.
            return Models.Mat($"glove_{(int)(c.r * 255)}_{(int)(c.g * 255)}_{(int)(c.b * 255)}",
                               c, 0.05f, 0.62f);
        }

        // Transform.Find only goes one level deep, and Mixamo nests. First match wins.
        private static Transform Find(Transform root, string name)
        {
            foreach (var t in root.GetComponentsInChildren<Transform>(true))
                if (t.name == name) return t;
            return null;
        }

        /// <summary>
        /// Keyed by the owner's native pointer. Entries stay until Remove or Reset.
        /// </summary>
        private static readonly Dictionary<IntPtr, List<GameObject>> Worn = new();
        /// <summary>
        /// Each glove renderer on your body, paired with the body renderer it copies.
        /// </summary>
        private static readonly List<(Renderer Glove, Renderer Host)> Mirrored = new();

        // Glove every hand of one Avatar-shaped rig.
        public static bool Put(GameObject owner, Color color, int layer = -1)
        {
            if (owner == null) return false;
            // Removed first so gloving the same rig twice doesn't stack gloves.
            Remove(owner);

            var made = new List<GameObject>();
            foreach (bool right in new[] { true, false })
            {
                string side = right ? "Right" : "Left";
                var hand = Find(owner.transform, "mixamorig:" + side + "Hand");
                // A missing hand is skipped. The call fails only if neither hand is found, and
                // then nothing stays in Worn.
                if (hand == null) continue;

                var glove = UnityEngine.Object.Instantiate(Template());
                glove.name = "pf_Glove" + side;
                glove.SetActive(true);
                // worldPositionStays false keeps the template's local values. Fit then overwrites
                // them.
                glove.transform.SetParent(hand, false);
                Fit(glove.transform, hand, side, right);

                var mat = Tint(color);
                foreach (var r in glove.GetComponentsInChildren<MeshRenderer>(true))
                {
                    var mats = r.sharedMaterials;
                    bool changed = false;
                    for (int i = 0; i < mats.Length; i++)
                        if (mats[i] != null && mats[i].name.Contains("tint"))
                        { mats[i] = mat; changed = true; }
                    // sharedMaterials hands back a copy, so the edited array has to be assigned
                    // back.
                    if (changed) r.sharedMaterials = mats;
                    r.shadowCastingMode = ShadowCastingMode.On;
                }
                // -1 keeps the template's layers.
                if (layer >= 0)
                    foreach (var t in glove.GetComponentsInChildren<Transform>(true))
                        t.gameObject.layer = layer;

                made.Add(glove);
            }
            if (made.Count == 0) return false;
            Worn[owner.Pointer] = made;
            return true;
        }

        // `g` (the glove) is already parented to the hand.
        private static void Fit(Transform g, Transform hand, string side, bool right)
        {
            // The hand's own axes, in hand-local space: the middle finger's first bone gives
            // the long axis; the thumb's base, made perpendicular to that, gives the other one.
            Vector3 up = Vector3.up;
            // Defaults if a bone is missing: up is Y, across is X.
            Vector3 thumbAxis = Vector3.right;
            var fingerBase = Find(hand, "mixamorig:" + side + "HandMiddle1");
            var thumbBase = Find(hand, "mixamorig:" + side + "HandThumb1");
            if (fingerBase != null)
                up = hand.InverseTransformPoint(fingerBase.position).normalized;
            if (thumbBase != null)
            {
                var across = hand.InverseTransformPoint(thumbBase.position);
                // Removes the part of the thumb direction that lies along the finger axis.
                across -= Vector3.Dot(across, up) * up;
                // If the thumb lies on the finger axis, keep X.
                if (across.sqrMagnitude > 1e-8f) thumbAxis = across.normalized;
            }

            // The two hands are mirror images, so the cross product runs the other way on
            // the left, and the left glove is mirrored on X.
            Vector3 fwd = right ? Vector3.Cross(thumbAxis, up) : Vector3.Cross(up, thumbAxis);
            // Fallback for when across and up come out parallel.
            if (fwd.sqrMagnitude < 1e-6f) fwd = Vector3.Cross(up, Vector3.right);

            // The glove's +Z runs towards the fingers and its +Y along fwd.
            g.localRotation = Quaternion.LookRotation(up, fwd.normalized);

            // Dividing by lossyScale cancels the scale of everything above the hand.
            float world = Mathf.Max(0.0001f, hand.lossyScale.x);
            // Uses only the X of lossyScale, so it assumes uniform scale. The floor avoids a
            // divide by zero. Example: lossyScale 0.01 gives localScale 100, about 1 in world
            // units. -1 mirrors the left glove.
            g.localScale = new Vector3(right ? 1f : -1f, 1f, 1f) / world;

            // A little way along the hand, towards the knuckles.
            g.localPosition = (up * 0.015f + fwd.normalized * 0.005f) / world;
        }

        public static void Remove(GameObject owner)
        {
            if (owner == null) return;
            if (!Worn.TryGetValue(owner.Pointer, out var made)) return;
            foreach (var g in made)
                if (g != null) UnityEngine.Object.Destroy(g);
            Worn.Remove(owner.Pointer);
        }

        public static bool Wearing(GameObject owner) => owner != null && Worn.ContainsKey(owner.Pointer);

        // ---------------------------------------------------------------- you

        // You are seen through the first-person viewmodel, a different rig from your body.
        // Both get gloves, and both come off when the fight is over.
        private static GameObject _viewmodel;
        private static GameObject _playerBody;

        public static void PutOnPlayer(Color color)
        {
            // Takes off any gloves from an earlier fight first.
            RemoveFromPlayer();
            try
            {
                var vm = Il2CppScheduleOne.DevUtilities.Singleton<Il2CppScheduleOne.PlayerScripts.ViewmodelAvatar>.Instance;
                var go = vm != null && vm.Avatar != null ? vm.Avatar.gameObject : null;
                if (go != null)
                {
                    int layer = -1;
                    // Put the gloves on the viewmodel's own layer, or the camera may not
                    // render them.
                    var sk = go.GetComponentInChildren<SkinnedMeshRenderer>(true);
                    if (sk != null) layer = sk.gameObject.layer;
                    if (Put(go, color, layer))
                    {
                        _viewmodel = go;
                        // first-person: the gloves cast no shadows
                        foreach (var g in Worn[go.Pointer])
                            foreach (var mr in g.GetComponentsInChildren<MeshRenderer>(true))
                                mr.shadowCastingMode = ShadowCastingMode.Off;
                    }
                }
            }
            catch (Exception e)
            { FightCore.Log?.Warning("Prize Fighter: first-person gloves (" + e.Message + ")."); }

            // A separate try, so the body is still gloved if the viewmodel failed.
            try
            {
                var player = Il2CppScheduleOne.PlayerScripts.Player.Local;
                var body = player != null && player.Avatar != null ? player.Avatar.gameObject : null;
                if (body == null) return;
                var host = body.GetComponentInChildren<SkinnedMeshRenderer>(true);
                if (!Put(body, color, host != null ? host.gameObject.layer : -1)) return;
                _playerBody = body;
                // Every body glove is paired with the body's first skinned renderer. If that
                // renderer is null, SyncPlayerBody leaves the pair alone.
                Mirrored.Clear();
                foreach (var g in Worn[body.Pointer])
                    foreach (var mr in g.GetComponentsInChildren<MeshRenderer>(true))
                        Mirrored.Add((mr, host));
                // Sync once now so the gloves match the body from the first frame.
                SyncPlayerBody();
            }
            catch (Exception e) { FightCore.Log?.Warning("Prize Fighter: gloves on your body (" + e.Message + ")."); }
        }

        public static void RemoveFromPlayer()
        {
            if (_viewmodel != null) Remove(_viewmodel);
            if (_playerBody != null) Remove(_playerBody);
            _playerBody = null;
            _viewmodel = null;
            Mirrored.Clear();
        }

        // The gloves on your body show, hide and cast shadows the way your body does.
        public static void SyncPlayerBody()
        {
            // Walks backwards so RemoveAt doesn't skip an entry. Pairs whose glove is destroyed
            // are dropped.
            for (int i = Mirrored.Count - 1; i >= 0; i--)
            {
                var (glove, host) = Mirrored[i];
                if (glove == null) { Mirrored.RemoveAt(i); continue; }
                if (host == null) continue;
                try
                {
                    // Writes only on a change.
                    if (glove.shadowCastingMode != host.shadowCastingMode)
                        glove.shadowCastingMode = host.shadowCastingMode;
                    bool show = host.enabled && host.gameObject.activeInHierarchy;
                    if (glove.enabled != show) glove.enabled = show;
                }
                catch { }
            }
        }

        /// <summary>
        /// Destroys every glove and forgets both player rigs.
        /// </summary>
        public static void Reset()
        {
            foreach (var gs in Worn.Values)
                foreach (var g in gs) if (g != null) UnityEngine.Object.Destroy(g);
            Worn.Clear();
            Mirrored.Clear();
            _playerBody = null;
            _viewmodel = null;
        }
    }
}
