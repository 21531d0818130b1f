// Stand-in for Unity's Time, Input, Debug, Application and inspector attributes (not Unity itself).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public enum KeyCode
    {
        /// <summary>
        /// Holds only six keys, and their numbers differ from Unity's KeyCode values.
        /// </summary>
        A, B, D, S, W, LeftShift
    }

    /// <summary>The host feeds it with SetKey, SetMouseButton and mousePosition; edges are taken per frame.</summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        static bool[] held, down, up, nextDown, nextUp;

        static Input() => Reset();

        public static Vector3 mousePosition { get; set; }

        public static bool GetKey(KeyCode key) => keys.Contains(key);
        public static bool GetMouseButtonDown(int button) => down[button];
        public static bool GetMouseButtonUp(int button) => up[button];

        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed)
            {
                keys.Add(key);
            }
            else
            {
                keys.Remove(key);
            }
        }

        public static void SetMouseButton(int button, bool pressed)
        {
            nextDown[button] |= pressed && !held[button];
            nextUp[button] |= !pressed && held[button];
            held[button] = pressed;
        }

        internal static void BeginFrame()
        {
            (down, up, nextDown, nextUp) = (nextDown, nextUp, new bool[3], new bool[3]);
        }

        internal static void Reset()
        {
            keys.Clear();
            (held, down, up, nextDown, nextUp) = (new bool[3], new bool[3], new bool[3], new bool[3], new bool[3]);
            mousePosition = Vector3.zero;
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogWarningFormat(string format, params object[] args) => LogWarning(string.Format(format, args));
    }

    public static class Application
    {
        /// <summary>Stands for the browser: prints the URL.</summary>
        public static void OpenURL(string url) => Console.WriteLine("OpenURL: " + url);
    }

    public class MinAttribute : Attribute
    {
        public MinAttribute(float min) { }
    }

    public class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max) { }
    }

    public class HideInInspector : Attribute
    {
    }
}
