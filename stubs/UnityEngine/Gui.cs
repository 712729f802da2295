// Stand-in for the engine's immediate-mode GUI and UI: GUI.Label records what it draws into
// StubEngine.Drawn (nothing is rendered), GUIStyle measures text with a plain per-character
// estimate, and the UI pieces (GridLayoutGroup, RectTransform, InputField, EventSystem) hold
// their settings.
namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum EventType { MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Layout = 8 }

    public class Event
    {
        /// <summary>The event being handled; null outside OnGUI.</summary>
        public static Event current { get; internal set; }
        public EventType type;
    }

    public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
    }

    public class GUIStyleState
    {
        public Texture2D background;
        public Color textColor = Color.black;
    }

    public class GUIContent
    {
        public string text;
        public GUIContent(string text) { this.text = text; }
    }

    public class GUIStyle
    {
        public GUIStyleState normal = new GUIStyleState();
        public RectOffset border = new RectOffset(), padding = new RectOffset(), margin = new RectOffset();
        public int fontSize;
        public TextAnchor alignment;
        public FontStyle fontStyle;
        public bool wordWrap;

        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            normal = new GUIStyleState { background = other.normal.background, textColor = other.normal.textColor };
            border = Copy(other.border); padding = Copy(other.padding); margin = Copy(other.margin);
            fontSize = other.fontSize; alignment = other.alignment; fontStyle = other.fontStyle; wordWrap = other.wordWrap;
        }
        private static RectOffset Copy(RectOffset o) => new RectOffset(o.left, o.right, o.top, o.bottom);

        // No font here: a character is about 0.55 of the size wide (0.6 bold), a line 1.2 of it tall.
        private int Size => fontSize > 0 ? fontSize : 13;
        private float CharWidth => Size * (fontStyle == FontStyle.Bold || fontStyle == FontStyle.BoldAndItalic ? 0.6f : 0.55f);
        private float LineHeight => Size * 1.2f;

        /// <summary>The size of the text on one line per newline, padding included.</summary>
        public Vector2 CalcSize(GUIContent content)
        {
            var lines = (content?.text ?? "").Split('\n');
            int longest = 0;
            foreach (var l in lines) longest = Math.Max(longest, l.Length);
            return new Vector2(longest * CharWidth + padding.left + padding.right, lines.Length * LineHeight + padding.top + padding.bottom);
        }

        /// <summary>The height of the text in that width, wrapped by words when wordWrap is on.</summary>
        public float CalcHeight(GUIContent content, float width)
        {
            var text = content?.text ?? "";
            if (!wordWrap) return CalcSize(content).y;
            float room = Math.Max(CharWidth, width - padding.left - padding.right);
            int lines = 0;
            foreach (var para in text.Split('\n'))
            {
                lines++;
                float used = 0f;
                foreach (var word in para.Split(' '))
                {
                    float w = word.Length * CharWidth;
                    float need = used > 0f ? used + CharWidth + w : w;
                    if (used > 0f && need > room) { lines++; used = w; }
                    else used = need;
                    // A word wider than the line breaks across lines.
                    while (used > room) { lines++; used -= room; }
                }
            }
            return lines * LineHeight + padding.top + padding.bottom;
        }
    }

    public class GUISkin
    {
        public GUIStyle label = new GUIStyle { wordWrap = true, normal = new GUIStyleState { textColor = new Color(0.9f, 0.9f, 0.9f) } };
    }

    public static class GUI
    {
        public static GUISkin skin { get; } = new GUISkin();

        public static void Label(Rect position, string text) => Label(position, text, skin.label);
        /// <summary>Nothing is rendered; text that shows is recorded in StubEngine.Drawn.</summary>
        public static void Label(Rect position, string text, GUIStyle style)
        {
            if (!string.IsNullOrEmpty(text)) StubEngine.Drawn.Add(new DrawnText(position, text, style.normal.textColor));
        }
    }

    public class RectTransform : Transform
    {
        /// <summary>Taken as the local position, as with anchors at the parent's centre.</summary>
        public Vector2 anchoredPosition
        {
            get => new Vector2(LocalPos.x, LocalPos.y);
            set => LocalPos = new Vector3(value.x, value.y, LocalPos.z);
        }
    }
}

namespace UnityEngine.UI
{
    public class GridLayoutGroup : MonoBehaviour
    {
        public enum Constraint { Flexible, FixedColumnCount, FixedRowCount }
        public Constraint constraint;
        public int constraintCount = 2;
        public Vector2 cellSize = new Vector2(100, 100);
        public Vector2 spacing;
    }

    public class InputField : MonoBehaviour
    {
        public bool isFocused { get; set; }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; set; }
        public GameObject currentSelectedGameObject { get; private set; }
    }
}
