// Stand-in for Unity's immediate-mode GUI. Nothing is drawn: every control of a pass is recorded in
// GUI.Drawn (kind, rect in unscaled units, text, value) so the host can show what the window shows.
// Button, Toggle and HorizontalSlider answer a MouseDown then MouseUp (or drag) as IMGUI's do, and
// TextField takes typed characters while it has keyboard focus. Sizes are estimated from the font size.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public enum EventType { MouseDown, MouseUp, MouseMove, MouseDrag, KeyDown, KeyUp, ScrollWheel, Repaint, Layout, Ignore, Used }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public enum TextClipping { Overflow, Clip }

    public sealed class Event
    {
        public static Event current;

        public EventType type;
        public int button;
        public char character;
        Vector2 _unscaled;

        /// <summary>In the units of the current GUI.matrix, as IMGUI hands it to the code.</summary>
        public Vector2 mousePosition
        {
            get => new(_unscaled.x / GUI.matrix.m00, _unscaled.y / GUI.matrix.m11);
            set => _unscaled = new(value.x * GUI.matrix.m00, value.y * GUI.matrix.m11);
        }

        public void Use() => type = EventType.Used;
    }

    public sealed class GUIContent
    {
        public static GUIContent none => new("");

        public string text;

        public GUIContent(string text) { this.text = text; }
    }

    public sealed class GUIStyleState
    {
        public Color textColor;
    }

    public sealed class GUIStyle
    {
        static readonly Regex Tag = new("<[^>]*>");

        public int fontSize = 14;
        public TextAnchor alignment;
        public bool wordWrap, richText;
        public TextClipping clipping;
        public FontStyle fontStyle;
        public RectOffset padding = new();
        public GUIStyleState normal = new(), hover = new(), focused = new(), active = new();

        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            fontSize = other.fontSize; alignment = other.alignment; wordWrap = other.wordWrap; richText = other.richText;
            clipping = other.clipping; fontStyle = other.fontStyle;
            padding = new RectOffset(other.padding.left, other.padding.right, other.padding.top, other.padding.bottom);
            normal = new() { textColor = other.normal.textColor }; hover = new() { textColor = other.hover.textColor };
            focused = new() { textColor = other.focused.textColor }; active = new() { textColor = other.active.textColor };
        }

        float CharW => fontSize * 0.55f;
        float LineH => fontSize * 1.3f;

        string[] Lines(GUIContent content) => (richText ? Tag.Replace(content.text ?? "", "") : content.text ?? "").Split('\n');

        public Vector2 CalcSize(GUIContent content)
        {
            var lines = Lines(content);
            int longest = 0;
            foreach (var l in lines) longest = Math.Max(longest, l.Length);
            return new Vector2(longest * CharW + padding.left + padding.right, lines.Length * LineH + padding.top + padding.bottom);
        }

        public float CalcHeight(GUIContent content, float width)
        {
            float inner = Math.Max(1, width - padding.left - padding.right);
            int rows = 0;
            foreach (var l in Lines(content))
                rows += wordWrap ? Math.Max(1, (int)Math.Ceiling(l.Length * CharW / inner)) : 1;
            return rows * LineH + padding.top + padding.bottom;
        }
    }

    public sealed class GUISkin
    {
        public GUIStyle label = new(), button = new(), toggle = new(), textField = new(), box = new();
    }

    public static class GUI
    {
        public sealed record Control(string Kind, Rect Rect, string Text, object Value);

        /// <summary>Host side: the controls of the passes since the host last cleared it.</summary>
        public static readonly List<Control> Drawn = new();

        public static GUISkin skin = new();
        public static Matrix4x4 matrix = Matrix4x4.identity;
        public static Color color = Color.white;

        static string _hot, _focus;

        static Rect Unscaled(Rect r) => new(r.x * matrix.m00, r.y * matrix.m11, r.width * matrix.m00, r.height * matrix.m11);

        static void Record(string kind, Rect r, string text, object value) => Drawn.Add(new Control(kind, Unscaled(r), text, value));

        /// <summary>A press and release inside the rect.</summary>
        static bool Clicked(string kind, Rect r)
        {
            var e = Event.current;
            if (e == null) return false;
            // A control is identified by its kind and unscaled rect, so two buttons of one kind on
            // the same rect share press state, unlike Unity's per-control IDs.
            var key = kind + Unscaled(r);
            if (e.type == EventType.MouseDown && r.Contains(e.mousePosition)) { _hot = key; e.Use(); }
            else if (e.type == EventType.MouseUp && _hot == key)
            {
                _hot = null;
                e.Use();
                return r.Contains(e.mousePosition);
            }
            return false;
        }

        public static bool Button(Rect position, string text) => Button(position, text, skin.button);

        public static bool Button(Rect position, string text, GUIStyle style)
        {
            Record("Button", position, text, null);
            return Clicked("Button", position);
        }

        public static bool Toggle(Rect position, bool value, string text) => Toggle(position, value, text, skin.toggle);

        public static bool Toggle(Rect position, bool value, string text, GUIStyle style)
        {
            Record("Toggle", position, text, value);
            return Clicked("Toggle", position) ? !value : value;
        }

        public static void Label(Rect position, string text) => Label(position, text, skin.label);

        /// <summary>
        /// Only records the label; the style is ignored, while Unity draws the text with it.
        /// </summary>
        public static void Label(Rect position, string text, GUIStyle style) => Record("Label", position, text, null);

        public static void Box(Rect position, GUIContent content) => Box(position, content.text, skin.box);

        public static void Box(Rect position, string text, GUIStyle style)
        {
            // An empty text records nothing, whereas Unity still draws the box's background.
            if (!string.IsNullOrEmpty(text)) Record("Box", position, text, null);
        }

        /// <summary>
        /// Empty body: nothing is drawn, unlike Unity, which draws the texture into the rect.
        /// </summary>
        public static void DrawTexture(Rect position, Texture2D image) { }

        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue)
        {
            Record("Slider", position, null, value);
            var e = Event.current;
            if (e == null) return value;
            var key = "Slider" + Unscaled(position);
            bool press = e.type == EventType.MouseDown && position.Contains(e.mousePosition);
            if (press) _hot = key;
            if (_hot != key || !(press || e.type == EventType.MouseDrag || e.type == EventType.MouseUp)) return value;
            if (e.type == EventType.MouseUp) _hot = null;
            float at = Mathf.Clamp((e.mousePosition.x - position.x) / position.width, 0, 1);
            e.Use();
            return leftValue + at * (rightValue - leftValue);
        }

        public static string TextField(Rect position, string text) => TextField(position, text, skin.textField);

        /// <summary>
        /// Only appends typed characters at the end and removes the last one on backspace; Unity's
        /// field also has a caret, selection, arrow keys and clipboard shortcuts.
        /// </summary>
        public static string TextField(Rect position, string text, GUIStyle style)
        {
            var e = Event.current;
            var key = "TextField" + Unscaled(position);
            if (e != null && e.type == EventType.MouseDown)
            {
                if (position.Contains(e.mousePosition)) { _focus = key; e.Use(); }
                else if (_focus == key) _focus = null;
            }
            else if (e != null && e.type == EventType.KeyDown && _focus == key && e.character != 0)
            {
                text = e.character == '\b' ? text[..Math.Max(0, text.Length - 1)] : text + e.character;
                e.Use();
            }
            Record("TextField", position, text, _focus == key);
            return text;
        }
    }
}
