// Stand-in for the engine (UnityEngine), not the engine itself: only the members that the mods
// call, written from how they call them. GUI calls record what they show so that the host can print
// it, and answer the mouse event that the host sets.
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static readonly Vector2 zero = new Vector2(0f, 0f);
        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static readonly Vector3 up = new Vector3(0f, 1f, 0f);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator *(Vector3 a, float f) => new Vector3(a.x * f, a.y * f, a.z * f);
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static readonly Color white = new Color(1f, 1f, 1f), red = new Color(1f, 0f, 0f), yellow = new Color(1f, 0.92f, 0.016f), green = new Color(0f, 1f, 0f);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "RGBA({0:0.000}, {1:0.000}, {2:0.000}, {3:0.000})", r, g, b, a);
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public Rect(Rect source) : this(source.x, source.y, source.width, source.height) { }
        public float xMax => x + width;
        public bool Contains(Vector2 p) => p.x >= x && p.x < x + width && p.y >= y && p.y < y + height;
        public bool Overlaps(Rect r) => r.x < x + width && x < r.x + r.width && r.y < y + height && y < r.y + r.height;
    }

    public class Texture
    {
        public string name = "";
        public int width, height;
    }

    /// <summary>A blank texture: every pixel is transparent black.</summary>
    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public Color GetPixel(int x, int y) => new Color(0f, 0f, 0f, 0f);
    }

    public class Material
    {
        public Color color;
    }

    public static class Mathf
    {
        public static int RoundToInt(float f) => (int)System.Math.Round(f, System.MidpointRounding.ToEven);
        public static float Max(float a, float b) => a > b ? a : b;
        public static int Min(int a, int b) => a < b ? a : b;
        public static float Clamp(float f, float min, float max) => f < min ? min : f > max ? max : f;
    }

    /// <summary>Int Range excludes the upper bound; float Range includes it.</summary>
    public static class Random
    {
        /// <summary>
        /// Seeded with a fixed value, so each run repeats the same sequence, unlike Unity, whose
        /// generator starts from a different seed each run.
        /// </summary>
        private static System.Random rng = new System.Random(1);
        public static int Range(int min, int max) => max <= min ? min : rng.Next(min, max);
        public static float Range(float min, float max) => min + (max - min) * (rng.Next(0, 1000001) / 1000000f);
    }

    public enum EventType { MouseDown, MouseUp, Repaint, ScrollWheel }

    public enum TextAnchor { UpperLeft }

    public class Event
    {
        public static Event current = new Event();
        public EventType type = EventType.Repaint;
        public int button;
        /// <summary>The mouse in window coordinates, set by the host.</summary>
        public Vector2 windowMouse = new Vector2(-10000f, -10000f);
        public Vector2 delta;
        public Vector2 mousePosition => windowMouse - GUI.offset;
    }

    public class GUIStyle
    {
    }

    public class GUISkin
    {
        public GUIStyle label = new GUIStyle();
    }

    public static class GUI
    {
        public static Color color = Color.white;
        public static GUISkin skin = new GUISkin();
        /// <summary>What the last draw showed, one line each, in window coordinates.</summary>
        public static List<string> drawn = new List<string>();
        /// <summary>Text typed by the player, taken by the text field that has focus.</summary>
        public static string typed;
        internal static Vector2 offset;
        private static readonly Stack<Vector2> groups = new Stack<Vector2>();
        /// <summary>The visible rectangles of the open scroll views, in window coordinates.</summary>
        private static readonly Stack<Rect> clips = new Stack<Rect>();
        private static string focus;

        /// <summary>Records what is shown, with its colour when that is not white; what a scroll view
        /// hides is not shown.</summary>
        internal static void Record(string kind, Rect r, string text, bool tint = true)
        {
            Rect at = new Rect(r.x + offset.x, r.y + offset.y, r.width, r.height);
            if (clips.Count > 0 && !clips.Peek().Overlaps(at)) return;
            drawn.Add(string.Format(CultureInfo.InvariantCulture, "{0} ({1:0},{2:0} {3:0}x{4:0}) {5}", kind, at.x, at.y, at.width, at.height, text) + (!tint || color.Equals(Color.white) ? "" : " in " + color));
        }

        internal static bool MouseIn(Rect r) => r.Contains(Event.current.mousePosition) && (clips.Count == 0 || clips.Peek().Contains(Event.current.windowMouse));

        internal static bool Pressed(Rect r, EventType type) => Event.current.type == type && Event.current.button == 0 && MouseIn(r);

        public static void Label(Rect r, string text) => Record("Label", r, text);
        /// <summary>
        /// The texture is ignored and only the current GUI colour is recorded, whereas Unity draws
        /// the box with the texture as its content.
        /// </summary>
        public static void Box(Rect r, Texture t) => Record("Box", r, color.ToString(), false);
        public static void DrawTexture(Rect r, Texture t) => Record("Texture", r, t?.name);

        public static bool RepeatButton(Rect r, Texture t, GUIStyle style)
        {
            Record("RepeatButton", r, t?.name);
            // True only during the mouse-down event itself, while Unity's RepeatButton keeps
            // returning true on each GUI pass for as long as the button is held.
            return Pressed(r, EventType.MouseDown);
        }

        public static string TextField(Rect r, string text, int maxLength)
        {
            string key = (r.x + offset.x) + "," + (r.y + offset.y);
            if (Pressed(r, EventType.MouseDown))
            {
                focus = key;
            }
            if (focus == key && typed != null)
            {
                text = typed.Length > maxLength ? typed.Substring(0, maxLength) : typed;
                typed = null;
            }
            Record("TextField", r, text);
            return text;
        }

        public static void BeginGroup(Rect r)
        {
            groups.Push(offset);
            offset = offset + new Vector2(r.x, r.y);
        }

        public static void EndGroup() => offset = groups.Pop();

        /// <summary>The mouse wheel scrolls it within the content's height.</summary>
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect)
        {
            // Only vertical wheel scrolling is applied and no scrollbars are drawn, whereas Unity
            // also scrolls horizontally and shows scrollbars when the content is larger than the
            // view. Content 300 high in a 200-high view clamps y to 0..100.
            if (Event.current.type == EventType.ScrollWheel) scrollPosition.y = Mathf.Clamp(scrollPosition.y + Event.current.delta.y, 0f, Mathf.Max(0f, viewRect.height - position.height));
            clips.Push(new Rect(position.x + offset.x, position.y + offset.y, position.width, position.height));
            BeginGroup(new Rect(position.x - scrollPosition.x, position.y - scrollPosition.y, viewRect.width, viewRect.height));
            return scrollPosition;
        }

        public static void EndScrollView()
        {
            clips.Pop();
            EndGroup();
        }
    }
}
