/*
 * Sets up the boxing club's entrance on the community center and moves the player between the
 * street and the arena. Place finds a door, takes its ground point as Door and its outward
 * direction as Out, then builds a decorative front of sign, posters and light and adds a map
 * marker. Update shows a prompt near either door and starts a fade coroutine that builds the arena
 * and teleports the player in, or teleports them out and tears it down. Watch recovers players who
 * end up outside the hall or inside the closed arena's space. Busy, Inside and _fade are shared by
 * all of these, and Unload resets them so Place can run again.
 */
using System;
using System.Collections;
using FybCommon;
using UnityEngine;
using ZenroLix;

namespace PrizeFighterMod;

internal static class Entrance
{
    /// <summary>
    /// Used when the community center or its doors can't be found; FindDoor overwrites Door only
    /// when it finds one.
    /// </summary>
    private static readonly Vector3 DoorFallback = new(-146.7f, -3.9f, 80.9f);
    /// <summary>
    /// Door is the ground-level point under the middle of the chosen opening; Out is a horizontal
    /// unit vector pointing away from the building.
    /// </summary>
    public static Vector3 Door = DoorFallback;
    public static Vector3 Out = Vector3.forward;
    /// <summary>
    /// Where leaving players land: 1.7 m out and 0.1 m up, so Door (0,0,0) with Out (0,0,1) gives
    /// (0, 0.1, 1.7).
    /// </summary>
    public static Vector3 Outside => Door + Out * 1.7f + Vector3.up * 0.1f;
    /// <summary>
    /// True while a fade coroutine runs; Update, Watch, GoIn and GoOut do nothing then.
    /// </summary>
    public static bool Busy { get; private set; }
    public static bool Inside { get; private set; }
    /// <summary>
    /// Prompt text for the current frame, cleared at the start of each Update.
    /// </summary>
    public static string? Hint => _hint;

    private static GameObject? _front;
    /// <summary>
    /// Keeps Place from running twice; Unload clears it.
    /// </summary>
    private static bool _placed;
    /// <summary>
    /// _fade is the current alpha of the black overlay, stepped by the coroutines and drawn by
    /// DrawFade.
    /// </summary>
    private static float _fade, _fadeTarget;
    private static string? _fadeText;
    /// <summary>
    /// SignOffset sets this to the sign's height above Door; SignSideShift treats anything above
    /// 3.2 as a sign standing on a canopy.
    /// </summary>
    private static float _signHeight = 2.9f;
    /// <summary>
    /// NaN until SignOffset measures a canopy; both are sideways offsets from Door.
    /// </summary>
    private static float _canopyLo = float.NaN, _canopyHi = float.NaN; // the canopy's extent across the door
    /// <summary>
    /// Seconds spent outside the hall while Inside or while the arena exists; Watch acts at 0.6 s
    /// and 4 s.
    /// </summary>
    private static float _outsideFor;
    /// <summary>
    /// Rescues in the current visit; GoIn resets it and Watch stops rescuing after three.
    /// </summary>
    private static int _rescues;
    /// <summary>
    /// Starts far in the past so the first save rewrite logs; later ones log at most every 5 s.
    /// </summary>
    private static float _savedToldAt = -100f;
    private static S1API.Map.MapPOI? _poi;
    private static string? _hint;

    // --- the front --------------------------------------------------------

    public static void Place()
    {
        // Each step has its own try so a failed door search still builds the front at the fallback
        // spot; a failing marker is ignored.
        if (_placed)
        {
            return;
        }
        _placed = true;

        // Must run first, since BuildFront and Marker both read Door and Out.
        try { FindDoor(); }
        catch (Exception e) { FightCore.Log?.Warning($"Prize Fighter: couldn't find the community center door ({e.Message}); using its usual spot."); }

        try { BuildFront(); }
        catch (Exception e) { FightCore.Log?.Warning($"Prize Fighter: the club sign couldn't go up ({e.Message})."); }

        try { Marker(); } catch { }
        FightCore.Log?.Msg($"Prize Fighter: the Iron Bell's door is at ({Door.x:0.0}, {Door.y:0.0}, {Door.z:0.0}), facing ({Out.x:0.00}, {Out.z:0.00}).");
    }

