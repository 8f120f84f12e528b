// Stand-in for UnityEngine (Unity engine): objects, components, transforms and coroutines. Not the real engine.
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
        public virtual string name { get; set; }

        static bool IsNull(Object o) => (object)o == null || o.destroyed;
        public static implicit operator bool(Object o) => !IsNull(o);
        public static bool operator ==(Object a, Object b) => IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object other ? this == other : o == null && IsNull(this);
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => $"{name} ({GetType().FullName})";

        public static void Destroy(Object obj) { if (obj) EngineHost.pendingDestroy.Add(obj); }
        /// <summary>
        /// The given object's root is marked to be kept even when the object is a child. Unity
        /// keeps only root objects, or components on them, and only warns when given a child.
        /// </summary>
        public static void DontDestroyOnLoad(Object obj) => (obj as GameObject ?? (obj as Component).gameObject).transform.root.gameObject.keep = true;

        public static T Instantiate<T>(T original) where T : Object => Cloner.Clone(original, null, default);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Cloner.Clone(original, position, rotation);

        public static T[] FindObjectsOfType<T>() where T : Object =>
            EngineHost.Live().Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().ToArray();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true, keep;
        public string tag = "Untagged";
        public int layer;
        public Transform transform { get; }
        public bool activeSelf => active;
        public bool activeInHierarchy => active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            EngineHost.objects.Add(this);
        }

        public void SetActive(bool value)
        {
            if (active == value) return;
            active = value;
            EngineHost.HierarchyChanged(this);
        }

        public bool CompareTag(string t) => tag == t;

        public T AddComponent<T>() where T : Component
        {
            var c = (T)Activator.CreateInstance(typeof(T), true);
            c.gameObject = this;
            components.Add(c);
            EngineHost.HierarchyChanged(this);
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Tree(includeInactive).SelectMany(g => g.components.OfType<T>()).ToArray();
        IEnumerable<GameObject> Tree(bool inactive) => !inactive && !activeInHierarchy ? new GameObject[0] :
            transform.children.SelectMany(c => c.gameObject.Tree(inactive)).Prepend(this);
        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (var t = transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy)
                    foreach (var c in t.gameObject.components) if (c is T r) return r;
            return default;
        }

        /// <summary>
        /// The name must match exactly. Unity's GameObject.Find also reads a name that contains '/'
        /// as a path through the hierarchy, and this stub does not.
        /// </summary>
        public static GameObject Find(string name) => EngineHost.Live().FirstOrDefault(g => g.name == name && g.activeInHierarchy);

        public void SendMessage(string methodName, object value = null)
        {
            foreach (var mb in components.OfType<MonoBehaviour>().ToArray())
                EngineHost.Call(mb, methodName, value == null ? null : new[] { value });
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject?.name; set { if (gameObject != null) gameObject.name = value; } }
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        public bool CompareTag(string t) => gameObject.tag == t;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => gameObject.GetComponentInParent<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        [SerializeField] bool m_Enabled = true;
        /// <summary>
        /// Setting enabled only stores the flag. Unity also calls OnEnable or OnDisable when the
        /// value changes.
        /// </summary>
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;
        public static void print(object message) => Console.WriteLine(message);

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy) { Console.WriteLine($"Coroutine couldn't be started: '{name}' is inactive"); return null; }
            var c = new Coroutine { owner = this, routine = routine };
            EngineHost.coroutines.Add(c);
            c.Step();
            return c;
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.done = true; }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal bool done;
        object wait;
        int waitFrame;
        double resumeAt;

        internal bool Ready()
        {
            if (EngineHost.frameCount <= waitFrame) return false;
            if (wait is Coroutine c) return c.done;
            return wait is WaitForSeconds ? EngineHost.clock + 1e-6 >= resumeAt : true;
        }

        internal void Step()
        {
            try { if (!routine.MoveNext()) { done = true; return; } }
            catch (Exception e) { done = true; EngineHost.LogException(e); return; }
            wait = routine.Current;
            if (wait is IEnumerator nested) wait = owner.StartCoroutine(nested);
            waitFrame = EngineHost.frameCount;
            if (wait is WaitForSeconds w) resumeAt = EngineHost.clock + w.seconds;
        }
    }

    public class Transform : Component, IEnumerable
    {
        Transform _parent;
        internal readonly List<Transform> children = new List<Transform>();
        internal Transform() { }

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;
        public Vector3 position
        {
            // World position combines the parents' positions and rotations but never their
            // localScale. Unity's also applies each parent's scale, so results differ under a
            // scaled parent.
            get => _parent == null ? localPosition : _parent.position + _parent.rotation * localPosition;
            set => localPosition = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * (value - _parent.position);
        }
        public Quaternion rotation
        {
            get => _parent == null ? localRotation : _parent.rotation * localRotation;
            set => localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        public Transform parent { get => _parent; set => SetParent(value); }
        public Transform root => _parent == null ? this : _parent.root;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        internal void Attach(Transform p) { _parent = p; p.children.Add(this); }

        public void SetParent(Transform p, bool worldPositionStays = true)
        {
            if (p == _parent) return;
            Vector3 wp = position;
            Quaternion wr = rotation;
            _parent?.children.Remove(this);
            _parent = p;
            p?.children.Add(this);
            if (worldPositionStays) { position = wp; rotation = wr; }
            EngineHost.HierarchyChanged(gameObject);
        }
    }

    // Instantiate: copies a GameObject hierarchy with the fields Unity would serialize, remapping references into the copy.
    static class Cloner
    {
        internal static T Clone<T>(T original, Vector3? position, Quaternion rotation) where T : Object
        {
            GameObject src = original as GameObject ?? (original as Component).gameObject;
            var map = new Dictionary<Object, Object>();
            var pairs = new List<(Component, Component)>();
            GameObject root = Copy(src, null, map, pairs);
            root.name = src.name + "(Clone)";
            foreach (var (from, to) in pairs) CopyFields(from, to, from.GetType(), map, 0);
            root.transform.localPosition = position ?? src.transform.position;
            root.transform.localRotation = position.HasValue ? rotation : src.transform.rotation;
            EngineHost.HierarchyChanged(root);
            return (T)map[original];
        }

        static GameObject Copy(GameObject src, Transform parent, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(src.name) { tag = src.tag, layer = src.layer, active = src.active };
            Transform t = go.transform, st = src.transform;
            map[src] = go;
            map[st] = t;
            (t.localPosition, t.localRotation, t.localScale) = (st.localPosition, st.localRotation, st.localScale);
            if (parent != null) t.Attach(parent);
            foreach (var c in src.components)
            {
                if (c is Transform) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.gameObject = go;
                go.components.Add(copy);
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (var child in src.transform.children) Copy(child.gameObject, go.transform, map, pairs);
            return go;
        }

        static void CopyFields(object from, object to, Type type, Dictionary<Object, Object> map, int depth)
        {
            for (var t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && Serializable(f.FieldType))
                        f.SetValue(to, CopyValue(f.GetValue(from), map, depth));
        }

        static bool Serializable(Type t) => t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t) ||
            (t.IsArray && Serializable(t.GetElementType())) ||
            (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) && Serializable(t.GetGenericArguments()[0])) ||
            (t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && !(t.Namespace ?? "").StartsWith("System"));

        static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case string _: return v;
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(CopyValue(a.GetValue(i), map, depth), i);
                    return arr;
                case IList l when v.GetType().IsGenericType:
                    var list = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var e in l) list.Add(CopyValue(e, map, depth));
                    return list;
            }
            var type = v.GetType();
            if (type.IsValueType || depth > 10) return v;
            var copy = Activator.CreateInstance(type, true);
            CopyFields(v, copy, type, map, depth + 1);
            return copy;
        }
    }
}
