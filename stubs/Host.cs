// Stand-in for the Unity engine (not Unity itself): the player loop. The start program registers the scene builders,
// runs frames on simulated time and feeds the mouse; LoadLevel builds a registered scene on the next frame.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    public static class Host
    {
        public const float FixedDeltaTime = 0.02f;
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static int? pendingLevel;
        static readonly Dictionary<int, Action> Scenes = new Dictionary<int, Action>();
        static readonly HashSet<MonoBehaviour> Awoken = new HashSet<MonoBehaviour>(), Started = new HashSet<MonoBehaviour>();
        static readonly Dictionary<Tuple<Type, string>, MethodInfo> Methods = new Dictionary<Tuple<Type, string>, MethodInfo>();
        static readonly Queue<bool[]> Clicks = new Queue<bool[]>();
        static bool _loading;
        static float _fixedTime;

        public static int LoadedLevel { get; private set; } = -1;

        public static void RegisterScene(int index, Action build) { Scenes[index] = build; }

        /// Takes a prefab out of the scene: it is neither awoken, updated nor found, only instantiated.
        public static GameObject Asset(GameObject prefab)
        {
            roots.Remove(prefab);
            return prefab;
        }

        /// Presses the left mouse button at a screen point on the next frame and releases it on the one after.
        public static void Click(Vector3 screenPosition)
        {
            Input.mousePosition = screenPosition;
            Clicks.Enqueue(new[] { true, true, false });
            Clicks.Enqueue(new[] { false, false, true });
        }

        public static void LoadLevel(int index)
        {
            pendingLevel = null;
            foreach (var go in roots.Where(r => !r.dontDestroyOnLoad).ToList()) go.DestroyTree();
            _loading = true;
            try { Scenes[index](); }
            finally { _loading = false; }
            LoadedLevel = index;
            foreach (var go in roots.ToList()) Awaken(go);
        }

        public static void Frame(float deltaTime)
        {
            if (pendingLevel.HasValue) LoadLevel(pendingLevel.Value);
            bool[] mouse = Clicks.Count > 0 ? Clicks.Dequeue() : new bool[3];
            Input.down = mouse[0];
            Input.held = mouse[1];
            Input.up = mouse[2];
            Time.deltaTime = deltaTime * Time.timeScale;
            Time.time += Time.deltaTime;
            foreach (var b in Behaviours().Where(b => !Started.Contains(b)))
            {
                Started.Add(b);
                Call(b, "Start");
            }
            float frameDelta = Time.deltaTime;
            for (_fixedTime += frameDelta; _fixedTime >= FixedDeltaTime; _fixedTime -= FixedDeltaTime)
            {
                Time.deltaTime = FixedDeltaTime;
                foreach (var b in Behaviours()) Call(b, "FixedUpdate");
            }
            Time.deltaTime = frameDelta;
            // No LateUpdate is called in this loop, while Unity calls it on each enabled script
            // after every Update.
            foreach (var b in Behaviours()) Call(b, "Update");
            foreach (var a in SceneObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<Animator>().Where(x => x.enabled)).ToList())
                a.Tick(Time.deltaTime);
        }

        /// Clears the scene, the kept objects and the clock, for a fresh start in the same process.
        public static void Reset()
        {
            foreach (var go in roots.ToList()) go.DestroyTree();
            Awoken.Clear();
            Started.Clear();
            Clicks.Clear();
            pendingLevel = null;
            LoadedLevel = -1;
            Time.timeScale = 1f;
            Time.time = 0f;
            _fixedTime = 0f;
        }

        public static IEnumerable<GameObject> SceneObjects()
        {
            var stack = new Stack<Transform>(roots.Select(r => r.transform).Reverse());
            var result = new List<GameObject>();
            while (stack.Count > 0)
            {
                Transform t = stack.Pop();
                result.Add(t.gameObject);
                foreach (Transform child in t.Cast<Transform>().Reverse()) stack.Push(child);
            }
            return result;
        }

        static List<MonoBehaviour> Behaviours()
        {
            return SceneObjects().Where(g => g.activeInHierarchy)
                .SelectMany(g => g.components.OfType<MonoBehaviour>().Where(b => b.enabled && Awoken.Contains(b))).ToList();
        }

        static bool InScene(GameObject go) { return roots.Contains(go.transform.root.gameObject); }

        internal static void Awaken(GameObject go)
        {
            if (_loading || !go.activeInHierarchy || !InScene(go)) return;
            foreach (var b in go.components.OfType<MonoBehaviour>().ToList()) Awaken(b);
            foreach (Transform child in go.transform) Awaken(child.gameObject);
        }

        internal static void Awaken(MonoBehaviour behaviour)
        {
            if (_loading || behaviour.destroyed || !behaviour.gameObject.activeInHierarchy || !InScene(behaviour.gameObject) || !Awoken.Add(behaviour)) return;
            Call(behaviour, "Awake");
        }

        /// Calls a method by name on each script of the object, as an animation event does.
        internal static void Send(GameObject go, string method)
        {
            foreach (var b in go.components.OfType<MonoBehaviour>().ToList()) Call(b, method);
        }

        static void Call(MonoBehaviour behaviour, string method)
        {
            if (behaviour.destroyed) return;
            var key = Tuple.Create(behaviour.GetType(), method);
            MethodInfo m;
            if (!Methods.TryGetValue(key, out m))
            {
                for (Type t = behaviour.GetType(); m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                Methods[key] = m;
            }
            if (m == null) return;
            // An exception in a script method propagates out of Frame and stops the run here.
            // Unity logs it and goes on calling the other scripts.
            try { m.Invoke(behaviour, null); }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        }
    }
}
