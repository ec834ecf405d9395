// Stand-in for the parts of UnityEngine that the mod calls: objects and components, the value
// types, time, the screen, keyboard and mouse input, and the clipboard. The host (the example)
// sets the input; nothing here renders.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Il2CppInterop.Runtime.InteropTypes;

namespace UnityEngine
{
    public class Object : Il2CppObjectBase
    {
    }

    public class Component : Object
    {
        GameObject _gameObject;

        /// <summary>
        /// Creates on first use a GameObject holding just this component, whereas in Unity a
        /// component always belongs to an existing GameObject.
        /// </summary>
        public GameObject gameObject => _gameObject ??= new GameObject(this);

        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
    }

    public sealed class GameObject : Object
    {
        readonly List<Component> _components = new();

        public GameObject(params Component[] components)
        {
            _components.AddRange(components);
        }

        public bool activeSelf { get; private set; } = true;

        /// <summary>
        /// Only flips the flag; in Unity this also deactivates children and triggers OnDisable or
        /// OnEnable.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T GetComponent<T>() where T : Component
        {
            foreach (var c in _components)
                if (c is T t) return t;
            return null;
        }

        /// <summary>Host side: puts another component on this object.</summary>
        public T AddComponent<T>(T component) where T : Component
        {
            _components.Add(component);
            return component;
        }
    }

    /// <summary>Its rect is kept in screen pixels (origin bottom left), which is all the stand-ins need.</summary>
    public class RectTransform : Component
    {
        public Rect rect;
        public Vector2 anchoredPosition;
    }

    public sealed class CanvasGroup : Component
    {
        public float alpha = 1f;
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y) { this.x = x; this.y = y; }

        public static Vector2 operator -(Vector2 a, Vector2 b) => new(a.x - b.x, a.y - b.y);
        public static implicit operator Vector2(Vector3 v) => new(v.x, v.y);

        public override string ToString() => $"({x:0.00}, {y:0.00})";
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public static Color white => new(1, 1, 1);
        public static Color clear => new(0, 0, 0, 0);
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }

        public float xMin => x;
        public float xMax => x + width;
        public float yMax => y + height;
        public Vector2 position => new(x, y);

        public bool Contains(Vector2 p) => p.x >= x && p.x < xMax && p.y >= y && p.y < yMax;

        public override string ToString() => $"({x:0}, {y:0}, {width:0}x{height:0})";
    }

    public sealed class RectOffset
    {
        public int left, right, top, bottom;

        public RectOffset() { }

        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
    }

    /// <summary>Only a scale is ever set, so only the diagonal is kept.</summary>
    public struct Matrix4x4
    {
        public float m00, m11, m22;

        public static Matrix4x4 identity => new() { m00 = 1, m11 = 1, m22 = 1 };

        public static Matrix4x4 Scale(Vector3 v) => new() { m00 = v.x, m11 = v.y, m22 = v.z };
    }

    public static class Mathf
    {
        public static float Abs(float v) => Math.Abs(v);
        public static float Min(float a, float b) => Math.Min(a, b);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static int Max(int a, int b) => Math.Max(a, b);
        public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
        public static int Clamp(int v, int min, int max) => v < min ? min : v > max ? max : v;
        public static int RoundToInt(float v) => (int)Math.Round(v, MidpointRounding.ToEven);
        public static int CeilToInt(float v) => (int)Math.Ceiling(v);
    }

    public static class Time
    {
        static readonly Stopwatch Clock = Stopwatch.StartNew();

        /// <summary>Host side: seconds added to the clock, to move time on without waiting.</summary>
        public static float Skipped;

        public static float realtimeSinceStartup => (float)Clock.Elapsed.TotalSeconds + Skipped;
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed values in this stub; Unity reports the actual window size.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public sealed class Texture2D : Object
    {
        public static Texture2D whiteTexture { get; } = new();
    }

    /// <summary>
    /// Only a subset, numbered in declaration order rather than with Unity's own values.
    /// </summary>
    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space, Delete, Insert, Home, End, PageUp, PageDown,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
    }

    public static class Input
    {
        /// <summary>Host side: the keys pressed in this frame.</summary>
        public static readonly HashSet<KeyCode> KeysDown = new();

        public static bool GetKeyDown(KeyCode key) => KeysDown.Contains(key);

        /// <summary>Screen pixels, origin bottom left.</summary>
        public static Vector3 mousePosition;

        /// <summary>The text the IME is still composing.</summary>
        public static string compositionString = "";
    }

    public static class RectTransformUtility
    {
        /// <summary>
        /// Tests the point against rect as it is, with no camera or transform, whereas Unity first
        /// converts the point into the rect's local space.
        /// </summary>
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) =>
            rect != null && rect.rect.Contains(screenPoint);
    }

    public static class GUIUtility
    {
        /// <summary>The system clipboard.</summary>
        public static string systemCopyBuffer = "";
    }
}

namespace UnityEngine.UI
{
    public sealed class Image : Component
    {
        public Color color;
    }
}
