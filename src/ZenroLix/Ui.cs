using UnityEngine;

namespace ZenroLix;

/* Everything a GUI surface needs in common: the mouse position and clicks,
   flat colored rectangles, pictures, outlines, fitted text and buttons.

   ONE STYLE PER COLOR, NOT ONE PER BUTTON. A flat rectangle is a label drawn
   with a small texture of its color; those textures are made once per color
   and kept, and the whole set is released once it grows past 600. */
internal static class Ui
{
    /// <summary>
    /// Text styles keyed by size, anchor, bold and wrap.
    /// </summary>
    private static readonly Dictionary<int, GUIStyle> Styles = new Dictionary<int, GUIStyle>();
    /// <summary>One style per color, created once and kept.</summary>
    private static readonly Dictionary<int, GUIStyle> Solid = new Dictionary<int, GUIStyle>();
    /// <summary>One style per texture for Ui.Image, so repeated images don't re-create.</summary>
    private static readonly Dictionary<IntPtr, GUIStyle> Pictures = new Dictionary<IntPtr, GUIStyle>();
    /// <summary>The fitted font size for each text, size, box and style.</summary>
    private static readonly Dictionary<string, int> FitCache = new Dictionary<string, int>();

    private static Vector2 _mouse;
    /// <summary>A click that happened this frame. A click is one frame, so
    /// this is captured where input is still delivered.</summary>
    private static bool _click;
    private static int _clickFrame;

    public static Vector2 MousePos { get { return _mouse; } }

    // The mouse position in GUI coordinates, and a click that is kept for
    // one frame after it happened.
    public static void Capture()
    {
        _mouse = MouseGui();
        // A click stays visible one frame after the press. For example, a press on frame 100 is
        // still seen on 101 and dropped on 102 unless consumed.
        if (InputUtil.MouseDown(0)) { _click = true; _clickFrame = Time.frameCount; }
        else if (_click && Time.frameCount - _clickFrame > 1) _click = false;
    }

    private static Vector2 MouseGui()
    {
        Vector2 pos = default;
        bool ok = false;
        // Old input first; the new input system is the fallback where
        // Input.mousePosition throws. Both give a bottom origin, GUI wants a
        // top one.
        try { pos = Input.mousePosition; ok = true; } catch { /* not available here */ }
        if (!ok)
            try { var m = global::UnityEngine.InputSystem.Mouse.current; if (m != null) pos = m.position.ReadValue(); }
            catch { }
        return new Vector2(pos.x, Screen.height - pos.y);
    }

    public static bool Hover(Rect r) { return r.Contains(_mouse); }

    /// <summary>True exactly once for a click landing on r.</summary>
    public static bool Click(Rect r)
    {
        if (!_click || !r.Contains(_mouse)) return false;
        _click = false;            // consumed; a second widget under it won't also see it
        return true;
    }

    private static GUIStyle SolidStyle(Color c)
    {
        // Channels are rounded to 0–255, so colors that differ by less than half a step share one
        // style. For example, 0.5 becomes 128.
        int r = (int)(Math.Clamp(c.r, 0f, 1f) * 255f + 0.5f);
        int g = (int)(Math.Clamp(c.g, 0f, 1f) * 255f + 0.5f);
        int b = (int)(Math.Clamp(c.b, 0f, 1f) * 255f + 0.5f);
        int a = (int)(Math.Clamp(c.a, 0f, 1f) * 255f + 0.5f);
        int key = (r << 24) | (g << 16) | (b << 8) | a;
        GUIStyle s;
        // A style whose texture was destroyed is rebuilt instead of reused.
        if (Solid.TryGetValue(key, out s) && s != null && s.normal.background != null) return s;
        if (Solid.Count > 600)
        {
            // Release the textures before the styles that point at them are
            // dropped.
            foreach (var old in Solid.Values)
                if (old != null && old.normal.background != null) UnityEngine.Object.Destroy(old.normal.background);
            Solid.Clear();
        }
        var tex = new Texture2D(2, 2, TextureFormat.RGBA32, false);
        var col = new Color32((byte)r, (byte)g, (byte)b, (byte)a);
        tex.SetPixels32(new Il2CppInterop.Runtime.InteropTypes.Arrays.Il2CppStructArray<Color32>(new[] { col, col, col, col }));
        tex.Apply();
        // HideAndDontSave keeps the texture across scene loads and out of unused-asset unloading.
        tex.hideFlags = HideFlags.HideAndDontSave;
        s = new GUIStyle();
        s.normal.background = tex;
        s.border = new RectOffset(0, 0, 0, 0); s.padding = new RectOffset(0, 0, 0, 0); s.margin = new RectOffset(0, 0, 0, 0);
        Solid[key] = s;
        return s;
    }

    /// <summary>A flat rectangle of one color.</summary>
    public static void Fill(Rect r, Color c)
    {
        // Colors with alpha under about 1/255 are skipped, so no texture is made for them.
        if (c.a <= 0.003f) return;
        GUI.Label(r, "", SolidStyle(c));
    }