    private static void FindDoor()
    {
        // The door farthest from the building's centre wins, a "Metal Glass Door" above all.
        var building = GameObject.Find("Map/Hyland Point/Region_Westville/Community center")
                       ?? GameObject.Find("Community center");
        if (building == null)
        {
            FightCore.Log?.Warning("Prize Fighter: the community center wasn't found; using the club's usual door spot.");
            return;
        }
        var centre = building.transform.position;

        Transform? bestDoor = null;
        float bestScore = -1f;
        var seen = 0;
        // Includes inactive children.
        foreach (var t in building.GetComponentsInChildren<Transform>(true))
        {
            var name = t.name;
            var glass = name.StartsWith("Metal Glass Door", StringComparison.Ordinal);
            if (!glass && name.IndexOf("Door", StringComparison.OrdinalIgnoreCase) < 0)
            {
                continue;
            }
            seen++;
            var od = t.position - centre;
            od.y = 0f;
            // The 1000 bonus lets any glass door win: a plain door 12 m out scores 12, a glass
            // door 3 m out scores 1003.
            var score = od.magnitude + (glass ? 1000f : 0f);
            if (score > bestScore)
            {
                bestScore = score;
                bestDoor = t;
            }
        }

        if (bestDoor == null)
        {
            FightCore.Log?.Warning("Prize Fighter: no door found on the community center; using the club's usual door spot.");
            return;
        }
        FightCore.Log?.Msg($"Prize Fighter: {seen} door(s) on the community center; using '{bestDoor.name}'.");

        // The door's own bounds give the opening's middle.
        var doorBounds = new Bounds(bestDoor.position, Vector3.zero);
        foreach (var r in bestDoor.GetComponentsInChildren<Renderer>(true))
        {
            doorBounds.Encapsulate(r.bounds);
        }

        // Facing must point away from the building.
        var wall = new Bounds(building.transform.position, Vector3.zero);
        var got = false;
        foreach (var r in building.GetComponentsInChildren<Renderer>(true))
        {
            // Renderers with a bounds diagonal over 60 m are skipped so they can't shift the
            // wall's centre.
            if (r.bounds.size.magnitude > 60f) continue;
            // The first renderer replaces the seed box instead of growing it, so the building's
            // origin isn't counted.
            if (!got) { wall = r.bounds; got = true; }
            else wall.Encapsulate(r.bounds);
        }
        var c = doorBounds.center;
        var toDoor = c - wall.center;
        toDoor.y = 0f;
        var facing = bestDoor.forward;
        facing.y = 0f;
        if (facing.sqrMagnitude < 0.01f) facing = Vector3.forward;
        facing.Normalize();
        // Flips the door's forward if it points toward the wall centre.
        Out = Vector3.Dot(facing, toDoor) >= 0f ? facing : -facing;
        // If the door's right axis lines up with the wall-to-door direction (|dot| > 0.8, within
        // about 37°), that axis is used as facing instead.
        if (Mathf.Abs(Vector3.Dot(bestDoor.right, toDoor.normalized)) > 0.8f)
        {
            var alt = bestDoor.right;
            alt.y = 0f;
            Out = (Vector3.Dot(alt, toDoor) >= 0f ? alt : -alt).normalized;
        }

        // Ground under the opening: step out, look down from head height.
        float groundY = doorBounds.min.y;
        // Probes 1.2 m outward, 1 m above the opening's bottom, casting down 4 m; on a miss the
        // ground stays at the bounds' bottom.
        var probe = c + Out * 1.2f;
        probe.y = doorBounds.min.y + 1f;
        if (Physics.Raycast(probe, Vector3.down, out var hit, 4f, ~4, QueryTriggerInteraction.Ignore))
        {
            groundY = hit.point.y;
        }
        // Keeps the opening's horizontal middle but the ground's height.
        Door = new Vector3(c.x, groundY, c.z);
    }

