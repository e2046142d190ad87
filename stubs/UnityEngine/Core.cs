// Stand-in for the game engine's services (UnityEngine): time, input, logging, saved
// preferences, JSON, resources, and the plain components the game uses (audio, camera, canvas,
// sprites). Nothing is drawn or played; states are kept so the host can print them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }

    public class WaitForSeconds { internal float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
    public sealed class WaitForFixedUpdate { }
    public sealed class WaitForEndOfFrame { }

    public class AsyncOperation { public bool isDone { get; internal set; } = true; }
    public class ResourceRequest : AsyncOperation { public Object asset { get; internal set; } }

    public static class Time
    {
        static float _deltaTime;
        internal static bool inFixedStep;
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float deltaTime { get { return inFixedStep ? fixedDeltaTime : _deltaTime; } internal set { _deltaTime = value; } }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
    }

    public enum KeyCode { None, Space, Return, Escape, A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z }

    public struct Touch
    {
        public Vector2 position;
    }

    /// <summary>Input is what the host injects for the coming frame.</summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        static Vector2? touch;
        static bool mouse, mouseDown;

        public static int touchCount { get { return touch.HasValue ? 1 : 0; } }
        public static Touch GetTouch(int index) { return new Touch { position = touch.Value }; }
        public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }
        /// <summary>
        /// Only button 0 is ever reported here, and every other button reads as up, unlike in
        /// Unity.
        /// </summary>
        public static bool GetMouseButtonDown(int button) { return button == 0 && mouseDown; }
        public static bool GetMouseButton(int button) { return button == 0 && mouse; }

        public static void SetTouch(Vector2? position) { touch = position; }
        public static void PressKey(KeyCode key) { keysDown.Add(key); }
        public static void SetMouseButton(bool pressed) { mouseDown = pressed && !mouse; mouse = pressed; }
        internal static void EndFrame() { keysDown.Clear(); mouseDown = false; }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920 by 1080 and assignable, unlike in Unity, where these report the real
        /// screen.
        /// </summary>
        public static int width = 1920;
        public static int height = 1080;
    }

    public static class Application
    {
        /// <summary>The folder that holds Assets/; the host sets it.</summary>
        public static string projectPath = ".";
        public static string dataPath { get { return Path.Combine(projectPath, "Assets"); } }
        public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }
    }

    /// <summary>Saved values in one JSON file whose path the host sets.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;
        static string file = "PlayerPrefs.json";

        public static string Path
        {
            get { return file; }
            set { file = value; values = null; }
        }

        static Dictionary<string, object> Values
        {
            get
            {
                if (values == null)
                    values = File.Exists(file) ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(file)) ?? new Dictionary<string, object>() : new Dictionary<string, object>();
                return values;
            }
        }

        /// <summary>
        /// Each set writes the whole file at once, whereas Unity writes to disk only on Save or on
        /// quit.
        /// </summary>
        static void Set(string key, object value) { Values[key] = value; Save(); }
        public static void Save() { File.WriteAllText(file, JsonConvert.SerializeObject(Values, Formatting.Indented)); }
        public static string GetString(string key, string defaultValue = "") { return Values.TryGetValue(key, out object v) ? Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture) : defaultValue; }
        public static float GetFloat(string key, float defaultValue = 0) { return Values.TryGetValue(key, out object v) ? Convert.ToSingle(v, System.Globalization.CultureInfo.InvariantCulture) : defaultValue; }
        public static void SetString(string key, string value) { Set(key, value); }
        public static void SetFloat(string key, float value) { Set(key, value); }
    }

    /// <summary>Public and [SerializeField] fields only: no properties, no [NonSerialized].</summary>
    public static class JsonUtility
    {
        class FieldsOnly : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type type)
            {
                var fields = new List<MemberInfo>();
                // Unlike in Unity, nested field types need no [Serializable] attribute to be
                // written.
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                    fields.InsertRange(0, t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsNotSerialized && !typeof(Delegate).IsAssignableFrom(f.FieldType)));
                return fields;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty p = base.CreateProperty(member, memberSerialization);
                p.Readable = p.Writable = true;
                return p;
            }
        }

        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new FieldsOnly(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
        };

        public static string ToJson(object obj) { return JsonConvert.SerializeObject(obj, settings); }
        public static T FromJson<T>(string json) { return JsonConvert.DeserializeObject<T>(json, settings); }
        public static void FromJsonOverwrite(string json, object objectToOverwrite) { JsonConvert.PopulateObject(json, objectToOverwrite, settings); }
    }

    /// <summary>Files under Assets/Resources: a sprite, a clip, or a prefab holding a component.</summary>
    public static class Resources
    {
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();
        static GameObject prefabs;

        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
        public static ResourceRequest LoadAsync<T>(string path) where T : Object { return new ResourceRequest { asset = Load(path, typeof(T)) }; }

        static Object Load(string path, Type type)
        {
            string full = System.IO.Path.Combine(Application.dataPath, "Resources", path);
            string dir = System.IO.Path.GetDirectoryName(full);
            if (!Directory.Exists(dir) || !Directory.EnumerateFiles(dir, System.IO.Path.GetFileName(full) + ".*").Any()) return null;
            string key = type.Name + ":" + path;
            if (loaded.TryGetValue(key, out Object o)) return o;
            string name = System.IO.Path.GetFileName(path);
            // Sprites and clips carry only the file name, where Unity loads the real data. A clip
            // is silent and one second long: 44100 samples at 44100 Hz.
            if (type == typeof(Sprite)) o = new Sprite { name = name };
            else if (type == typeof(AudioClip)) o = AudioClip.Create(name, 44100, 1, 44100, false);
            else if (typeof(Component).IsAssignableFrom(type))
            {
                if (prefabs == null) { prefabs = new GameObject("(prefabs)"); prefabs.SetActive(false); }
                var go = new GameObject(name);
                go.transform.SetParent(prefabs.transform);
                o = go.AddComponent(type);
            }
            // Any other type, GameObject included, gives null here even when the file exists.
            loaded[key] = o;
            return o;
        }
    }

    public class Sprite : Object
    {
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return new Sprite { name = texture != null ? texture.name : "" }; }
    }

    public class Texture2D : Object
    {
        public int width, height;
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public class GUISkin : Object { }

    public class AudioClip : Object
    {
        public float length { get; private set; }
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, length = (float)lengthSamples / frequency };
        }
    }

    public class AudioSource : Behaviour
    {
        public float volume = 1;
        public AudioClip clip;
        public bool isPlaying { get; private set; }
        public void Play() { isPlaying = true; }
        /// <summary>
        /// Plays nothing, unlike Unity, which creates a temporary object to play the clip.
        /// </summary>
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume = 1) { }
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
    }

    public class Animator : Behaviour
    {
        /// <summary>The last trigger set or state played.</summary>
        public string state = "";
        public void SetTrigger(string name) { state = name; }
        public void Play(string stateName) { state = stateName; }
    }

    public class SpriteRenderer : Behaviour
    {
        public Sprite sprite;
    }

    public class Camera : Behaviour
    {
        /// <summary>
        /// Takes the first active camera among the root objects only, ignoring the MainCamera tag
        /// that Unity uses.
        /// </summary>
        public static Camera main { get { return Engine.Roots.Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.isActiveAndEnabled); } }
    }

    public class Canvas : Behaviour
    {
        /// <summary>
        /// Only enabled GridLayoutGroups are arranged here, and no other layout component is laid
        /// out.
        /// </summary>
        public static void ForceUpdateCanvases() { Layout(); }

        /// <summary>Lays out the active, enabled grids.</summary>
        internal static void Layout()
        {
            foreach (GameObject root in Engine.Roots)
                Grids(root.transform);
        }

        static void Grids(Transform t)
        {
            if (!t.gameObject.activeInHierarchy) return;
            var grid = t.GetComponent<UI.GridLayoutGroup>();
            if (grid != null && grid.enabled) grid.Arrange();
            foreach (Transform child in t.children.ToList()) Grids(child);
        }
    }
}
