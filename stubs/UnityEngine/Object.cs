// Stand-in for the Unity engine (UnityEngine): the object model. Object (null once destroyed, as
// Unity's == and bool are), GameObject, Component, Behaviour, MonoBehaviour, ScriptableObject and
// Instantiate, a deep clone whose references into the original hierarchy point at the clone.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Class)]
    public class CreateAssetMenuAttribute : Attribute
    {
        public string menuName { get; set; }
        public string fileName { get; set; }
    }

    public class Object
    {
        string _name = "";
        internal bool destroyed;

        public virtual string name { get => _name; set => _name = value; }

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
        public override int GetHashCode() => base.GetHashCode();
        /// <summary>
        /// Only the name is returned, unlike Unity, which adds the type in parentheses after it.
        /// </summary>
        public override string ToString() => name;

        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)Clone(original, t => { t.position = position; t.rotation = rotation; });

        public static void Destroy(Object obj, float t = 0f) => PlayerLoop.ScheduleDestroy(obj, t);
        public static void DestroyImmediate(Object obj) => PlayerLoop.DestroyImmediate(obj);
        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.keep = true;
        }
        public static Object FindObjectOfType(Type type) =>
            PlayerLoop.LiveComponents().FirstOrDefault(c => type.IsInstanceOfType(c) && c.gameObject.activeInHierarchy);
        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));

        // --- Instantiate: clone the hierarchy, then copy the serialized fields with references remapped ---
        static readonly Assembly engine = typeof(Object).Assembly;

        static Object Clone(Object original, Action<Transform> place)
        {
            var srcGo = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var clone = CloneGameObject(srcGo, map);
            foreach (var pair in map.ToList())
                if (pair.Key is Component src) CopyFields(src, (Component)pair.Value, map);
            clone.transform._parent = null;
            clone.name = srcGo.name + "(Clone)";
            place?.Invoke(clone.transform);
            if (clone.activeInHierarchy) PlayerLoop.Wake(clone);
            return map[original];
        }

        static GameObject CloneGameObject(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name, src.transform is RectTransform ? new[] { typeof(RectTransform) } : new Type[0]);
            go.tag = src.tag;
            go._activeSelf = src._activeSelf;
            map[src] = go;
            map[src.transform] = go.transform;
            foreach (var c in src.components)
                if (!(c is Transform)) map[c] = go.AddComponentInternal(c.GetType());
            foreach (var child in src.transform.children)
            {
                var cc = CloneGameObject(child.gameObject, map);
                cc.transform._parent = go.transform;
            }
            return go;
        }

        static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            for (var t = src.GetType(); t != typeof(Component) && t != null; t = t.BaseType)
            {
                if (t == typeof(Behaviour) || t == typeof(MonoBehaviour)) continue;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsLiteral) continue;
                    // Fields outside the engine assembly are copied only when public or marked
                    // SerializeField and not readonly, while engine components have every instance
                    // field copied.
                    if (t.Assembly != engine && (f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField))))) continue;
                    f.SetValue(dst, Remap(f.GetValue(src), map));
                }
            }
            if (src is Behaviour b) ((Behaviour)dst)._enabled = b._enabled;
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case Events.UnityEventBase e: return e.CloneWith(o => (Object)Remap(o, map));
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(Remap(a.GetValue(i), map), i);
                    return arr;
                case IList l when value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var list = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in l) list.Add(Remap(item, map));
                    return list;
                // Any other value, such as an instance of a plain serializable class, is shared by
                // reference between original and clone, unlike Unity, which copies such values so
                // that the clone gets its own.
                default: return value;
            }
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool _activeSelf = true;
        internal bool keep;      // DontDestroyOnLoad
        internal bool asset;     // a prefab held by the host: never alive
        public string tag { get; set; } = "Untagged";
        public Transform transform { get; private set; }
        public GameObject gameObject => this;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            transform = types.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            transform.gameObject = this;
            components.Add(transform);
            PlayerLoop.Register(this);
            foreach (var t in types) if (t != typeof(RectTransform) && t != typeof(Transform)) AddComponent(t);
        }

        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => _activeSelf && !destroyed && !asset && (transform._parent == null || transform._parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            bool was = activeInHierarchy;
            _activeSelf = value;
            if (was && !activeInHierarchy) PlayerLoop.Disable(this);
            else if (!was && activeInHierarchy) PlayerLoop.Wake(this);
        }

        internal Component AddComponentInternal(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            PlayerLoop.Register(c);
            return c;
        }
        public Component AddComponent(Type type)
        {
            var c = AddComponentInternal(type);
            if (c is MonoBehaviour m && activeInHierarchy && !PlayerLoop.building) PlayerLoop.WakeComponent(m);
            return c;
        }
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public T GetComponent<T>() => (T)(object)components.FirstOrDefault(c => c is T && !c.destroyed);
        public Component GetComponent(Type type) => components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);
        public T[] GetComponents<T>() => components.Where(c => c is T && !c.destroyed).Cast<T>().ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
    }

    public class Behaviour : Component
    {
        internal bool _enabled = true;
        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (this is MonoBehaviour mb && gameObject.activeInHierarchy)
                {
                    if (value) PlayerLoop.WakeComponent(mb); else PlayerLoop.DisableComponent(mb);
                }
            }
        }
        public bool isActiveAndEnabled => _enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started, onEnabled;
        /// <summary>
        /// The routine starts even when the object is inactive, unlike Unity, which logs an error
        /// and does not start it.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine) => PlayerLoop.StartCoroutine(this, routine);
        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.stopped = true; }
    }

    public class ScriptableObject : Object { }
}