    private static void BuildFront()
    {
        _front = new GameObject("pf_ClubFront");
        _front.transform.position = Door;
        // The root's local z is Out, so child positions read as (sideways, up, outward) from the
        // door.
        _front.transform.rotation = Quaternion.LookRotation(Out, Vector3.up);
        var t = _front.transform;

        // Also sets _signHeight and possibly the canopy extent, so it must come before
        // SignSideShift and the height below.
        var outD = SignOffset();

        // Nudge the sign sideways if walls crowd the opening, and shrink it if the opening is narrow.
        var sideShift = SignSideShift(outD, out var fit);

        // A narrow opening lowers the sign by up to 0.45 m: fit 0.8 lowers it 0.09 m.
        var height = fit < 0.999f ? _signHeight - 0.45f * (1f - fit) : _signHeight;
        var pos = new Vector3(sideShift, height, outD + 0.03f);
        var sign = Arena.Model("PF_Sign", t, pos, 0f);
        if (sign != null && fit < 0.999f)
        {
            sign.transform.localScale *= fit;
        }

        // Boxing posters flank the door, if their spots are free.
        var pl = WallOffset(1.55f, -1.75f);
        var pr = WallOffset(1.55f, 1.75f);
        if (pl > -0.8f)
        {
            Arena.Model("PF_Poster", t, new Vector3(-1.75f, 1.55f, pl + 0.02f), 0f);
        }
        if (pr > -0.8f)
        {
            Arena.Model("PF_Poster2", t, new Vector3(1.75f, 1.55f, pr + 0.02f), 0f);
        }

        // The light sits 0.9 m in front of the sign's face and 0.3 m below its unshrunk height.
        Models.AddPointLight(t, "SignLight", new Vector3(sideShift, _signHeight - 0.3f, outD + 0.9f), 6f, 1.4f, new Color(1f, 0.55f, 0.35f)).shadows = LightShadows.None;

        // Removes every collider under the front so the decorations never block movement.
        foreach (var col in _front.GetComponentsInChildren<Collider>(true))
        {
            UnityEngine.Object.Destroy(col);
        }
    }

    // How far to move the sign sideways: to the middle of a measured canopy, or
    // clear of walls beside the door (shrinking it if the opening is narrow).
    private static float SignSideShift(float outD, out float fit)
    {
        fit = 1f;
        // Only for a measured canopy whose sign height came out above 3.2 m.
        if (!float.IsNaN(_canopyLo) && _signHeight > 3.2f) // stands on a canopy
        {
            var span = _canopyHi - _canopyLo;
            var shift = (_canopyHi + _canopyLo) / 2f;
            // The sign is centred on the canopy and scaled to its width: lo -1 and hi 2 give shift
            // 0.5 and span 3, so fit is 2.95 / 3.4 ≈ 0.87.
            fit = Mathf.Clamp((span - 0.05f) / 3.4f, 0.55f, 1f);
            FightCore.Log?.Msg($"Prize Fighter: canopy is {span:0.00} m wide; sign centered {shift:0.00} m sideways, scale {fit:0.00}.");
            return shift;
        }
        try
        {
            // The door's sideways axis: Out turned 90° about up.
            var s = Vector3.Cross(Vector3.up, Out).normalized;
            var free = 4f;   // metres of free opening on the +s side
            var otherFree = 4f;
            // Casts at three heights and keeps the smallest clearance on each side.
            foreach (var h in new[] { 0.8f, 1.4f, 2f })
            {
                var o = Door + Vector3.up * h + Out * Mathf.Max(0.3f, outD);
                float Clear(Vector3 dir)
                {
                    var hits = Physics.RaycastAll(o, dir, 4f, ~4, QueryTriggerInteraction.Ignore);
                    var best = 4f;
                    foreach (var ch in hits)
                    {
                        // Hits on colliders with a rigidbody and on the club's own pieces are
                        // ignored; a miss counts as 4 m.
                        if (ch.collider == null || ch.collider.attachedRigidbody != null) continue;
                        if (_front != null && ch.collider.transform.IsChildOf(_front.transform)) continue;
                        if (ch.distance < best) best = ch.distance;
                    }
                    return best;
                }
                free = Mathf.Min(free, Clear(s));
                otherFree = Mathf.Min(otherFree, Clear(-s));
            }

            var opening = free + otherFree;
            var shift = 0f;
            // The sign moves only when a side has under 1.8 m clear.
            if (free < 1.8f || otherFree < 1.8f)
            {
                // Free 1.0 and other 2.0 give opening 3.0, shift -0.5 and fit 2.8 / 3.4 ≈ 0.82.
                shift = (free - otherFree) / 2f; // middle of the free strip
                if (opening < 3.6f)
                {
                    fit = Mathf.Clamp((opening - 0.2f) / 3.4f, 0.5f, 1f);
                }
                else
                {
                    // Wide but lopsided openings get 1.8 m clearance on the tight side: free 1.2
                    // and other 3.0 shift it 0.6 m toward -s.
                    shift = free < 1.8f ? -(1.8f - free) : (1.8f - otherFree);
                }
                FightCore.Log?.Msg($"Prize Fighter: entrance opening {opening:0.00} m wide; sign moved {shift:0.00} m, scale {fit:0.00}.");
            }
            return shift;
        }
        catch { return 0f; }
    }

