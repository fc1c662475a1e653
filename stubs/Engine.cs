// Stand-in for the Unity engine (not Unity itself): time, randomness, logging, input, platform, camera, physics,
// animator, audio and render holders. Audio plays nothing and nothing is drawn: this machine has no device for them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float timeScale = 1f;
    }

    public static class Random
    {
        static System.Random _random = new System.Random();
        public static int seed { set { _random = new System.Random(value); } }
        public static int Range(int min, int max) { return max <= min ? min : _random.Next(min, max); }
        public static float Range(float min, float max) { return min + (float)_random.NextDouble() * (max - min); }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
        public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public TouchPhase phase;
        public Vector2 position;
    }

    public static class Input
    {
        internal static bool down, held, up;
        internal static readonly List<Touch> touches = new List<Touch>();
        public static Vector3 mousePosition { get; internal set; }
        public static int touchCount { get { return touches.Count; } }
        public static Touch GetTouch(int index) { return touches[index]; }
        public static bool GetMouseButtonDown(int button) { return button == 0 && down; }
        /// <summary>
        /// Only the left button (0) ever reports a press in this stub, while Unity also reports
        /// buttons 1 and 2.
        /// </summary>
        public static bool GetMouseButton(int button) { return button == 0 && held; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && up; }
    }

    public enum DeviceType { Unknown, Handheld, Console, Desktop }

    public static class SystemInfo
    {
        public static DeviceType deviceType { get { return DeviceType.Desktop; } }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public static class Screen
    {
        public static int sleepTimeout;
        public static int width = 800;
        public static int height = 600;
    }

    public enum RuntimePlatform { WindowsPlayer, OSXPlayer, LinuxPlayer, IPhonePlayer, Android }

    public static class Application
    {
        public static int targetFrameRate;
        /// <summary>
        /// Always LinuxPlayer in this stub, whatever machine runs it, while Unity reports the
        /// platform the player runs on.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }

        /// The folder comes from LUDO_DATA_DIR when it is set, else from the user's local application data.
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("LUDO_DATA_DIR");
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Ludo");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static void LoadLevel(int index) { Host.pendingLevel = index; }
    }

    /// An orthographic camera: a screen point maps to the camera plane at pixelsPerUnit, the ray runs along forward.
    public class Camera : Behaviour
    {
        public float pixelsPerUnit = 100f;

        public static Camera main
        {
            get { return Host.SceneObjects().Where(go => go.activeInHierarchy && go.tag == "MainCamera").Select(go => go.GetComponent<Camera>()).FirstOrDefault(c => c != null); }
        }

        Vector3 PlanePoint(Vector3 screen)
        {
            return transform.position + transform.right * ((screen.x - Screen.width / 2f) / pixelsPerUnit)
                + transform.up * ((screen.y - Screen.height / 2f) / pixelsPerUnit);
        }

        public Ray ScreenPointToRay(Vector3 position) { return new Ray(PlanePoint(position), transform.forward); }

        public Vector3 ScreenToWorldPoint(Vector3 position) { return PlanePoint(position) + transform.forward * position.z; }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 d = position - transform.position;
            return new Vector3(Vector3.Dot(d, transform.right) * pixelsPerUnit + Screen.width / 2f,
                Vector3.Dot(d, transform.up) * pixelsPerUnit + Screen.height / 2f, Vector3.Dot(d, transform.forward));
        }
    }

    /// A sphere of the given radius around the object's position.
    public class Collider : Component
    {
        public float radius = 0.5f;
    }

    public static class Physics
    {
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance)
        {
            var hits = new List<RaycastHit>();
            foreach (var go in Host.SceneObjects().Where(g => g.activeInHierarchy))
                foreach (var collider in go.components.OfType<Collider>())
                {
                    Vector3 toCenter = collider.transform.position - ray.origin;
                    float along = Vector3.Dot(toCenter, ray.direction);
                    float miss = toCenter.sqrMagnitude - along * along;
                    float r2 = collider.radius * collider.radius;
                    if (miss > r2) continue;
                    float distance = along - (float)Math.Sqrt(r2 - miss);
                    if (distance < 0f) distance = 0f;
                    // A ray that starts inside a sphere hits it at distance 0 here, while Unity's
                    // raycasts do not detect colliders that contain the ray's origin.
                    if (along < 0f && toCenter.sqrMagnitude > r2 || distance > maxDistance) continue;
                    hits.Add(new RaycastHit { collider = collider, distance = distance, point = ray.origin + ray.direction * distance });
                }
            // Hits are returned nearest first here, while Unity's RaycastAll gives them in no set
            // order.
            return hits.OrderBy(h => h.distance).ToArray();
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            RaycastHit[] hits = RaycastAll(ray, maxDistance);
            hitInfo = hits.FirstOrDefault();
            return hits.Length > 0;
        }
    }

    public struct AnimatorStateInfo
    {
        public int nameHash;
    }

    /// Plays the clips the scripts drive: a hop of one second while "Remaining Hops" is above 0 (events AnimationStart,
    /// StartStamping at the landing and AnimationEnd), a roll of a quarter second while "Roll" is set, and an idle
    /// clip that asks for PlayIdleSubstate every four seconds.
    public class Animator : Behaviour
    {
        public const float HopLength = 1f, StampingTime = 0.8f, RollLength = 0.25f, IdleLength = 4f;
        static readonly int RemainingHops = StringToHash("Remaining Hops"), Roll = StringToHash("Roll");
        static readonly int Idle = StringToHash("Base Layer.Idle Clean"), Hop = StringToHash("Base Layer.Hop"), Rolling = StringToHash("Base Layer.Roll");

        public float speed = 1f;
        readonly Dictionary<int, int> _integers = new Dictionary<int, int>();
        readonly Dictionary<int, bool> _bools = new Dictionary<int, bool>();
        readonly HashSet<int> _triggers = new HashSet<int>();
        int _state = Idle;
        float _stateTime;

        public static int StringToHash(string name)
        {
            unchecked
            {
                int hash = (int)2166136261;
                foreach (char c in name) hash = (hash ^ c) * 16777619;
                return hash;
            }
        }

        public void SetInteger(int id, int value) { _integers[id] = value; }
        public int GetInteger(int id) { int v; return _integers.TryGetValue(id, out v) ? v : 0; }
        public void SetBool(int id, bool value) { _bools[id] = value; }
        public void SetTrigger(int id) { _triggers.Add(id); }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo { nameHash = _state }; }

        internal void Tick(float deltaTime)
        {
            // Triggers are cleared on every tick without ever being read, so SetTrigger starts
            // nothing here. In Unity a trigger stays set until a transition uses it.
            _triggers.Clear();
            float before = _stateTime;
            _stateTime += deltaTime * speed;
            if (_state == Hop)
            {
                if (before < StampingTime && _stateTime >= StampingTime) Host.Send(gameObject, "StartStamping");
                if (_stateTime < HopLength) return;
                Host.Send(gameObject, "AnimationEnd");
                _state = Idle;
                _stateTime = 0f;
            }
            else if (_state == Rolling)
            {
                if (_stateTime < RollLength) return;
                _state = Idle;
                _stateTime = 0f;
            }
            if (GetInteger(RemainingHops) > 0)
            {
                _state = Hop;
                _stateTime = 0f;
                Host.Send(gameObject, "AnimationStart");
            }
            else if (_bools.TryGetValue(Roll, out bool roll) && roll)
            {
                _state = Rolling;
                _stateTime = 0f;
            }
            else if (_stateTime >= IdleLength)
            {
                _stateTime = 0f;
                Host.Send(gameObject, "PlayIdleSubstate");
            }
        }
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        public float volume = 1f;
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
    }

    public class Material : Object
    {
    }

    public class Renderer : Component
    {
        public Material material;
    }

    public class Sprite : Object
    {
    }
}
