// Plain stand-in for the Unity engine: the frame loop (host API), messages by name, coroutines, destroy, copies, Time, Input, Debug.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>The frame loop, for the host only.</summary>
    public static class Engine
    {
        /// <summary>
        /// Every frame advances by this fixed step (Time.deltaTime is this times Time.timeScale),
        /// unlike Unity, where the frame time varies with the real frame rate.
        /// </summary>
        public const float FrameStep = 1f / 30f;
        /// <summary>While false, Tap, Drag and PressBack do nothing.</summary>
        public static bool inputEnabled = true;

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Object> pendingDestroy = new List<Object>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static readonly Dictionary<Type, List<FieldInfo>> copiedFields = new Dictionary<Type, List<FieldInfo>>();
        internal static double time;
        internal static int frameCount;
        internal static bool inFrame, backDown;
        static bool backPending;
        static int delivering;
        static string pendingScene;

        /// <summary>Start, Update, coroutines, LateUpdate, end-of-frame coroutines, destroys, scene load, time.</summary>
        public static void RunFrame()
        {
            inFrame = true;
            backDown = backPending;
            backPending = false;
            try
            {
                foreach (Behaviour b in Behaviours())
                    if (!b.started && b.awoken && IsRunning(b)) { b.started = true; Send(b, "Start"); }
                foreach (Behaviour b in Behaviours()) if (b.started && IsRunning(b)) Send(b, "Update");
                ResumeCoroutines(false);
                foreach (Behaviour b in Behaviours()) if (b.started && IsRunning(b)) Send(b, "LateUpdate");
                ResumeCoroutines(true);
                CompleteDestroys();
                if (pendingScene != null)
                {
                    string scene = pendingScene;
                    pendingScene = null;
                    SceneManager.LoadNow(scene);
                }
                time += Time.deltaTime;
                frameCount++;
            }
            finally
            {
                inFrame = false;
                backDown = false;
            }
        }

        /// <summary>Runs frames for seconds of game time counted in frames, so a paused game still steps; afterFrame runs after each.</summary>
        public static void RunSeconds(float seconds, Action afterFrame = null)
        {
            int frames = (int)Math.Ceiling(seconds / FrameStep);
            for (int i = 0; i < frames; i++)
            {
                RunFrame();
                afterFrame?.Invoke();
            }
        }

        public static void ApplicationPause(bool pause)
        {
            foreach (Behaviour b in Behaviours()) if (b.awoken && IsRunning(b)) Send(b, "OnApplicationPause", pause);
        }

        /// <summary>Every IPointerClickHandler on go gets OnPointerClick. Returns whether one did.</summary>
        public static bool Tap(GameObject go, Vector2 position)
        {
            if (!inputEnabled || !go || !go.isLive || !go.activeInHierarchy) return false;
            var data = new PointerEventData { position = position, pointerEnter = go };
            // Only the handlers on go itself get the click; Unity's EventSystem instead passes a
            // click up to the nearest parent that has a click handler.
            return Deliver<IPointerClickHandler>(go, h => h.OnPointerClick(data));
        }

        /// <summary>OnBeginDrag (at go's position), OnDrag and OnEndDrag (at to, over the given object).</summary>
        public static bool Drag(GameObject go, GameObject over, Vector3 to)
        {
            if (!inputEnabled || !go || !go.isLive || !go.activeInHierarchy) return false;
            Vector3 from = go.transform.position;
            var start = new PointerEventData { position = from, pointerEnter = go };
            var moved = new PointerEventData { position = to, pointerEnter = over };
            bool delivered = Deliver<IBeginDragHandler>(go, h => h.OnBeginDrag(start));
            delivered |= Deliver<IDragHandler>(go, h => h.OnDrag(moved));
            delivered |= Deliver<IEndDragHandler>(go, h => h.OnEndDrag(moved));
            return delivered;
        }

        /// <summary>Input.GetKeyDown(KeyCode.Escape) is true during the next RunFrame.</summary>
        public static bool PressBack()
        {
            if (!inputEnabled) return false;
            backPending = true;
            return true;
        }

        /// <summary>For tests: drops every object (kept ones and assets too) without messages and clears all state.</summary>
        public static void Reset()
        {
            foreach (GameObject go in objects.ToArray()) MarkDestroyed(go);
            objects.Clear();
            foreach (Coroutine c in coroutines) c.done = true;
            coroutines.Clear();
            pendingDestroy.Clear();
            pendingScene = null;
            Resources.Clear();
            SceneManager.Clear();
            time = 0;
            frameCount = 0;
            Time.timeScale = 1f;
            inputEnabled = true;
            backPending = backDown = false;
            Input.multiTouchEnabled = true;
        }

        // ---- internals ----

        /// <summary>The frame a wait begins in; host calls count as before the next frame.</summary>
        internal static int Stamp { get { return inFrame ? frameCount : frameCount - 1; } }

        /// <summary>The game time a wait begins at; host calls count as the end of the previous frame.</summary>
        internal static double StampTime { get { return inFrame ? time : time - Time.deltaTime; } }

        static bool IsRunning(Behaviour b)
        {
            return !b.destroyed && b.gameObject.isLive && b.isActiveAndEnabled;
        }

        static List<Behaviour> Behaviours()
        {
            var list = new List<Behaviour>();
            foreach (GameObject go in objects.ToArray())
                foreach (Component c in go.components)
                    if (c is Behaviour b) list.Add(b);
            return list;
        }

        static bool Deliver<T>(GameObject go, Action<T> call)
        {
            bool delivered = false;
            delivering++;
            try
            {
                foreach (T h in go.GetComponents<T>())
                {
                    if (h is Behaviour b && !b.isActiveAndEnabled) continue;
                    delivered = true;
                    try { call(h); } catch (Exception e) { LogException(e); }
                }
            }
            finally { delivering--; }
            if (delivering == 0 && !inFrame && pendingScene != null)
            {
                string scene = pendingScene;
                pendingScene = null;
                SceneManager.LoadNow(scene);
            }
            return delivered;
        }

        /// <summary>Inside a frame (or an input delivery) the load waits for its end; else it happens now.</summary>
        internal static void RequestLoad(string scene)
        {
            // Outside a frame and outside input delivery the scene loads at once, before this
            // returns, unlike Unity, where SceneManager.LoadScene always completes in a later
            // frame.
            if (inFrame || delivering > 0) pendingScene = scene;
            else SceneManager.LoadNow(scene);
        }

        internal static void LogException(Exception e)
        {
            if (e is TargetInvocationException t && t.InnerException != null) e = t.InnerException;
            Console.Out.WriteLine(e.ToString());
        }

        /// <summary>The most-derived declaration of a method by name with that many parameters (cached).</summary>
        internal static MethodInfo FindMethod(Type type, string name, int parameters = 0)
        {
            if (methods.TryGetValue((type, name), out MethodInfo found)) return found;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && found == null; t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(flags))
                    if (m.Name == name && m.GetParameters().Length == parameters) { found = m; break; }
            methods[(type, name)] = found;
            return found;
        }

        /// <summary>Sends a message by name; exceptions are logged, as the engine does.</summary>
        internal static void Send(Behaviour b, string message, object arg = null)
        {
            MethodInfo m = FindMethod(b.GetType(), message, arg == null ? 0 : 1);
            if (m == null) return;
            try { m.Invoke(b, arg == null ? null : new[] { arg }); }
            catch (Exception e) { LogException(e); }
        }

        /// <summary>Awake, then OnEnable if enabled.</summary>
        internal static void Wake(Behaviour b)
        {
            b.awoken = true;
            Send(b, "Awake");
            if (b.enabled && !b.onEnabled && IsRunning(b)) { b.onEnabled = true; Send(b, "OnEnable"); }
        }

        /// <summary>go has just become active in the hierarchy.</summary>
        internal static void Activate(GameObject go)
        {
            if (!go.activeSelf || !go.isLive) return;
            foreach (Component c in go.components.ToArray())
            {
                if (!go.activeInHierarchy) return;
                if (!(c is Behaviour b) || b.destroyed) continue;
                if (!b.awoken) Wake(b);
                else if (b.enabled && !b.onEnabled) { b.onEnabled = true; Send(b, "OnEnable"); }
            }
            foreach (Transform t in go.transform.children.ToArray()) Activate(t.gameObject);
        }

        /// <summary>go is about to become inactive in the hierarchy: OnDisable, coroutines stop.</summary>
        internal static void Deactivate(GameObject go)
        {
            if (!go.activeSelf) return;
            foreach (Component c in go.components.ToArray())
            {
                if (!(c is Behaviour b)) continue;
                if (b.onEnabled) { b.onEnabled = false; Send(b, "OnDisable"); }
                StopAll(b);
            }
            foreach (Transform t in go.transform.children.ToArray()) Deactivate(t.gameObject);
        }

        static void StopAll(Behaviour b)
        {
            foreach (Coroutine co in coroutines) if (ReferenceEquals(co.owner, b)) co.done = true;
        }

        internal static void QueueDestroy(Object obj)
        {
            if (!pendingDestroy.Contains(obj)) pendingDestroy.Add(obj);
        }

        internal static void CompleteDestroys()
        {
            while (pendingDestroy.Count > 0)
            {
                Object o = pendingDestroy[0];
                pendingDestroy.RemoveAt(0);
                DestroyNow(o);
            }
        }

        /// <summary>OnDisable/OnDestroy now, then the object (and a GameObject's subtree) is gone.</summary>
        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                var all = new List<GameObject>();
                CollectTree(go, all);
                foreach (GameObject g in all)
                    foreach (Component c in g.components.ToArray())
                        if (c is Behaviour b) SendDestroy(b);
                Transform parent = go.transform.parentTransform;
                if (!ReferenceEquals(parent, null)) parent.children.Remove(go.transform);
                go.transform.parentTransform = null;
                MarkDestroyed(go);
            }
            else if (obj is Transform t)
            {
                Debug.LogError("Can't destroy Transform component of '" + t.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead.");
            }
            else if (obj is Component c)
            {
                if (c is Behaviour b) SendDestroy(b);
                c.gameObject.components.Remove(c);
                c.destroyed = true;
            }
            else obj.destroyed = true;
        }

        static void SendDestroy(Behaviour b)
        {
            if (b.onEnabled) { b.onEnabled = false; Send(b, "OnDisable"); }
            if (b.awoken && b.gameObject.isLive) Send(b, "OnDestroy");
            StopAll(b);
        }

        static void CollectTree(GameObject go, List<GameObject> all)
        {
            all.Add(go);
            foreach (Transform t in go.transform.children) CollectTree(t.gameObject, all);
        }

        internal static void MarkDestroyed(GameObject go)
        {
            var all = new List<GameObject>();
            CollectTree(go, all);
            foreach (GameObject g in all)
            {
                foreach (Component c in g.components) { c.destroyed = true; if (c is Behaviour b) StopAll(b); }
                g.destroyed = true;
                objects.Remove(g);
            }
        }

        /// <summary>Makes a GameObject and its subtree assets: out of the scene, no messages.</summary>
        internal static void MakeAsset(GameObject go)
        {
            var all = new List<GameObject>();
            CollectTree(go, all);
            foreach (GameObject g in all) { g.isAsset = true; objects.Remove(g); }
        }

        /// <summary>Deep copy of a hierarchy into the scene, with references inside it remapped; Awake runs if active.</summary>
        internal static GameObject CopyHierarchy(GameObject src, out Dictionary<Object, Object> map)
        {
            map = new Dictionary<Object, Object>();
            var created = new List<GameObject>();
            GameObject copy = CopyTree(src, null, map, created);
            copy.name = src.name + "(Clone)";
            foreach (Object o in map.Values)
                if (o is Component c && !(c is Transform)) Remap(c, map);
            foreach (GameObject g in created) { g.isAsset = false; objects.Add(g); }
            Activate(copy);
            return copy;
        }

        static GameObject CopyTree(GameObject src, Transform parent, Dictionary<Object, Object> map, List<GameObject> created)
        {
            var go = new GameObject(src.name, false) { tag = src.tag, activeSelfFlag = src.activeSelfFlag };
            if (src.transform is RectTransform) go.transform.ReplaceWithRect();
            go.transform.CopyValuesFrom(src.transform);
            go.transform.parentTransform = parent;
            parent?.children.Add(go.transform);
            map[src] = go;
            map[src.transform] = go.transform;
            created.Add(go);
            foreach (Component c in src.components)
            {
                if (c is Transform) continue;
                // Every field is copied as it stands, private and non-serialized ones too; Unity's
                // Instantiate copies only serialized fields and leaves the others at their
                // defaults.
                var clone = (Component)c.MemberwiseCopy();
                clone.gameObject = go;
                clone.OnCloned();
                go.components.Add(clone);
                map[c] = clone;
            }
            foreach (Transform child in src.transform.children) CopyTree(child.gameObject, go.transform, map, created);
            return go;
        }

        /// <summary>Fields of game (non-engine) types: Objects inside the copy are remapped; arrays and lists are copied.</summary>
        static void Remap(Component c, Dictionary<Object, Object> map)
        {
            // Only fields that hold an Object directly, or hold a one-dimensional array or a
            // List<> of Objects, are remapped; a reference inside any other nested object still
            // points at the source hierarchy, whereas Unity's Instantiate also remaps references
            // inside serializable nested classes.
            foreach (FieldInfo f in CopiedFields(c.GetType()))
            {
                object v = f.GetValue(c);
                if (v is Object o)
                {
                    if (map.TryGetValue(o, out Object m)) f.SetValue(c, m);
                }
                else if (v is Array arr && arr.Rank == 1)
                {
                    var copy = (Array)arr.Clone();
                    for (int i = 0; i < copy.Length; i++)
                        if (copy.GetValue(i) is Object e && map.TryGetValue(e, out Object m)) copy.SetValue(m, i);
                    f.SetValue(c, copy);
                }
                else if (v != null && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>))
                {
                    var list = (IList)Activator.CreateInstance(v.GetType(), v);
                    for (int i = 0; i < list.Count; i++)
                        if (list[i] is Object e && map.TryGetValue(e, out Object m)) list[i] = m;
                    f.SetValue(c, list);
                }
            }
        }

        static List<FieldInfo> CopiedFields(Type type)
        {
            if (copiedFields.TryGetValue(type, out List<FieldInfo> list)) return list;
            list = new List<FieldInfo>();
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                if (t.Namespace == null || !t.Namespace.StartsWith("UnityEngine", StringComparison.Ordinal))
                    list.AddRange(t.GetFields(flags));
            copiedFields[type] = list;
            return list;
        }

        internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) return null;
            if (owner.destroyed || !owner.gameObject.isLive || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(owner, routine, methodName);
            coroutines.Add(co);
            co.Step();
            return co;
        }

        static void ResumeCoroutines(bool endOfFrame)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.done) continue;
                if (!IsAlive(c.owner)) { c.done = true; continue; }
                if (c.Ready(endOfFrame)) c.Step();
            }
            coroutines.RemoveAll(c => c.done);
        }

        static bool IsAlive(MonoBehaviour b) { return !b.destroyed && b.gameObject.isLive && b.gameObject.activeInHierarchy; }
    }

    /// <summary>A running coroutine: a stack of enumerators (a yielded IEnumerator runs nested) and what it waits for.</summary>
    public sealed class Coroutine
    {
        enum Wait { None, Frame, Seconds, EndOfFrame, Routine }

        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator root;
        internal readonly string methodName;
        internal bool done;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        Wait wait;
        double resumeAt;
        int stamp;
        Coroutine waitFor;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            this.owner = owner;
            root = routine;
            this.methodName = methodName;
            stack.Push(routine);
        }

        internal void Stop() { done = true; }

        internal bool Ready(bool endOfFrame)
        {
            if (endOfFrame) return wait == Wait.EndOfFrame;
            switch (wait)
            {
                case Wait.Frame: return stamp < Engine.frameCount;
                case Wait.Seconds: return stamp < Engine.frameCount && Engine.time >= resumeAt - 1e-6;
                case Wait.Routine: return waitFor.done;
                default: return false;
            }
        }

        /// <summary>Runs to the next yield (or the end).</summary>
        internal void Step()
        {
            wait = Wait.None;
            while (!done)
            {
                IEnumerator e = stack.Peek();
                bool more;
                try { more = e.MoveNext(); }
                catch (Exception ex) { Engine.LogException(ex); done = true; return; }
                if (done) return;
                if (!more)
                {
                    stack.Pop();
                    if (stack.Count == 0) { done = true; return; }
                    continue;
                }
                object y = e.Current;
                stamp = Engine.Stamp;
                if (y is WaitForSeconds w) { wait = Wait.Seconds; resumeAt = Engine.StampTime + w.seconds; return; }
                if (y is WaitForEndOfFrame) { wait = Wait.EndOfFrame; return; }
                if (y is Coroutine c)
                {
                    if (c.done) continue;
                    wait = Wait.Routine;
                    waitFor = c;
                    return;
                }
                if (y is IEnumerator nested) { stack.Push(nested); continue; }
                wait = Wait.Frame;
                return;
            }
        }
    }

    /// <summary>Waits this many seconds of scaled game time (frozen while Time.timeScale is 0).</summary>
    public sealed class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>Waits until after LateUpdate of the current frame.</summary>
    public sealed class WaitForEndOfFrame { }

    public static class Time
    {
        public static float timeScale { get; set; } = 1f;
        public static float deltaTime { get { return Engine.FrameStep * timeScale; } }
        /// <summary>Scaled game time at the start of this frame.</summary>
        public static float time { get { return (float)Engine.time; } }
    }

    /// <summary>
    /// Escape is the only key in this stub; Unity's KeyCode has one member for each key.
    /// </summary>
    public enum KeyCode { Escape = 27 }

    /// <summary>
    /// GetKeyDown reads true only for Escape and only during the frame after Engine.PressBack,
    /// while every other key reads false; Unity's Input reads the device's real keys.
    /// </summary>
    public static class Input
    {
        public static bool multiTouchEnabled { get; set; } = true;
        /// <summary>Escape is down during the frame after Engine.PressBack().</summary>
        public static bool GetKeyDown(KeyCode key) { return key == KeyCode.Escape && Engine.backDown; }
    }

    /// <summary>Prints to Console.Out.</summary>
    public static class Debug
    {
        /// <summary>
        /// The message goes to Console.Out rather than to Unity's console and log file.
        /// </summary>
        public static void LogError(object message) { Console.Out.WriteLine(message); }
    }
}
