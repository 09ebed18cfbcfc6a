// Stand-in for the Unity engine, which no registry serves: only the members that the scripts in
// src/ call, plus the few that the host in example/ needs to build scenes, feed input and run
// frames. It draws, simulates and plays nothing; objects, messages, scenes, input, PlayerPrefs
// and a plain rigid body are kept in ordinary C# objects.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        // Copies a prefab or scene object with its children into the scene and wakes the copy.
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            // Only a GameObject can be copied here, since a component makes the cast give null.
            // Unity also accepts a component and returns the matching component on the copy.
            GameObject copy = Engine.Copy(original as GameObject, null);
            copy.name = original.name + "(Clone)";
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            Engine.Wake(copy);
            return copy as T;
        }

        public static void Destroy(Object obj)
        {
            // The object leaves the scene at once, and a component argument fails the cast. Unity
            // destroys after the current frame's update and can destroy a single component.
            Engine.Remove((GameObject)obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            ((GameObject)target).keptOnLoad = true;
        }
    }

    public sealed class GameObject : Object
    {
        public string tag = "Untagged";
        public readonly Transform transform = new Transform();
        internal readonly List<Component> components = new List<Component>();
        internal bool inScene = true;
        internal bool keptOnLoad;

        public GameObject(string name)
        {
            this.name = name;
            transform.gameObject = this;
            components.Add(transform);
            Engine.objects.Add(this);
        }

        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy
        {
            get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            // Only Awake is sent, and only to scripts not yet awoken. Unity also sends OnEnable
            // and OnDisable when the object's activity changes.
            activeSelf = value;
            Engine.Wake(this);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            components.Add(component);
            Engine.Wake(this);
            return component;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public T[] GetComponents<T>()
        {
            return components.OfType<T>().ToArray();
        }

        // Calls the named message on every script of this object, as the engine does for contacts.
        public void SendMessage(string methodName, object value)
        {
            // A message that no script handles is silently dropped, where Unity's SendMessage logs
            // an error by default.
            foreach (MonoBehaviour behaviour in GetComponents<MonoBehaviour>())
            {
                Engine.Send(behaviour, methodName, value);
            }
        }

        public static GameObject Find(string name)
        {
            // Matches the whole name only; Unity's Find also takes a path such as "Parent/Child".
            return Engine.objects.FirstOrDefault(o => o.name == name && o.activeInHierarchy);
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return Engine.objects.Where(o => o.tag == tag && o.activeInHierarchy).ToArray();
        }

        public static GameObject FindWithTag(string tag)
        {
            return FindGameObjectsWithTag(tag).FirstOrDefault();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T[] GetComponents<T>()
        {
            return gameObject.GetComponents<T>();
        }

        internal Component Clone()
        {
            // A shallow copy: reference fields, lists included, stay shared with the original and
            // still point at its objects. Unity's Instantiate copies serialized lists and remaps
            // references inside the copied hierarchy.
            return (Component)MemberwiseClone();
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool awoken, started;
    }

    // Positions add up along the parents; rotation and scale are not inherited.
    public sealed class Transform : Component
    {
        public Vector3 localPosition;
        public Vector3 localScale = new Vector3(1, 1, 1);
        public Quaternion localRotation = Quaternion.identity;
        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent { get; private set; }
        public int childCount { get { return children.Count; } }

        public Vector3 position
        {
            get { return parent == null ? localPosition : parent.position + localPosition; }
            set { localPosition = parent == null ? value : value - parent.position; }
        }

        public Quaternion rotation
        {
            get { return localRotation; }
            set { localRotation = value; }
        }

        public void SetParent(Transform newParent)
        {
            Vector3 world = position;
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
            position = world;
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        public Transform FindChild(string childName)
        {
            return children.FirstOrDefault(c => c.gameObject.name == childName);
        }

        public void Rotate(Vector3 eulers)
        {
            localRotation = Quaternion.Euler(localRotation.eulerAngles + eulers);
        }

        public void LookAt(Transform target)
        {
            Vector3 d = target.position - position;
            double pitch = -Math.Atan2(d.y, Math.Sqrt(d.x * d.x + d.z * d.z));
            rotation = Quaternion.Euler(new Vector3((float)(pitch * 180 / Math.PI), (float)(Math.Atan2(d.x, d.z) * 180 / Math.PI), 0));
        }
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public float magnitude { get { return (float)Math.Sqrt(x * x + y * y + z * z); } }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
        public static Vector3 operator /(Vector3 a, float d) { return new Vector3(a.x / d, a.y / d, a.z / d); }

        public static Vector3 ClampMagnitude(Vector3 vector, float maxLength)
        {
            return vector.magnitude > maxLength ? vector * (maxLength / vector.magnitude) : vector;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0:0.##}, {1:0.##}, {2:0.##})", x, y, z);
        }
    }

    // Holds the Euler angles, each kept in 0..360.
    public struct Quaternion
    {
        private Vector3 angles;

        public static Quaternion identity { get { return new Quaternion(); } }
        public Vector3 eulerAngles { get { return angles; } }

        public static Quaternion Euler(Vector3 euler)
        {
            return new Quaternion { angles = new Vector3(Wrap(euler.x), Wrap(euler.y), Wrap(euler.z)) };
        }

        private static float Wrap(float angle)
        {
            angle %= 360f;
            return angle < 0 ? angle + 360f : angle;
        }
    }

    public static class Mathf
    {
        public static float Min(float a, float b) { return Math.Min(a, b); }
        public static float Max(float a, float b) { return Math.Max(a, b); }
    }

    public static class Random
    {
        private static readonly System.Random random = new System.Random();

        public static int Range(int min, int max) { return random.Next(min, max); }
        public static float Range(float min, float max) { return min + (float)random.NextDouble() * (max - min); }
    }

    public class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max) { }
    }

    // A frame is 1/50 s of game time.
    public static class Time
    {
        public static float timeScale = 1f;
        public static float fixedDeltaTime = 0.02f;
        /// <summary>
        /// Fixed per frame, where Unity's deltaTime follows the real time between frames; with
        /// timeScale 0 it is 0.
        /// </summary>
        public static float deltaTime { get { return fixedDeltaTime * timeScale; } }
    }

    public enum KeyCode { LeftArrow, RightArrow }
    public enum TouchPhase { Began, Moved, Stationary }

    public struct Touch
    {
        public TouchPhase phase;
        public Vector2 position;
    }

    // What the host sets for the current frame; Engine.RunFrame clears it afterwards.
    public static class Input
    {
        public static bool mouseDown;
        public static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        public static readonly List<Touch> touches = new List<Touch>();

        public static int touchCount { get { return touches.Count; } }
        public static bool GetMouseButtonDown(int button) { return button == 0 && mouseDown; }
        public static bool GetKey(KeyCode key) { return keys.Contains(key); }
        public static Touch GetTouch(int index) { return touches[index]; }
    }

    public static class Screen
    {
        /// <summary>
        /// Both stay 0 until SetResolution is called, where Unity reports the actual screen size.
        /// </summary>
        public static int width, height;

        public static void SetResolution(int w, int h, bool fullscreen)
        {
            width = w;
            height = h;
        }
    }

    public static class Application
    {
        /// <summary>
        /// Nothing is opened; Unity hands the address to the system.
        /// </summary>
        public static void OpenURL(string url) { Console.WriteLine("open url: " + url); }
        public static void Quit() { Engine.quitRequested = true; }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        /// <summary>
        /// Only the type and message are written; Unity's log also carries the stack trace.
        /// </summary>
        public static void LogException(Exception exception) { Console.WriteLine("exception: " + exception.GetType().Name + ": " + exception.Message); }
    }

    // Kept in a text file, one "int|string TAB key TAB value" line a key, read at first use.
    // PLAYERPREFS_FILE names the file; PlayerPrefs.txt in the working folder when it is unset.
    public static class PlayerPrefs
    {
        private static Dictionary<string, object> values;

        private static string FilePath
        {
            get { return Environment.GetEnvironmentVariable("PLAYERPREFS_FILE") ?? "PlayerPrefs.txt"; }
        }

        private static Dictionary<string, object> Values
        {
            get
            {
                if (values == null)
                {
                    values = new Dictionary<string, object>();
                    string[] lines = File.Exists(FilePath) ? File.ReadAllLines(FilePath) : new string[0];
                    foreach (string[] parts in lines.Select(l => l.Split('\t', 3)).Where(p => p.Length == 3))
                    {
                        values[parts[1]] = parts[0] == "int" ? int.Parse(parts[2]) : parts[2];
                    }
                }
                return values;
            }
        }

        public static int GetInt(string key) { return Values.TryGetValue(key, out object v) && v is int i ? i : 0; }
        public static string GetString(string key) { return Values.TryGetValue(key, out object v) && v is string s ? s : ""; }
        public static void SetInt(string key, int value) { Values[key] = value; }
        public static void SetString(string key, string value) { Values[key] = value; }
        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteAll() { Values.Clear(); }

        public static void Save()
        {
            File.WriteAllLines(FilePath, Values.Select(p => (p.Value is int ? "int" : "string") + "\t" + p.Key + "\t" + p.Value));
        }
    }

    // Mass 1, no gravity and no collision detection: contacts come from the host.
    public sealed class Rigidbody : Component
    {
        public Vector3 velocity;
        public bool isKinematic;

        public void AddForce(float x, float y, float z)
        {
            velocity += new Vector3(x, y, z) * Time.fixedDeltaTime;
        }

        internal void Step()
        {
            if (!isKinematic)
            {
                transform.position += velocity * Time.fixedDeltaTime;
            }
        }
    }

    public sealed class Animator : Component
    {
        private readonly Dictionary<string, object> parameters = new Dictionary<string, object>();

        public void SetFloat(string parameter, float value) { parameters[parameter] = value; }
        public void SetTrigger(string parameter) { parameters[parameter] = true; }
    }

    public sealed class Camera : Component
    {
        public float fieldOfView = 60f;

        public static Camera main { get { return GameObject.FindWithTag("MainCamera")?.GetComponent<Camera>(); } }
    }

    public class Collider : Component
    {
    }

    public class Collision
    {
        public Collision(GameObject other)
        {
            gameObject = other;
        }

        public GameObject gameObject { get; private set; }
    }

    public sealed class AudioClip : Object
    {
    }

    // There is no sound device: each call writes one line naming what it does and the clip.
    public sealed class AudioSource : Component
    {
        public AudioClip clip;

        public void Play() { Say("play", clip); }
        public void Pause() { Say("pause", clip); }
        public void Stop() { Say("stop", clip); }
        public void PlayOneShot(AudioClip shot) { Say("one shot", shot); }

        private static void Say(string what, AudioClip sound)
        {
            Console.WriteLine(what + ": " + sound?.name);
        }
    }

    // The engine's own loop, for the host: the scene table, one frame, the quit.
    public static class Engine
    {
        // Scene builders by name, as the build settings list the scenes.
        public static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        public static bool quitRequested;
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static string sceneName = "", pendingScene;
        private static bool loading;
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        public static void RunFrame()
        {
            if (Time.timeScale != 0)
            {
                // FixedUpdate runs exactly once per frame, before Update. Unity runs it as many
                // times as the elapsed time calls for, possibly none.
                Broadcast("FixedUpdate", true);
                foreach (Rigidbody body in objects.Where(o => o.activeInHierarchy).SelectMany(o => o.GetComponents<Rigidbody>()).ToList())
                {
                    body.Step();
                }
            }
            Broadcast("Update", true);
            Broadcast("LateUpdate", true);
            Input.mouseDown = false;
            Input.keys.Clear();
            Input.touches.Clear();
            if (pendingScene != null)
            {
                Load();
            }
        }

        public static void Quit()
        {
            Broadcast("OnApplicationQuit", false);
            PlayerPrefs.Save();
        }

        // Takes a prefab the host built out of the scene: an asset, whose scripts don't run.
        public static GameObject Asset(GameObject prefab)
        {
            Remove(prefab);
            return prefab;
        }

        private static void Load()
        {
            string name = pendingScene;
            pendingScene = null;
            foreach (GameObject root in objects.Where(o => o.transform.parent == null && !o.keptOnLoad).ToList())
            {
                Remove(root);
            }
            sceneName = name;
            int first = objects.Count;
            loading = true;
            scenes[name]();
            loading = false;
            foreach (GameObject root in objects.Skip(first).Where(o => o.transform.parent == null).ToList())
            {
                Wake(root);
            }
            // Start runs before the new scene's first frame is shown.
            Broadcast(null, true);
            Console.WriteLine("scene: " + name);
        }

        private static IEnumerable<GameObject> Tree(GameObject root)
        {
            return new[] { root }.Concat(root.transform.children.SelectMany(c => Tree(c.gameObject)));
        }

        internal static void Remove(GameObject root)
        {
            root.transform.parent?.children.Remove(root.transform);
            foreach (GameObject go in Tree(root).ToList())
            {
                go.inScene = false;
                objects.Remove(go);
            }
        }

        internal static void Wake(GameObject root)
        {
            foreach (GameObject go in Tree(root).Where(o => !loading && o.inScene && o.activeInHierarchy).ToList())
            {
                foreach (MonoBehaviour behaviour in go.GetComponents<MonoBehaviour>().Where(b => !b.awoken))
                {
                    behaviour.awoken = true;
                    Send(behaviour, "Awake");
                }
            }
        }

        internal static GameObject Copy(GameObject original, Transform parent)
        {
            GameObject copy = new GameObject(original.name) { tag = original.tag };
            copy.SetActive(original.activeSelf);
            copy.transform.SetParent(parent);
            copy.transform.localPosition = original.transform.localPosition;
            copy.transform.localRotation = original.transform.localRotation;
            copy.transform.localScale = original.transform.localScale;
            foreach (Component component in original.components.Where(c => !(c is Transform)))
            {
                Component clone = component.Clone();
                clone.gameObject = copy;
                if (clone is MonoBehaviour behaviour)
                {
                    behaviour.awoken = behaviour.started = false;
                }
                copy.components.Add(clone);
            }
            foreach (Transform child in original.transform.children)
            {
                Copy(child.gameObject, copy.transform);
            }
            return copy;
        }

        // Calls the message (none for null) on every script of the scene's active objects, Start
        // first where due.
        private static void Broadcast(string message, bool start)
        {
            foreach (GameObject go in objects.ToList())
            {
                foreach (MonoBehaviour behaviour in go.GetComponents<MonoBehaviour>())
                {
                    if (!go.inScene || !go.activeInHierarchy)
                    {
                        break;
                    }
                    if (start && !behaviour.started)
                    {
                        behaviour.started = true;
                        Send(behaviour, "Start");
                    }
                    if (message != null)
                    {
                        Send(behaviour, message);
                    }
                }
            }
        }

        // Calls a message by name; what it throws is written out and the frame goes on.
        internal static void Send(MonoBehaviour behaviour, string message, params object[] args)
        {
            (Type, string) key = (behaviour.GetType(), message);
            if (!methods.TryGetValue(key, out MethodInfo method))
            {
                methods[key] = method = key.Item1.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            }
            try
            {
                method?.Invoke(behaviour, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private UnityAction listeners;

        public void AddListener(UnityAction call) { listeners += call; }
        public void Invoke() { listeners?.Invoke(); }
    }
}

namespace UnityEngine.UI
{
    public class Button : MonoBehaviour
    {
        public bool interactable = true;
        public UnityEvent onClick = new UnityEvent();
    }

    public class Text : MonoBehaviour
    {
        public string text = "";
    }

    public class Image : MonoBehaviour
    {
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;

        public GameObject[] GetRootGameObjects()
        {
            // Every root counts, including objects kept through loads. Unity keeps those in a
            // separate scene of their own.
            return Engine.objects.Where(o => o.transform.parent == null).ToArray();
        }
    }

    public static class SceneManager
    {
        // Loads at the end of the current frame.
        public static void LoadScene(string sceneName) { Engine.pendingScene = sceneName; }
        public static Scene GetActiveScene() { return new Scene { name = Engine.sceneName }; }
    }
}
