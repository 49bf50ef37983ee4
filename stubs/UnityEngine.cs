// Stand-in for the Unity engine, which does not run here: the members that the Hub's scripts call,
// Unity's order of Awake, OnEnable, Start, Update and coroutines, and the few calls (RunFrame,
// Input.Press) with which example/ does Unity's part.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        /// <summary>
        /// Destroys at once and calls no OnDestroy; Unity waits until after the current Update
        /// loop, calls OnDestroy, and removes a destroyed component from its GameObject, whereas
        /// here it stays in the component list.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject go)
            {
                go.SetActive(false);
                foreach (var component in go.components)
                    Destroy(component);
            }
            if (obj is MonoBehaviour behaviour)
                MonoBehaviour.live.Remove(behaviour);
            obj.destroyed = true;
        }

        /// <summary>
        /// Does nothing here, where there are no scenes; Unity keeps the object across scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        // As in Unity, a destroyed object equals null.
        static Object Alive(Object obj) => obj is null || obj.destroyed ? null : obj;
        public static bool operator ==(Object a, Object b) => ReferenceEquals(Alive(a), Alive(b));
        public static bool operator !=(Object a, Object b) => !(a == b);
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public string name;
        public bool activeSelf { get; private set; } = true;

        public GameObject(string name) { this.name = name; }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            if (component is MonoBehaviour behaviour)
            {
                MonoBehaviour.live.Add(behaviour);
                if (activeSelf)
                    behaviour.Activate(true);
            }
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public void SetActive(bool value)
        {
            if (value == activeSelf || destroyed)
                return;
            activeSelf = value;
            foreach (var behaviour in components.OfType<MonoBehaviour>().ToArray())
                behaviour.Activate(value);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class MonoBehaviour : Component
    {
        internal static readonly List<MonoBehaviour> live = new List<MonoBehaviour>();
        /// <summary>
        /// A deactivated object's coroutines pause here and resume when it is active again; Unity
        /// stops them when the GameObject is deactivated.
        /// </summary>
        readonly List<IEnumerator> routines = new List<IEnumerator>();
        bool awoken, started;

        internal void Activate(bool on)
        {
            if (on && !awoken)
            {
                awoken = true;
                Call("Awake");
            }
            if (gameObject.activeSelf == on && !destroyed)
                Call(on ? "OnEnable" : "OnDisable");
        }

        public void StartCoroutine(IEnumerator routine)
        {
            if (Step(routine))
                routines.Add(routine);
        }

        // Runs a routine on to its next yield; false once it has ended. Like Unity, an exception
        // is printed and ends only that call.
        static bool Step(IEnumerator routine)
        {
            try { return routine.MoveNext(); }
            catch (Exception e) { Console.Error.WriteLine(e); return false; }
        }

        object Call(string message)
        {
            try { return GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null); }
            catch (TargetInvocationException e) { Console.Error.WriteLine(e.InnerException); return null; }
        }

        // Host: runs one frame of dt seconds: Start where due, then Update, then the coroutines.
        public static void RunFrame(float dt)
        {
            Time.deltaTime = dt;
            Time.time += dt;
            Time.frameCount++;
            Input.NextFrame();
            var active = live.Where(b => b.gameObject.activeSelf).ToArray();
            foreach (var behaviour in active.Where(b => !b.started))
            {
                behaviour.started = true;
                if (behaviour.Call("Start") is IEnumerator routine)
                    behaviour.StartCoroutine(routine);
            }
            foreach (var behaviour in active)
                behaviour.Call("Update");
            foreach (var behaviour in active)
                foreach (var routine in behaviour.routines.ToArray())
                    if (!(routine.Current is CustomYieldInstruction wait && wait.keepWaiting) && !Step(routine))
                        behaviour.routines.Remove(routine);
        }
    }

    public abstract class CustomYieldInstruction
    {
        public abstract bool keepWaiting { get; }
    }

    public class WaitForSeconds : CustomYieldInstruction
    {
        readonly float end;
        public WaitForSeconds(float seconds) { end = Time.time + seconds; }
        public override bool keepWaiting => Time.time < end;
    }

    public class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    public static class Time
    {
        public static float time, deltaTime;
        public static int frameCount;
    }

    public static class Debug
    {
        /// <summary>
        /// Always true here; in Unity it is true only in the editor and in development builds.
        /// </summary>
        public static bool isDebugBuild => true;
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
    }

    public enum RuntimePlatform { OSXEditor, OSXPlayer, WindowsPlayer, IPhonePlayer, Android, LinuxPlayer }

    public static class Application
    {
        public static RuntimePlatform platform = OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer
            : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
        public static bool isEditor;
        public static string version = "1.0.0";
    }

    public static class SystemInfo
    {
        public static string deviceName => Environment.MachineName;
    }

    public enum KeyCode { Tab, LeftShift, RightShift }

    public static class Input
    {
        static HashSet<KeyCode> held = new HashSet<KeyCode>(), pressed = new HashSet<KeyCode>();

        // Host: the keys are down during the next frame only.
        public static void Press(params KeyCode[] keys) => pressed.UnionWith(keys);

        internal static void NextFrame()
        {
            held = pressed;
            pressed = new HashSet<KeyCode>();
        }

        public static bool GetKeyDown(KeyCode key) => held.Contains(key);
        /// <summary>
        /// The same as GetKeyDown: a key is down for exactly one frame after Press, whereas Unity's
        /// GetKey stays true while the key is held.
        /// </summary>
        public static bool GetKey(KeyCode key) => held.Contains(key);
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public override string ToString() => $"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})";
    }
}

namespace UnityEngine.XR
{
    // No headset here.
    public static class XRDevice
    {
        public static bool isPresent;
        public static string model = "";
    }
}