    // How far in front of the door the nearest static surface lies at the given
    // height and sideways offset; NaN if nothing is hit.
    private static float WallHit(float h, float side)
    {
        var s = Vector3.Cross(Vector3.up, Out).normalized;
        // Starts 3 m in front of the door and casts 6 m back, so 3 - distance is positive in front
        // of the door line and negative behind it.
        var o = Door + Vector3.up * h + s * side + Out * 3f;
        var hits = Physics.RaycastAll(o, -Out, 6f, ~4, QueryTriggerInteraction.Ignore);
        if (hits.Length == 0) return float.NaN;
        // RaycastAll returns hits unordered, so they are sorted to take the nearest valid one.
        Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
        foreach (var ch in hits)
        {
            if (ch.collider == null || ch.collider.attachedRigidbody != null) continue;
            if (ch.collider.transform.IsChildOf(_front != null ? _front.transform : null)) continue;
            return 3f - ch.distance;
        }
        return float.NaN;
    }

    // Where the sign goes: how far out from the door, setting its height as well.
    private static float SignOffset()
    {
        // A flat wall face above the entrance wins.
        foreach (var top in new[] { 3.0f, 3.25f, 3.5f, 3.75f, 4f, 4.25f, 4.5f, 2.75f })
        {
            var mid = WallHit(top, 0f);
            // The centre hit must lie between 1.5 m behind and 0.4 m in front of the door line.
            if (float.IsNaN(mid) || mid > 0.4f || mid < -1.5f) continue;
            bool flat = true;
            // Six probes, 0.45 m above and below, 1.6 m to each side, and 1.5 m to each side 0.45
            // m lower, must all hit within 0.18 m of the centre's depth.
            foreach (var (dh, side) in new[] { (-0.45f, 0f), (0.45f, 0f), (0f, -1.6f), (0f, 1.6f), (-0.45f, -1.5f), (-0.45f, 1.5f) })
            {
                var h = WallHit(top + dh, side);
                if (float.IsNaN(h) || Mathf.Abs(h - mid) > 0.18f) { flat = false; break; }
            }
            if (!flat) continue;
            _signHeight = top;
            FightCore.Log?.Msg($"Prize Fighter: club sign on the wall at {top:0.00} m, {mid:0.00} m from the door.");
            return mid;
        }

        // Then a small canopy over the entrance: the sign stands on the highest one.
        try
        {
            var topY = float.MinValue;
            var depthOut = 0f;
            foreach (var r in UnityEngine.Object.FindObjectsOfType<MeshRenderer>())
            {
                if (r == null || !r.enabled) continue;
                var b = r.bounds;
                // Only boxes at most 9 m across and 3 m tall count as canopy candidates.
                if (b.size.x > 9f || b.size.z > 9f || b.size.y > 3f) continue;

                bool over = false;
                // Samples 0.3 to 2.4 m out and 2.5 to 4.4 m up; a box holding any sample is over
                // the entrance.
                for (var o = 0.3f; o <= 2.4f && !over; o += 0.3f)
                for (var up = 2.5f; up <= 4.4f && !over; up += 0.2f)
                {
                    over = b.Contains(Door + Out * o + Vector3.up * up);
                }
                // The top must be within 4.6 m of the door and above every earlier candidate, so
                // the last one kept is the highest.
                if (!over || b.max.y - Door.y > 4.6f || b.max.y <= topY) continue;

                topY = b.max.y;
                Vector3 across = Vector3.Cross(Vector3.up, Out).normalized;
                var depth = 0f;
                var lo = float.MaxValue;
                var hi = float.MinValue;
                // Projects the four corners of the box's footprint onto the sideways and outward
                // axes: lo and hi span the box across the door, depth is its farthest outward
                // reach.
                for (int a = 0; a < 2; a++)
                for (int d = 0; d < 2; d++)
                {
                    var c = new Vector3(a == 0 ? b.min.x : b.max.x, Door.y, d == 0 ? b.min.z : b.max.z);
                    var along = Vector3.Dot(c - Door, across);
                    lo = Mathf.Min(lo, along);
                    hi = Mathf.Max(hi, along);
                    depth = Mathf.Max(depth, Vector3.Dot(c - Door, Out));
                }
                depthOut = depth;
                _canopyLo = lo;
                _canopyHi = hi;
            }

            if (topY > float.MinValue)
            {
                // A kept canopy's top is at least 2.5 m up, so the height is at least 2.97; only
                // tops above 2.73 m pass SignSideShift's 3.2 check.
                _signHeight = topY - Door.y + 0.47f;
                // The sign stands 0.3 m inside the canopy's outer edge, clamped to 0.2 through 2.5
                // m.
                float outd = Mathf.Clamp(depthOut - 0.3f, 0.2f, 2.5f);
                FightCore.Log?.Msg($"Prize Fighter: club sign standing on the entrance canopy, {topY - Door.y:0.00} m up, {outd:0.00} m out.");
                return outd;
            }
        }
        catch (Exception e)
        {
            FightCore.Log?.Warning($"Prize Fighter: canopy check failed ({e.Message}).");
        }

        // Then the overhang above the entrance: the sign stands at its outer edge.
        float outD = -1f;
        float bestH = 0f;
        // Walks outward in 0.15 m steps, casting down from 8 m; hits 2.1 to 6 m up count as
        // overhang, and the walk ends at the first miss after one.
        for (float o = 0.3f; o <= 3.3f; o += 0.15f)
        {
            if (Physics.Raycast(Door + Out * o + Vector3.up * 8f, Vector3.down, out var f, 7f, ~4, QueryTriggerInteraction.Ignore)
                && f.collider != null && f.collider.attachedRigidbody == null)
            {
                var above = f.point.y - Door.y;
                if (above > 2.1f && above < 6f)
                {
                    outD = o;
                    bestH = above;
                    continue;
                }
            }
            if (outD > 0f)
            {
                break;
            }
        }
        if (outD > 0f)
        {
            _signHeight = bestH + 0.5f;
            FightCore.Log?.Msg($"Prize Fighter: club sign standing on the entrance overhang, {bestH:0.00} m up, {outD:0.00} m out.");
            // Steps back 0.15 m from the last step that still hit the overhang.
            return outD - 0.15f;
        }

        _signHeight = 2.9f;
        // Last resort: the wall depth at 2.9 m, clamped to 1.5 m behind through 0.3 m in front.
        var fb = Mathf.Clamp(WallOffset(2.9f, 0f), -1.5f, 0.3f);
        FightCore.Log?.Msg($"Prize Fighter: no clear wall for the club sign; using {fb:0.00} m.");
        return fb;
    }

