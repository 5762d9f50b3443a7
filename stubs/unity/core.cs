// Stand-in for the engine: objects, components, messages, coroutines, time, input and the other
// UnityEngine core types that the project calls. host.cs plays the engine's loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    public class SpaceAttribute : Attribute
    {
        public SpaceAttribute(float height) { }
    }

    public enum RuntimeInitializeLoadType { SubsystemRegistration }

    [AttributeUsage(AttributeTargets.Method)]
    public class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { }
    }

    public class Object
    {
        internal bool destroyed;
        public string name { get; set; }

        static bool alive(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
        // A destroyed object equals null, as in the engine.
        public static bool operator ==(Object a, Object b) => alive(a) ? ReferenceEquals(a, b) : !alive(b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => base.Equals(o);
        public override int GetHashCode() => base.GetHashCode();

        internal Object copy_fields() => (Object)MemberwiseClone();

        // Takes effect at the end of the frame.
        public static void Destroy(Object obj) => host.destroy_queue.Add(obj);
        // The stand-in has one scene, which is never unloaded.
        public static void DontDestroyOnLoad(Object target) { }
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)(Object)host.instantiate((GameObject)(Object)original, parent);
        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => host.scene_components().OfType<T>().ToArray();
    }

    public sealed class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        internal bool asset;
        public bool activeSelf { get; private set; } = true;
        public Transform transform { get; internal set; }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            transform.gameObject = this;
            this.components.Add(transform);
            host.objects.Add(this);
            foreach (var t in components.Where(t => t != typeof(RectTransform))) AddComponent(t);
        }

        internal GameObject root => transform.parent == null ? this : transform.parent.gameObject.root;
        internal bool live => !destroyed && !root.asset && activeSelf && (transform.parent == null || transform.parent.gameObject.live);

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type);
            c.gameObject = this;
            components.Add(c);
            if (live && c is MonoBehaviour m) host.enable(m, true);
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public void SetActive(bool value)
        {
            bool was = live;
            activeSelf = value;
            if (live != was) host.enable(this, live);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class MonoBehaviour : Component
    {
        internal bool awoken, started;

        // Runs the routine to its first yield now; the host steps it each frame after Update.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine(this, routine);
            if (c.step()) host.coroutines.Add(c);
            return c;
        }

        public void StopCoroutine(Coroutine routine) => host.coroutines.Remove(routine);
    }

    public sealed class Coroutine
    {
        internal readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        // Runs until the routine yields, waiting on a yielded IEnumerator; false once it has ended.
        internal bool step()
        {
            while (stack.Count > 0)
            {
                var top = stack.Peek();
                if (!top.MoveNext()) { stack.Pop(); continue; }
                if (top.Current is IEnumerator inner) { stack.Push(inner); continue; }
                return true;
            }
            return false;
        }
    }

    // Counts real time from its first check and starts again once it has ended.
    public class WaitForSecondsRealtime : IEnumerator
    {
        readonly float seconds;
        double until = -1;

        public WaitForSecondsRealtime(float time) { seconds = time; }
        public object Current => null;
        public void Reset() => until = -1;

        public bool MoveNext()
        {
            if (until < 0) until = host.realtime + seconds;
            if (host.realtime < until) return true;
            Reset();
            return false;
        }
    }

    public class Transform : Component
    {
        internal Transform parent_transform;
        internal List<Transform> children = new List<Transform>();
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Transform parent => parent_transform;
        public Quaternion rotation => parent == null ? localRotation : parent.rotation * localRotation;
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + parent.rotation * localPosition;
            set => localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position);
        }

        // Keeps the world position.
        public void SetParent(Transform p)
        {
            var world = position;
            parent_transform?.children.Remove(this);
            parent_transform = p;
            p?.children.Add(this);
            position = world;
        }

        public void Rotate(Vector3 eulers) => localRotation *= Quaternion.Euler(eulers.x, eulers.y, eulers.z);
        public void Rotate(Vector3 axis, float angle) => localRotation *= Quaternion.AngleAxis(angle, axis);
    }

    // position is the top-left corner; the rect runs sizeDelta right and down.
    public sealed class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; }
    }

    public sealed class CanvasGroup : Component
    {
        public float alpha = 1;
        public bool interactable = true;
    }

    // A floor at y = 0 is all there is to collide with.
    public sealed class CharacterController : Component
    {
        public float height = 2;
        public Vector3 center;
        public bool isGrounded { get; private set; }

        public void Move(Vector3 motion)
        {
            var p = transform.position + motion;
            isGrounded = p.y <= 0;
            if (isGrounded) p.y = 0;
            transform.position = p;
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
        public static void LogError(object message) => Console.Error.WriteLine(message);
        public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));
    }

    public static class Application
    {
        static string persistent;
        public static string dataPath { get; internal set; }
        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");

        public static string persistentDataPath
        {
            get { Directory.CreateDirectory(persistent); return persistent; }
            internal set => persistent = value;
        }

        public static void Quit() => host.quit = true;
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
    }

    public enum KeyCode { None, Tab, R, Delete, K, S, Space, C, LeftShift }

    // Each down or up is true for the one frame after the host feeds it.
    public static class Input
    {
        internal static HashSet<KeyCode> keys_down = new HashSet<KeyCode>();
        internal static bool button_down, button_up;
        public static Vector3 mousePosition { get; internal set; }
        public static bool GetKeyDown(KeyCode key) => keys_down.Contains(key);
        public static bool GetMouseButtonDown(int button) => button == 0 && button_down;
        public static bool GetMouseButtonUp(int button) => button == 0 && button_up;
    }
}