    /// <summary>A texture (icon, shop picture) drawn as the background of a label,
    /// with one style kept per texture.</summary>
    public static void Image(Rect r, Texture2D? tex)
    {
        if (tex == null) return;
        // Keyed by native pointer. This cache grows by one entry per distinct texture and is never
        // cleared. A style whose texture was destroyed is rebuilt, since a new texture may get its
        // pointer.
        if (!Pictures.TryGetValue(tex.Pointer, out var s) || s == null || s.normal.background == null)
        {
            s = new GUIStyle(); s.normal.background = tex;
            s.border = new RectOffset(0, 0, 0, 0); s.padding = new RectOffset(0, 0, 0, 0);
            Pictures[tex.Pointer] = s;
        }
        GUI.Label(r, "", s);
    }

    /// <summary>A texture drawn straight to the screen in r, during the repaint event only.</summary>
    public static void Picture(Rect r, Texture? tex)
    {
        if (tex == null) return;
        var e = Event.current;
        if (e != null && e.type.ToString() == "Repaint") Graphics.DrawTexture(r, tex);
    }

    /// <summary>An outline of r, <paramref name="t"/> pixels thick.</summary>
    public static void Frame(Rect r, Color c, float t = 2f)
    {
        // The side strips cover the corners a second time, so a translucent color draws the
        // corners denser.
        Fill(new Rect(r.x, r.y, r.width, t), c);
        Fill(new Rect(r.x, r.yMax - t, r.width, t), c);
        Fill(new Rect(r.x, r.y, t, r.height), c);
        Fill(new Rect(r.xMax - t, r.y, t, r.height), c);
    }

    // Picks a font size small enough that text fits within its box, going no
    // lower than 55% of the asked size (and never below 9). Wrapped text that
    // fits the height and has a space to wrap at is taken as it is.
    // Cached per text/size/width/height/wrap/style so steady frames cost only
    // a dictionary read.
    private static int FitSize(Rect r, string text, GUIStyle style, int size)
    {
        // Empty text, a box 4 pixels or less on a side, and sizes of 9 or below are returned
        // unchanged and not cached.
        if (string.IsNullOrEmpty(text) || r.width <= 4f || r.height <= 4f || size <= 9) return size;
        string key = text + "\u0001" + size + "\u0001" + (int)r.width + "\u0001" + (int)r.height + "\u0001" + (style.wordWrap ? 1 : 0) + (int)style.fontStyle;
        if (FitCache.TryGetValue(key, out int cached)) return cached;
        int best = size;
        try
        {
            var content = new GUIContent(text);
            // For example, size 20 gives a floor of 11. Sizes 20 down to 12 are tried, and 11 is
            // used untested if none of them fits.
            int floor = Math.Max(9, (int)(size * 0.55f));
            for (best = size; best > floor; best--)
            {
                style.fontSize = best;
                bool fits;
                if (!style.wordWrap)
                    fits = style.CalcSize(content).x <= r.width + 2f;
                else if (style.CalcHeight(content, r.width) <= r.height + 2f)
                {
                    if (text.IndexOf(' ') >= 0) break;     // wraps at a space within the height: take it
                    fits = style.CalcSize(content).x <= r.width + 2f;
                }
                else fits = false;
                if (fits) break;
            }
        }
        catch { best = size; }
        finally { style.fontSize = size; }
        // The cache is emptied all at once past 3000 entries.
        if (FitCache.Count > 3000) FitCache.Clear();       // caps memory across all our surfaces
        FitCache[key] = best;
        return best;
    }

    /// <summary>Text, drawn as GUI.Label does, shrunk where needed to fit r.
    /// <paramref name="wrap"/> false for short values.</summary>
    public static void Text(Rect r, string s, int size, Color c,
        TextAnchor a = TextAnchor.MiddleCenter, bool bold = true, bool wrap = true)
    {
        // For example, size 17, MiddleCenter (4), bold and wrapped gives 17·64 + 16 + 2 + 1 =
        // 1107. Anchors stay under 16, so fields never overlap.
        int key = size * 64 + (int)a * 4 + (bold ? 2 : 0) + (wrap ? 1 : 0);
        if (!Styles.TryGetValue(key, out var st) || st == null)
        {
            st = new GUIStyle(GUI.skin.label) { fontSize = size, alignment = a,
                fontStyle = bold ? FontStyle.Bold : FontStyle.Normal, wordWrap = wrap };
            Styles[key] = st;
        }
        // The color is set on every draw, because one style serves every color.
        st.normal.textColor = c;
        string text = s ?? "";
        st.fontSize = FitSize(r, text, st, size);
        GUI.Label(r, text, st);
        // The size is put back so the shared style keeps its asked size for the next caller.
        st.fontSize = size;
    }

    /// <summary>A clickable box that reads as a button. <paramref name="selected"/> fills it, for settings showing on.</summary>
    public static bool Button(Rect r, string label, bool enabled = true, bool selected = false, int size = 17)
    {
        bool over = enabled && Hover(r);
        Color fill = !enabled ? new Color(0.18f, 0.18f, 0.2f, 0.9f) :
                     selected ? new Color(0.85f, 0.65f, 0.2f, 0.97f) :
                     over ? new Color(0.36f, 0.32f, 0.46f, 0.97f) : new Color(0.24f, 0.22f, 0.3f, 0.95f);
        Fill(r, fill);
        Frame(r, enabled ? new Color(1, 1, 1, over ? 0.55f : 0.25f) : new Color(1, 1, 1, 0.08f));
        Text(r, label, size, !enabled ? new Color(0.5f, 0.5f, 0.55f) :
             selected ? Color.black : Color.white);
        // A disabled button never consumes the click, so a widget under it can still take it.
        return enabled && Click(r);
    }
}