    // How far in front of the door the wall is at this height and sideways
    // offset; 0 if nothing is hit.
    private static float WallOffset(float height, float side)
    {
        var s = Vector3.Cross(Vector3.up, Out).normalized;
        // Unlike WallHit this takes the first hit unfiltered; results run from 2.5 down to -1.0.
        if (Physics.Raycast(Door + Vector3.up * height + s * side + Out * 2.5f, -Out, out var h, 3.5f, ~4, QueryTriggerInteraction.Ignore))
        {
            return 2.5f - h.distance;
        }
        return 0f;
    }

    // --- the map marker ----------------------------------------------------

    private static void Marker()
    {
        // Skipped when a marker exists or the option is explicitly off; a missing option still
        // shows it.
        if (_poi != null || FightCore.ShowOnMap?.Value == false)
        {
            return;
        }
        _poi = new S1API.Map.MapPOIBuilder("eldelio.prizefighter:club")
            .WithLabel("Iron Bell Boxing")
            .WithPosition(Door)
            .Build();
    }

    public static void Unload()
    {
        if (_front != null)
        {
            UnityEngine.Object.Destroy(_front);
        }
        _front = null;
        _placed = false;
        // Cleared so the next placement doesn't reuse an old canopy's extent.
        _canopyLo = _canopyHi = float.NaN;
        try { _poi?.Remove(); } catch { }
        _poi = null;
        Inside = false;
        Busy = false;
        _fade = _fadeTarget = 0f;
        _outsideFor = 0f;
    }

