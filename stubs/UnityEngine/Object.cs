// Stand-in for the game engine's object model (UnityEngine): objects, components, the
// transform hierarchy and Instantiate/Destroy, following the rules in DESIGN.md.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        string _name = "";
        internal bool destroyed;
        public virtual string name { get { return _name; } set { _name = value; } }

        public static bool operator ==(Object a, Object b)
        {
            bool an = ReferenceEquals(a, null) || a.destroyed, bn = ReferenceEquals(b, null) || b.destroyed;
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return o != null; }
        public override bool Equals(object o) { return ReferenceEquals(this, o); }
        public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }
        public override string ToString() { return name; }

        public static T Instantiate<T>(T original) where T : Object { return Instantiate(original, null); }

        /// <summary>Clones the whole object tree; fields pointing inside it point at the clones.</summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject source = original is Component c ? c.gameObject : (GameObject)(Object)original;
            var map = new Dictionary<object, object>();
            GameObject copy = CloneTree(source, map);
            foreach (var pair in map.ToList())
                if (pair.Key is Component from && !(from is Transform))
                    CopyFields(from, (Component)pair.Value, map);
            copy.transform.SetParent(parent);
            Engine.Activate(copy);
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<object, object> map)
        {
            // The copy keeps the source's name; Unity's Instantiate adds "(Clone)" to it.
            var copy = new GameObject(source.name) { activeSelfValue = source.activeSelf };
            map[source] = copy;
            copy.transform.CopyFrom(source.transform);
            map[source.transform] = copy.transform;
            foreach (Component c in source.components)
            {
                if (c is Transform) continue;
                map[c] = copy.AddComponentQuiet(c.GetType());
            }
            foreach (Transform child in source.transform.children)
                CloneTree(child.gameObject, map).transform.SetParent(copy.transform);
            return copy;
        }

        static void CopyFields(Component from, Component to, Dictionary<object, object> map)
        {
            foreach (FieldInfo f in Engine.OwnFields(from.GetType()))
                f.SetValue(to, Remap(f.GetValue(from), map));
        }

        static object Remap(object value, Dictionary<object, object> map)
        {
            if (value == null) return null;
            if (value is Object o) return map.TryGetValue(o, out object m) ? m : o;
            if (value is Events.UnityEventBase) return Activator.CreateInstance(value.GetType());
            if (value is Array a && typeof(Object).IsAssignableFrom(a.GetType().GetElementType()))
            {
                Array copy = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) copy.SetValue(Remap(a.GetValue(i), map), i);
                return copy;
            }
            if (value is IList l && value.GetType().IsGenericType && typeof(Object).IsAssignableFrom(value.GetType().GetGenericArguments()[0]))
            {
                var copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object e in l) copy.Add(Remap(e, map));
                return copy;
            }
            return value;
        }

        /// <summary>Deferred to the end of the frame.</summary>
        public static void Destroy(Object obj)
        {
            if (obj != null) Engine.destroyQueue.Add(obj);
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfValue = true;
        public Transform transform { get; private set; }

        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            // Every object gets a RectTransform here; Unity gives a plain Transform unless a
            // RectTransform is asked for, as in UI objects.
            transform = new RectTransform();
            transform.gameObject = this;
            components.Add(transform);
            Engine.roots.Add(transform);
            foreach (Type t in types)
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        public bool activeSelf { get { return activeSelfValue; } }
        public bool activeInHierarchy
        {
            get { return !destroyed && activeSelfValue && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (value == activeSelfValue) return;
            if (value)
            {
                activeSelfValue = true;
                Engine.Activate(this);
            }
            else
            {
                Engine.Deactivate(this);
                activeSelfValue = false;
            }
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type) { return components.FirstOrDefault(c => type.IsInstanceOfType(c)); }
        public T[] GetComponents<T>() { return components.OfType<T>().ToArray(); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return transform.FindInChildren<T>(includeInactive); }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            Component c = AddComponentQuiet(type);
            if (c is Behaviour b && activeInHierarchy) Engine.Awaken(b);
            return c;
        }

        internal Component AddComponentQuiet(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            Engine.InitSerialized(c);
            components.Add(c);
            return c;
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject { get { return go; } internal set { go = value; } }
        public Transform transform { get { return go.transform; } }
        public override string name { get { return go.name; } set { go.name = value; } }
        public T GetComponent<T>() { return go.GetComponent<T>(); }
        public Component GetComponent(Type type) { return go.GetComponent(type); }
        public T[] GetComponents<T>() { return go.GetComponents<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return transform.FindInChildren<T>(includeInactive); }
        /// <summary>
        /// Inactive objects are searched too; Unity's GetComponentInParent skips components on
        /// inactive GameObjects unless includeInactive is true.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default(T);
        }
    }

    public class Behaviour : Component
    {
        internal bool enabledValue = true, awoken, started;
        public bool enabled
        {
            get { return enabledValue; }
            set
            {
                if (value == enabledValue) return;
                enabledValue = value;
                if (awoken && go.activeInHierarchy) Engine.Call(this, value ? "OnEnable" : "OnDisable");
            }
        }
        public bool isActiveAndEnabled { get { return enabledValue && go != null && go.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine); }
        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.stopped = true; }
    }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform _parent;
        public Vector3 localPosition;
        public Quaternion rotation = Quaternion.identity;

        public Transform parent { get { return _parent; } set { SetParent(value); } }
        public Vector3 position
        {
            // Only parent positions are added; Unity also applies the parents' rotation and scale.
            // Example: a child at local (1, 0, 0) under a parent at (5, 2, 0) is at (6, 2, 0)
            // here, even if the parent is rotated or scaled.
            get { return _parent == null ? localPosition : _parent.position + localPosition; }
            set { localPosition = _parent == null ? value : value - _parent.position; }
        }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }
        public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }
        /// <summary>
        /// Plain subtraction; Unity also undoes this transform's rotation and scale.
        /// </summary>
        public Vector3 InverseTransformPoint(Vector3 point) { return point - position; }

        /// <summary>
        /// worldPositionStays is ignored and localPosition is always kept, so the world position
        /// moves with the new parent; Unity's default is true, which keeps the world position
        /// instead.
        /// </summary>
        public void SetParent(Transform parent, bool worldPositionStays = false)
        {
            bool wasActive = gameObject.activeInHierarchy;
            if (_parent != null) _parent.children.Remove(this); else Engine.roots.Remove(this);
            _parent = parent;
            if (parent != null) parent.children.Add(this); else Engine.roots.Add(this);
            if (wasActive && !gameObject.activeInHierarchy) Engine.DeactivateNow(gameObject);
            else if (!wasActive && gameObject.activeInHierarchy) Engine.Activate(gameObject);
        }

        /// <summary>A child's name, or a path of names separated by "/".</summary>
        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                t = t.children.FirstOrDefault(c => c.name == part);
                if (t == null) return null;
            }
            return t;
        }

        internal virtual void CopyFrom(Transform other)
        {
            localPosition = other.localPosition;
            rotation = other.rotation;
        }

        internal T FindInChildren<T>(bool includeInactive) { return GetComponentInChildrenOf<T>(this, includeInactive); }
        static T GetComponentInChildrenOf<T>(Transform t, bool includeInactive)
        {
            if (includeInactive || t.gameObject.activeInHierarchy)
            {
                T c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            foreach (Transform child in t.children)
            {
                T c = GetComponentInChildrenOf<T>(child, includeInactive);
                if (c != null) return c;
            }
            return default(T);
        }
    }

    /// <summary>A rectangle on a canvas: position is its pivot, anchoredPosition its local position.</summary>
    public class RectTransform : Transform
    {
        public Vector2 sizeDelta = new Vector2(100, 100);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition
        {
            get { return localPosition; }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }

        /// <summary>Bottom left, top left, top right, bottom right.</summary>
        public void GetWorldCorners(Vector3[] corners)
        {
            Vector3 p = position;
            float x0 = p.x - sizeDelta.x * pivot.x, y0 = p.y - sizeDelta.y * pivot.y;
            corners[0] = new Vector3(x0, y0, p.z);
            corners[1] = new Vector3(x0, y0 + sizeDelta.y, p.z);
            corners[2] = new Vector3(x0 + sizeDelta.x, y0 + sizeDelta.y, p.z);
            corners[3] = new Vector3(x0 + sizeDelta.x, y0, p.z);
        }

        internal override void CopyFrom(Transform other)
        {
            base.CopyFrom(other);
            if (other is RectTransform r) { sizeDelta = r.sizeDelta; pivot = r.pivot; }
        }
    }
}
