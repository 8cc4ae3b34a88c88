// Stand-in for the Unity engine (UnityEngine): the player loop that the host drives one frame at a time
// (Awake/OnEnable, Start, FixedUpdate, Update, coroutines, tweens, LateUpdate, destroys), scene loading,
// physics contacts, pointer clicks and the application's pause and quit messages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Time
    {
        internal static double now;
        public static float time => (float)now;
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
    }

    public class YieldInstruction { }
    public class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal double resumeAt;
        internal bool stopped;
    }

    public static class PlayerLoop
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(Object obj, double at)> destroys = new List<(Object, double)>();
        static readonly Dictionary<int, (string name, Action build)> scenes = new Dictionary<int, (string, Action)>();
        static int buildDepth;
        static int? pendingScene;
        const double eps = 1e-4;

        internal static bool building => buildDepth > 0;
        /// <summary>Called once a frame after the coroutines, for the tween engine.</summary>
        public static event Action<float> onTweenUpdate;
        /// <summary>Called by Reset, for the stand-ins that keep state of their own.</summary>
        public static event Action onReset;

        internal static void Register(GameObject go) => objects.Add(go);
        internal static IEnumerable<Component> LiveComponents() =>
            objects.ToArray().Where(o => !o.destroyed && !o.asset).SelectMany(o => o.components.ToArray()).Where(c => !c.destroyed);
        // the game's scripts (the engine's own components take no messages)
        static readonly List<MonoBehaviour> scripts = new List<MonoBehaviour>();
        internal static void Register(Component c)
        {
            if (c is MonoBehaviour m && c.GetType().Assembly != typeof(PlayerLoop).Assembly) scripts.Add(m);
        }
        static IEnumerable<MonoBehaviour> Running() =>
            scripts.ToArray().Where(m => !m.destroyed && m.awoken && m.isActiveAndEnabled);

        // ---------- host API ----------
        public static void RegisterScene(int buildIndex, string name, Action build) => scenes[buildIndex] = (name, build);

        /// <summary>Builds an object that is never alive itself (a prefab): its scripts wake in its clones.</summary>
        public static GameObject BuildPrefab(Func<GameObject> build)
        {
            buildDepth++;
            try { var go = build(); go.asset = true; return go; } finally { buildDepth--; }
        }

        /// <summary>Destroys every object and forgets all state, as a fresh start of the player.</summary>
        public static void Reset()
        {
            foreach (var go in objects.ToArray()) if (go.transform._parent == null) DestroyNow(go);
            objects.Clear(); scripts.Clear(); coroutines.Clear(); destroys.Clear(); later.Clear();
            pendingScene = null; SceneManager.active = default; SceneManager.ClearEvents();
            Time.now = 0;
            onReset?.Invoke();
        }

        public static void LoadFirstScene(int buildIndex = 0)
        {
            SceneManager.LoadScene(buildIndex);
            DoLoad();
        }

        public static void Frame(float dt)
        {
            Time.deltaTime = Time.unscaledDeltaTime = dt;
            Time.now += dt;
            foreach (var a in later.ToArray()) { later.Remove(a); Guard(a); }
            foreach (var m in Running()) if (!m.started && !m.destroyed) { m.started = true; Send(m, "Start"); }
            // FixedUpdate runs exactly once a frame with the frame's dt, unlike Unity, which runs
            // it zero or more times at a fixed timestep.
            foreach (var m in Running()) if (m.started) Send(m, "FixedUpdate");
            foreach (var m in Running()) if (m.started) Send(m, "Update");
            foreach (var c in coroutines.ToArray()) if (c.resumeAt <= Time.now + eps) Step(c);
            try { onTweenUpdate?.Invoke(dt); } catch (Exception e) { Debug.LogException(e); }
            foreach (var m in Running()) if (m.started) Send(m, "LateUpdate");
            if (pendingScene != null) DoLoad();
            foreach (var d in destroys.ToArray())
                if (d.at <= Time.now + eps) { destroys.Remove(d); DestroyNow(d.obj); }
        }

        /// <summary>A physics contact of a and b: triggers when either collider is one, else collisions.</summary>
        public static bool Contact(GameObject a, GameObject b)
        {
            var ca = a.GetComponent<Collider2D>();
            var cb = b.GetComponent<Collider2D>();
            if (ca == null || cb == null || !ca.enabled || !cb.enabled || !a.activeInHierarchy || !b.activeInHierarchy) return false;
            // No Rigidbody2D is required and only the Enter messages are sent, unlike Unity, which
            // needs a rigidbody on one side and also sends Stay and Exit.
            if (ca.isTrigger || cb.isTrigger)
            {
                SendAll(a, "OnTriggerEnter2D", cb);
                SendAll(b, "OnTriggerEnter2D", ca);
            }
            else
            {
                SendAll(a, "OnCollisionEnter2D", new Collision2D(cb));
                SendAll(b, "OnCollisionEnter2D", new Collision2D(ca));
            }
            return true;
        }

        /// <summary>A button the pointer can reach and that reacts: active, seen, interactable in every CanvasGroup.</summary>
        public static bool Clickable(UI.Button button)
        {
            if (button == null || !button.gameObject.activeInHierarchy || !button.interactable) return false;
            for (var t = button.transform; t != null; t = t.parent)
            {
                if (t.localScale.x == 0 || t.localScale.y == 0) return false;
                var g = t.GetComponent<CanvasGroup>();
                if (g != null && (!g.interactable || !g.blocksRaycasts)) return false;
            }
            return true;
        }

        /// <summary>Pointer down, up and click on the button's handlers; onClick when it is clickable.</summary>
        public static bool Click(UI.Button button)
        {
            if (!Clickable(button)) return false;
            var data = new EventSystems.PointerEventData();
            foreach (var h in button.GetComponents<EventSystems.IPointerDownHandler>()) Guard(() => h.OnPointerDown(data));
            foreach (var h in button.GetComponents<EventSystems.IPointerUpHandler>()) Guard(() => h.OnPointerUp(data));
            foreach (var h in button.GetComponents<EventSystems.IPointerClickHandler>()) Guard(() => h.OnPointerClick(data));
            Guard(() => button.onClick.Invoke());
            return true;
        }

        public static void ApplicationPause(bool pause)
        {
            foreach (var m in LiveComponents().OfType<MonoBehaviour>().Where(m => m.awoken && m.gameObject.activeInHierarchy).ToList())
                Send(m, "OnApplicationPause", pause);
            if (pause) PlayerPrefs.Save();
        }

        public static void ApplicationQuit()
        {
            foreach (var m in LiveComponents().OfType<MonoBehaviour>().Where(m => m.awoken).ToList()) Send(m, "OnApplicationQuit");
            PlayerPrefs.Save();
        }

        /// <summary>Every live object, for the host's view of the scene.</summary>
        public static IEnumerable<GameObject> Objects() => objects.Where(o => !o.destroyed && !o.asset).ToList();

        // ---------- lifecycle ----------
        internal static void Wake(GameObject go)
        {
            if (building || !go.activeInHierarchy) return;
            foreach (var c in go.components.ToArray()) if (c is MonoBehaviour m) WakeComponent(m);
            foreach (var child in go.transform.children.ToArray()) Wake(child.gameObject);
        }

        internal static void WakeComponent(MonoBehaviour m)
        {
            if (m.destroyed || !m.gameObject.activeInHierarchy) return;
            if (!m.awoken) { m.awoken = true; Send(m, "Awake"); }
            if (m._enabled && !m.onEnabled && !m.destroyed && m.gameObject.activeInHierarchy) { m.onEnabled = true; Send(m, "OnEnable"); }
        }

        internal static void Disable(GameObject go)
        {
            foreach (var c in go.components.ToArray()) if (c is MonoBehaviour m) DisableComponent(m);
            foreach (var child in go.transform.children.ToArray()) Disable(child.gameObject);
        }

        internal static void DisableComponent(MonoBehaviour m)
        {
            // Coroutines stop here even when only the script is disabled, unlike Unity, which
            // stops them only when the object is deactivated or the script destroyed.
            StopCoroutines(m);
            if (!m.onEnabled) return;
            m.onEnabled = false;
            Send(m, "OnDisable");
        }

        internal static void DestroyImmediate(Object obj) => DestroyNow(obj);

        // what a native SDK hands back on a later frame
        static readonly List<Action> later = new List<Action>();
        internal static void Later(Action a) => later.Add(a);

        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (obj != null) destroys.Add((obj, Time.now + t));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            if (obj is GameObject go)
            {
                foreach (var child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                foreach (var c in go.components.ToArray()) if (!(c is Transform)) DestroyNow(c);
                go.transform._parent?.children.Remove(go.transform);
                go.destroyed = go.transform.destroyed = true;
                objects.Remove(go);
            }
            else if (obj is Component c)
            {
                if (c is Transform) { DestroyNow(c.gameObject); return; }
                if (c is MonoBehaviour m)
                {
                    DisableComponent(m);
                    if (m.awoken) Send(m, "OnDestroy");
                }
                c.gameObject.components.Remove(c);
                if (c is MonoBehaviour) scripts.Remove((MonoBehaviour)c);
                c.destroyed = true;
            }
            else obj.destroyed = true;
        }

        static void DoLoad()
        {
            int index = pendingScene.Value;
            pendingScene = null;
            foreach (var go in objects.ToArray())
                if (!go.destroyed && !go.asset && !go.keep && go.transform._parent == null) DestroyNow(go);
            var scene = scenes[index];
            SceneManager.active = new Scene(index, scene.name);
            int first = objects.Count;
            buildDepth++;
            try { scene.build(); } finally { buildDepth--; }
            foreach (var go in objects.Skip(first).ToList()) if (go.transform._parent == null) Wake(go);
            SceneManager.RaiseLoaded();
        }

        internal static void RequestScene(int index)
        {
            if (!scenes.ContainsKey(index)) throw new ArgumentException($"Scene {index} is not in the build");
            pendingScene = index;
        }

        // ---------- coroutines ----------
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour m)
        {
            foreach (var c in coroutines) if (c.owner == (object)m) c.stopped = true;
        }

        static void Step(Coroutine c)
        {
            if (c.stopped || c.owner.destroyed) { coroutines.Remove(c); return; }
            bool more;
            try { more = c.routine.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); more = false; }
            if (!more || c.stopped) { coroutines.Remove(c); return; }
            // Any yielded value other than WaitForSeconds waits one frame, so a yielded Coroutine
            // is not waited for, unlike Unity.
            c.resumeAt = Time.now + Math.Max(c.routine.Current is WaitForSeconds w ? w.seconds : 0, eps * 2);
        }

        // ---------- messages, found by name like Unity's, private ones included ----------
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();

        static MethodInfo Find(Type type, string name, int args)
        {
            if (methods.TryGetValue((type, name, args), out var mi)) return mi;
            for (var t = type; t != null && mi == null; t = t.BaseType)
                mi = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == args);
            return methods[(type, name, args)] = mi;
        }

        internal static void Send(object target, string name, params object[] args)
        {
            var mi = Find(target.GetType(), name, args.Length);
            if (mi == null) return;
            try
            {
                var r = mi.Invoke(target, args);
                // Any message that returns an IEnumerator becomes a coroutine, Awake and Update
                // included, unlike Unity, which runs only some messages, such as Start, as
                // coroutines.
                if (r is IEnumerator e && target is MonoBehaviour m) m.StartCoroutine(e);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        static void SendAll(GameObject go, string name, object arg)
        {
            foreach (var c in go.components.ToArray()) if (c is MonoBehaviour m && m.awoken) Send(m, name, arg);
        }

        static void Guard(Action a)
        {
            try { a(); } catch (Exception e) { Debug.LogException(e); }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public int buildIndex { get; }
        public string name { get; }
        public Scene(int buildIndex, string name) { this.buildIndex = buildIndex; this.name = name; }
    }

    public static class SceneManager
    {
        internal static Scene active;
        public static event Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static void LoadScene(int sceneBuildIndex) => PlayerLoop.RequestScene(sceneBuildIndex);
        public static Scene GetActiveScene() => active;
        internal static void RaiseLoaded() => sceneLoaded?.Invoke(active, LoadSceneMode.Single);
        internal static void ClearEvents() => sceneLoaded = null;
    }
}
