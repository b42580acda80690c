// A stand-in for the Unity engine, not the engine: objects and components, behaviours whose
// Awake, Update, OnGUI and OnDestroy are found by name, coroutines, the unscaled clock and the
// keyboard. Nothing is rendered: what OnGUI draws is recorded per frame in FrameDriver.Drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool m_destroyed;
        public string name;

        /// <summary>
        /// The object is destroyed at once, with OnDestroy run inside this call, unlike Unity,
        /// which defers destruction to the end of the current frame.
        /// </summary>
        public static void Destroy(Object obj) => FrameDriver.Destroy(obj);
    }

    public class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            transform = new Transform { gameObject = this };
        }

        public Transform transform { get; }
        public GameObject gameObject => this;
        public bool activeSelf { get; private set; } = true;
        /// <summary>
        /// Only the flag changes: an inactive object's behaviours still get Update and OnGUI,
        /// unlike Unity, which stops calling them.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            m_components.Add(component);
            if (component is MonoBehaviour behaviour) FrameDriver.Add(behaviour);
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
    }

    public class Transform : Component
    {
        public Vector3 position;
    }

    public class MonoBehaviour : Component
    {
        public Coroutine StartCoroutine(IEnumerator routine) => FrameDriver.Start(this, routine);
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour m_owner;
        internal IEnumerator m_routine;
        internal int m_frame;
        internal float m_resumeAt;
    }

    public class WaitForSecondsRealtime
    {
        public WaitForSecondsRealtime(float time) => waitTime = time;
        public float waitTime { get; set; }
    }

    public static class Time
    {
        public static float unscaledTime { get; internal set; }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static float Distance(Vector3 a, Vector3 b) =>
            (float)Math.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y) + (a.z - b.z) * (a.z - b.z));
    }

    public static class Mathf
    {
        public static float Ceil(float f) => (float)Math.Ceiling(f);
        public static float Floor(float f) => (float)Math.Floor(f);
    }

    public enum KeyCode
    {
        None, Return, Escape, Space, KeypadEnter, LeftShift, LeftControl, LeftAlt, Mouse0, Mouse1,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
    }

    // The keys held and pressed this frame; a mouse button is its Mouse key.
    public static class Input
    {
        internal static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>(), s_pressed = new HashSet<KeyCode>();

        public static bool GetKey(KeyCode key) => s_held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => s_pressed.Contains(key);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    }

    public class GUIStyle
    {
        public bool richText;
        public bool wordWrap;
    }

    public static class Screen
    {
        public static int width => 1920;
        public static int height => 1080;
    }

    public static class GUI
    {
        public static Color color = new Color(1f, 1f, 1f, 1f);

        public static void Label(Rect position, string text, GUIStyle style) => FrameDriver.Drawn.Add((text, color.a));
    }

    // Not a Unity API: the game stand-in calls it to run one frame, and to quit.
    public static class FrameDriver
    {
        private static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        private static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        private static int s_frame;

        // What OnGUI drew in the last frame, with the opacity (GUI.color's alpha) of each label.
        public static readonly List<(string Text, float Opacity)> Drawn = new List<(string, float)>();

        /// <summary>
        /// Only Awake is called here and Start never is, unlike Unity, which calls Start before a
        /// behaviour's first Update.
        /// </summary>
        internal static void Add(MonoBehaviour behaviour)
        {
            s_behaviours.Add(behaviour);
            Call(behaviour, "Awake");
        }

        public static void Frame(float seconds, params KeyCode[] keys)
        {
            s_frame++;
            Time.unscaledTime += seconds;
            Input.s_held.UnionWith(keys);
            Input.s_pressed.UnionWith(keys);
            foreach (var behaviour in s_behaviours.ToArray())
                if (!behaviour.m_destroyed) Call(behaviour, "Update");
            // Coroutines resume after Update, never in the frame that started or last stepped them.
            foreach (var routine in s_coroutines.ToArray())
                if (s_coroutines.Contains(routine) && routine.m_frame < s_frame && Time.unscaledTime >= routine.m_resumeAt) Step(routine);
            Drawn.Clear();
            foreach (var behaviour in s_behaviours.ToArray())
                if (!behaviour.m_destroyed) Call(behaviour, "OnGUI");
            Input.s_held.Clear();
            Input.s_pressed.Clear();
        }

        // The application quits: every object still alive is destroyed.
        public static void Quit()
        {
            foreach (var behaviour in s_behaviours.ToArray()) Destroy(behaviour.gameObject);
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine { m_owner = owner, m_routine = routine };
            s_coroutines.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        private static void Step(Coroutine coroutine)
        {
            coroutine.m_frame = s_frame;
            if (!coroutine.m_routine.MoveNext()) { s_coroutines.Remove(coroutine); return; }
            // Any other yielded value, a nested coroutine included, resumes the next frame, unlike
            // Unity, which waits for a yielded Coroutine to finish.
            coroutine.m_resumeAt = coroutine.m_routine.Current is WaitForSecondsRealtime wait ? Time.unscaledTime + wait.waitTime : 0f;
        }

        internal static void Destroy(Object obj)
        {
            // This is a plain reference check, so a destroyed object is never equal to null,
            // unlike Unity, whose == null turns true once the object is destroyed.
            if (obj == null || obj.m_destroyed) return;
            obj.m_destroyed = true;
            if (obj is GameObject go)
                foreach (var component in go.m_components.ToArray()) Destroy(component);
            if (obj is MonoBehaviour behaviour)
            {
                s_behaviours.Remove(behaviour);
                s_coroutines.RemoveAll(c => c.m_owner == behaviour);
                Call(behaviour, "OnDestroy");
            }
        }

        private static void Call(MonoBehaviour behaviour, string message) =>
            behaviour.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)
                ?.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, null, null);
    }
}