    // --- the handle --------------------------------------------------------

    public static void Update()
    {
        _hint = null;
        var me = Il2CppScheduleOne.PlayerScripts.Player.Local;
        if (me == null) return;
        var p = me.transform.position;
        if (Busy) return;

        if (!Inside)
        {
            var d = p - Door;
            var vert = d.y;
            d.y = 0f;
            float dist = d.magnitude;
            // && binds tighter than ||: within 3.2 m while looking at a point 1.2 m above the door
            // (dot over 0.15), or within 1.8 m with any view; both need less than 3.5 m height
            // difference.
            if (dist < 3.2f && Mathf.Abs(vert) < 3.5f && Facing(me, Door + Vector3.up * 1.2f, 0.15f) || dist < 1.8f && Mathf.Abs(vert) < 3.5f)
            {
                var why = WhyNot(me);
                var key = FortifyApi.UseKey;
                // An empty reason gives an empty hint and still blocks entry.
                _hint = why ?? $"[{key}] Iron Bell Boxing Club - go in";
                if (why == null && FortifyApi.KeyDown(key))
                {
                    GoIn();
                }
            }
        }
        else if (!Bout.Active && Vector3.Distance(p, Arena.ExitDoor) < 2.4f && Facing(me, Arena.ExitDoor, 0.30f))
        {
            var key = FortifyApi.UseKey;
            _hint = $"[{key}] Leave the Iron Bell";
            if (FortifyApi.KeyDown(key))
            {
                GoOut();
            }
        }
    }

    // Puts back someone who slipped out of the arena while inside, closes it if
    // they stay out, and moves anyone off the arena's plot while it's closed.
    public static void Watch()
    {
        var me = Il2CppScheduleOne.PlayerScripts.Player.Local;
        if (me == null || Busy) return;
        var p = me.transform.position;
        if (Inside || Arena.Built)
        {
            if (!Arena.InsideHall(p)) _outsideFor += Time.unscaledDeltaTime;
            else _outsideFor = 0f;
            // Rescue needs: inside, over 0.6 s out of the hall, under three rescues, and within a
            // 35 by 31 m box around the arena origin; otherwise after 4 s the arena is closed.
            if (Inside && _outsideFor > 0.6f && _rescues < 3 && Arena.Built
                && Mathf.Abs(p.x - Arena.Origin.x) < 17.5f && Mathf.Abs(p.z - Arena.Origin.z) < 15.5f)
            {
                _rescues++;
                _outsideFor = 0f;
                FightCore.Log?.Msg("Prize Fighter: you slipped through the arena floor; putting you back at the entrance.");
                // Syncs transforms so physics matches the scene before the move.
                Physics.SyncTransforms();
                Teleport(Arena.EntrySpot, Vector3.forward);
            }
            else if (_outsideFor > 4f)
            {
                FightCore.Log?.Msg("Prize Fighter: you left the arena without the door; closing it up.");
                Bout.Abort("You left the arena.");
                Inside = false;
                Finish();
            }
        }
        else if (Arena.Contains(p))
        {
            FightCore.Log?.Msg("Prize Fighter: you were up where the arena goes while it was closed; putting you back outside the door.");
            Teleport(Outside, Out);
        }
    }

