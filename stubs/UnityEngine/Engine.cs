// Stand-in for the game engine's player loop: lifecycle calls, frames paced to real time,
// coroutines and deferred Destroy, as DESIGN.md lays out. The host calls Engine.Frame().
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal object waitFor;
        internal float resumeAt;
        internal int yieldFrame, yieldFixed;
        internal bool stopped, done;
    }

    public static class Engine
    {
        internal static readonly List<Transform> roots = new List<Transform>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static readonly Stopwatch clock = new Stopwatch();
        static bool playing;
        static float fixedTime;
        static int fixedCount;

        public const float FrameSeconds = 1f / 60f;

        /// <summary>The scene's root objects, in order.</summary>
        public static IEnumerable<GameObject> Roots { get { return roots.Select(t => t.gameObject).ToList(); } }

        internal static MethodInfo Method(Type type, string name)
        {
            if (!methods.TryGetValue((type, name), out MethodInfo m))
            {
                for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                methods[(type, name)] = m;
            }
            return m;
        }

        internal static void Call(Behaviour b, string name)
        {
            MethodInfo m = Method(b.GetType(), name);
            if (m == null) return;
            try
            {
                object result = m.Invoke(b, null);
                // Any lifecycle method that returns IEnumerator runs as a coroutine here, whereas
                // Unity allows this for Start but not for Awake or Update.
                if (result is IEnumerator e && b is MonoBehaviour mb) StartCoroutine(mb, e);
            }
            catch (TargetInvocationException ex) { Report(ex.InnerException); }
        }

        static void Report(Exception ex) { Console.WriteLine("Exception: " + ex); }

        internal static IEnumerable<FieldInfo> OwnFields(Type type)
        {
            for (Type t = type; t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != null; t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    yield return f;
        }

        /// <summary>As the engine's loader does: serialized events, lists, arrays and strings are never null.</summary>
        internal static void InitSerialized(Component c)
        {
            // Fields of other class types stay null here, where Unity's loader would also create
            // serializable classes.
            foreach (FieldInfo f in OwnFields(c.GetType()))
            {
                if (f.GetValue(c) != null || !(f.IsPublic || f.IsDefined(typeof(SerializeField)))) continue;
                Type t = f.FieldType;
                if (typeof(Events.UnityEventBase).IsAssignableFrom(t) || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)))
                    f.SetValue(c, Activator.CreateInstance(t));
                else if (t.IsArray) f.SetValue(c, Array.CreateInstance(t.GetElementType(), 0));
                else if (t == typeof(string)) f.SetValue(c, "");
            }
        }

        static IEnumerable<Behaviour> Behaviours(GameObject go, bool activeOnly)
        {
            if (activeOnly && !go.activeSelf) yield break;
            foreach (Component c in go.components.ToList())
                if (c is Behaviour b) yield return b;
            foreach (Transform child in go.transform.children.ToList())
                foreach (Behaviour b in Behaviours(child.gameObject, activeOnly)) yield return b;
        }

        static List<Behaviour> All()
        {
            return roots.ToList().SelectMany(r => Behaviours(r.gameObject, true)).ToList();
        }

        internal static void Awaken(Behaviour b)
        {
            if (!playing) return;
            if (!b.awoken) { b.awoken = true; Call(b, "Awake"); }
            if (b.enabledValue && b.go.activeInHierarchy) Call(b, "OnEnable");
        }

        internal static void Activate(GameObject go)
        {
            if (!playing || !go.activeInHierarchy) return;
            foreach (Behaviour b in Behaviours(go, true).ToList()) Awaken(b);
        }

        internal static void Deactivate(GameObject go)
        {
            if (go.activeInHierarchy) DeactivateNow(go);
        }

        internal static void DeactivateNow(GameObject go)
        {
            foreach (Behaviour b in Behaviours(go, true).ToList())
            {
                if (playing && b.awoken && b.enabledValue) Call(b, "OnDisable");
                StopCoroutines(b);
            }
        }

        internal static void StopCoroutines(Behaviour b)
        {
            foreach (Coroutine c in coroutines) if (c.owner == b) c.stopped = true;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner, routine = routine };
            // An inactive owner silently gets a finished coroutine, where Unity logs an error.
            if (!owner.go.activeInHierarchy) { c.done = true; return c; }
            coroutines.Add(c);
            Step(c);
            return c;
        }

        static void Step(Coroutine c)
        {
            c.waitFor = null;
            bool more;
            try { more = c.routine.MoveNext(); }
            catch (Exception ex) { Report(ex); more = false; }
            if (!more) { c.done = true; return; }
            object y = c.routine.Current;
            if (y is IEnumerator nested) y = StartCoroutine(c.owner, nested);
            if (y is WaitForSeconds w) c.resumeAt = Time.time + w.seconds;
            c.waitFor = y ?? new object();
            c.yieldFrame = Time.frameCount;
            c.yieldFixed = fixedCount;
        }

        static bool Ready(Coroutine c, string phase)
        {
            if (phase == "update" && c.yieldFrame >= Time.frameCount) return false;
            if (phase == "fixed" && c.yieldFixed >= fixedCount) return false;
            switch (c.waitFor)
            {
                // Resumes up to half a frame early, unlike Unity. With resumeAt 1.0 and a frame at
                // 0.992, the sum 0.992 + 0.0083 reaches 1.0, so the routine steps.
                case WaitForSeconds _: return phase == "update" && Time.time + FrameSeconds / 2 >= c.resumeAt;
                case WaitForFixedUpdate _: return phase == "fixed";
                case WaitForEndOfFrame _: return phase == "end";
                case Coroutine nested: return phase == "update" && (nested.done || nested.stopped);
                case AsyncOperation op: return phase == "update" && op.isDone;
                default: return phase == "update";
            }
        }

        static void Resume(string phase)
        {
            foreach (Coroutine c in coroutines.ToList())
            {
                if (c.stopped || c.done || c.owner.destroyed || !c.owner.go.activeInHierarchy) { c.stopped |= !c.done; continue; }
                if (Ready(c, phase)) Step(c);
            }
            coroutines.RemoveAll(c => c.stopped || c.done);
        }

        static void Each(string method)
        {
            List<Behaviour> all = All();
            foreach (Behaviour b in all)
                if (!b.started && b.enabledValue && !b.destroyed && b.go.activeInHierarchy) { b.started = true; Call(b, "Start"); }
            foreach (Behaviour b in all)
                if (b.started && b.enabledValue && !b.destroyed && b.go.activeInHierarchy) Call(b, method);
        }

        /// <summary>Runs one frame, waiting until its time slot so frames follow the clock.</summary>
        public static void Frame()
        {
            if (!playing)
            {
                playing = true;
                clock.Start();
                foreach (Behaviour b in All()) Awaken(b);
            }
            float target = Time.frameCount * FrameSeconds;
            float now = (float)clock.Elapsed.TotalSeconds;
            if (now < target) System.Threading.Thread.Sleep(TimeSpan.FromSeconds(target - now));
            float t = (float)clock.Elapsed.TotalSeconds;
            // Only deltaTime is capped, at 0.1 s. Time.time and the fixed-step loop follow the
            // real clock, so a long stall runs many FixedUpdates in one frame.
            Time.deltaTime = Mathf.Min(t - Time.time, 0.1f);
            Time.time = t;
            Time.frameCount++;
            Time.inFixedStep = true;
            while (fixedTime + Time.fixedDeltaTime <= Time.time)
            {
                fixedTime += Time.fixedDeltaTime;
                fixedCount++;
                Each("FixedUpdate");
                Resume("fixed");
            }
            Time.inFixedStep = false;
            Each("Update");
            Resume("update");
            Each("LateUpdate");
            Canvas.Layout();
            Resume("end");
            foreach (Object o in destroyQueue.ToList()) Remove(o);
            destroyQueue.Clear();
            Input.EndFrame();
        }

        /// <summary>
        /// OnDestroy is never called here, and a lone component that is destroyed gets no
        /// OnDisable, unlike in Unity.
        /// </summary>
        static void Remove(Object o)
        {
            if (o.destroyed) return;
            GameObject go = o as GameObject;
            if (go == null) { if (o is Component c) { c.gameObject.components.Remove(c); c.destroyed = true; } return; }
            Deactivate(go);
            go.transform.SetParent(null);
            roots.Remove(go.transform);
            foreach (Behaviour b in Behaviours(go, false)) b.destroyed = true;
            MarkDestroyed(go);
        }

        static void MarkDestroyed(GameObject go)
        {
            go.destroyed = true;
            foreach (Component c in go.components) c.destroyed = true;
            foreach (Transform child in go.transform.children) MarkDestroyed(child.gameObject);
        }
    }
}