    // Null if the player may walk in now; empty (no hint) when arrested or dead.
    private static string? WhyNot(Il2CppScheduleOne.PlayerScripts.Player me)
    {
        // Each check has its own try so one failing read doesn't skip the others; their order
        // picks which message shows.
        try { if (me.IsInVehicle) return "Iron Bell Boxing Club: get out of the vehicle first"; } catch { }
        try { if (me.IsSkating) return "Iron Bell Boxing Club: get off the skateboard first"; } catch { }
        try
        {
            var cd = me.CrimeData;
            if (cd != null && cd.CurrentPursuitLevel != Il2CppScheduleOne.PlayerScripts.PlayerCrimeData.EPursuitLevel.None)
                return "Iron Bell Boxing Club: the doorman won't let you in with the cops on your tail";
        }
        catch { }
        try { if (me.IsArrested || me.Health == null || !me.Health.IsAlive) return ""; } catch { }
        return null;
    }

    // Camera roughly pointing at `at` (true if the camera can't be read).
    public static bool Facing(Il2CppScheduleOne.PlayerScripts.Player me, Vector3 at, float minDot)
    {
        try
        {
            var cam = Il2CppScheduleOne.DevUtilities.PlayerSingleton<Il2CppScheduleOne.PlayerScripts.PlayerCamera>.Instance;
            var t = cam != null ? cam.transform : me.transform;
            var want = at - t.position;
            // Within 0.1 m of the target counts as facing.
            if (want.sqrMagnitude < 0.01f) return true;
            return Vector3.Dot(t.forward, want.normalized) > minDot;
        }
        catch { return true; }
    }

    public static void GoIn()
    {
        if (Busy || Inside) return;
        _rescues = 0;
        MelonLoader.MelonCoroutines.Start(InRoutine());
    }

    public static void GoOut()
    {
        if (Busy || !Inside) return;
        MelonLoader.MelonCoroutines.Start(OutRoutine());
    }

    private static IEnumerator InRoutine()
    {
        Busy = true;
        _fadeText = "Iron Bell Boxing Club";
        _fadeTarget = 1f;
        // Fades to black over 0.35 s of unscaled time.
        while (_fade < 0.99f)
        {
            _fade = Mathf.MoveTowards(_fade, 1f, Time.unscaledDeltaTime / 0.35f);
            yield return null;
        }

        // A throw or an unbuilt arena leads to Finish, which closes the club and tears the arena
        // down.
        var ok = true;
        try
        {
            Arena.Build();
            Club.Open();
        }
        catch (Exception e)
        {
            ok = false;
            FightCore.Log?.Error($"Prize Fighter: couldn't open the arena ({e.Message}).");
        }
        if (ok && Arena.Built)
        {
            // Let the new colliders settle, then stand on them; try again if the
            // player didn't land inside. The fade covers it.
            Physics.SyncTransforms();
            // Two frames let the new colliders register before the first teleport.
            yield return null;
            yield return null;
            Teleport(Arena.EntrySpot, Vector3.forward);
            // Up to five retries, two frames apart, until the player is inside the hall.
            for (int tries = 0; tries < 5; tries++)
            {
                yield return null;
                yield return null;
                var me = Il2CppScheduleOne.PlayerScripts.Player.Local;
                if (me == null || Arena.InsideHall(me.transform.position)) break;
                Physics.SyncTransforms();
                Teleport(Arena.EntrySpot, Vector3.forward);
            }
            // Set only after the move; on failure Inside stays false.
            Inside = true;
            _outsideFor = 0f;
        }
        else
        {
            Finish();
        }

        // Holds full black for three frames, then fades out over 0.5 s.
        yield return null;
        yield return null;
        yield return null;

        _fadeTarget = 0f;
        while (_fade > 0.01f)
        {
            _fade = Mathf.MoveTowards(_fade, 0f, Time.unscaledDeltaTime / 0.5f);
            yield return null;
        }

        _fade = 0f;
        Busy = false;
        // Welcome runs only after the fade and only on success.
        if (Inside) Club.Welcome();
    }

    private static IEnumerator OutRoutine()
    {
        Busy = true;
        _fadeText = "Westville";
        _fadeTarget = 1f;
        while (_fade < 0.99f)
        {
            _fade = Mathf.MoveTowards(_fade, 1f, Time.unscaledDeltaTime / 0.35f);
            yield return null;
        }

        // Moves the player while the screen is black, facing away from the building.
        Teleport(Outside, Out);
        Inside = false;
        yield return null;
        yield return null;
        Finish();

        _fadeTarget = 0f;
        while (_fade > 0.01f)
        {
            _fade = Mathf.MoveTowards(_fade, 0f, Time.unscaledDeltaTime / 0.5f);
            yield return null;
        }

        _fade = 0f;
        Busy = false;
    }

    private static void Finish()
    {
        // Separate tries so Teardown runs even if Close throws.
        try { Club.Close(); } catch { }
        try { Arena.Teardown(); } catch { }
        _outsideFor = 0f;
    }

    public static void Teleport(Vector3 pos, Vector3 facing)
    {
        facing.y = 0f;
        // Only the horizontal part is used; a vertical or zero direction becomes forward.
        if (facing.sqrMagnitude < 0.01f) facing = Vector3.forward;
        try
        {
            var move = Il2CppScheduleOne.DevUtilities.PlayerSingleton<Il2CppScheduleOne.PlayerScripts.PlayerMovement>.Instance;
            move?.Teleport(pos, Quaternion.LookRotation(facing.normalized, Vector3.up), true);
        }
        catch (Exception e)
        {
            FightCore.Log?.Warning($"Prize Fighter: couldn't move you ({e.Message}).");
        }
    }

    public static void DrawFade()
    {
        if (_fade <= 0.001f) return;
        FortifyApi.UiFill(new Rect(0, 0, Screen.width, Screen.height), new Color(0f, 0f, 0f, _fade));
        if (_fade > 0.6f && !string.IsNullOrEmpty(_fadeText))
        {
            // The caption fades in over the last 40% of the overlay: _fade 0.8 gives alpha 0.5.
            var a = (_fade - 0.6f) / 0.4f;
            FortifyApi.UiText(new Rect(0, Screen.height * 0.45f, Screen.width, 50f), _fadeText!, 34, new Color(0.95f, 0.8f, 0.45f, a), TextAnchor.MiddleCenter, true);
        }
    }

    // --- never save you in the ring ----------------------------------------

    public static void FixSaved(Il2CppScheduleOne.Persistence.Datas.PlayerData? data)
    {
        if (data == null) return;
        try
        {
            // Only saves inside the arena's space are rewritten, to Outside with a yaw in degrees
            // facing Out.
            if (!Arena.Contains(data.Position)) return;
            data.Position = Outside;
            data.Rotation = Quaternion.LookRotation(Out, Vector3.up).eulerAngles.y;
            if (Time.unscaledTime - _savedToldAt > 5f)
            {
                _savedToldAt = Time.unscaledTime;
                FightCore.Log?.Msg("Prize Fighter: saving while in the arena; the save has you outside the club's door.");
            }
        }
        catch { }
    }

    // --- dev checks --------------------------------------------------------

    public static void DevGoToDoor()
    {
        // From outside, lands at Outside facing back toward the door.
        if (Inside) GoOut();
        else Teleport(Outside, -Out);
    }

    // Inside: logs where a save would put you right now. Outside: drops you where
    // the closed arena goes, so the watchdog should put you back at the door.
    public static void DevSaveLoadTest()
    {
        var me = Il2CppScheduleOne.PlayerScripts.Player.Local;
        if (me == null || Busy) return;
        if (Inside)
        {
            try
            {
                var data = me.GetPlayerData();
                var pos = data != null ? data.Position : Vector3.zero;
                FightCore.Log?.Msg($"Prize Fighter dev: a save right now would put you at ({pos.x:0.0}, {pos.y:0.0}, {pos.z:0.0}); outside the door: {Vector3.Distance(pos, Outside) < 0.2f}.");
            }
            catch (Exception e)
            {
                FightCore.Log?.Warning($"Prize Fighter dev: save test failed ({e.Message}).");
            }
            return;
        }
        // Drops the player 0.5 m above the entry spot; Watch's closed-arena branch should then
        // move them out.
        Teleport(Arena.EntrySpot + Vector3.up * 0.5f, Vector3.forward);
        FightCore.Log?.Msg("Prize Fighter dev: dropped you where the arena goes while it's closed; the safety net should put you back outside the door.");
    }
}
