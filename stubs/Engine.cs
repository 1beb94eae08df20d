// Stand-in for the Unity engine's player loop: the objects of the scene, the life cycle that Unity
// gives scripts (Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, coroutines, Invoke),
// Instantiate's copy, Destroy at the end of the frame and scene loads. The host drives it through
// StandIn.Host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(MonoBehaviour owner, string method, float at)> invokes = new List<(MonoBehaviour, string, float)>();
        static readonly List<(Object obj, float at)> destroys = new List<(Object, float)>();
        internal static int building;
        internal static int frame;
        internal static string pendingScene;
        static float fixedAccumulator;

        internal static void Reset()
        {
            foreach (GameObject g in objects.ToList()) DestroyNow(g, false);
            objects.Clear();
            coroutines.Clear();
            invokes.Clear();
            destroys.Clear();
            building = 0;
            frame = 0;
            errors.Clear();
            pendingScene = null;
            fixedAccumulator = 0f;
        }

        internal static void Register(GameObject g) => objects.Add(g);

        internal static IEnumerable<GameObject> SceneObjects() => objects.Where(g => g.InScene && g.activeInHierarchy).ToList();

        internal static IEnumerable<T> FindAll<T>() where T : Object
        {
            if (typeof(T) == typeof(GameObject)) return SceneObjects().Cast<T>();
            return SceneObjects().SelectMany(g => g.components.Where(c => !c.destroyed).OfType<T>()).ToList();
        }

        static IEnumerable<MonoBehaviour> Behaviours(bool onlyActive) =>
            objects.Where(g => g.InScene && (!onlyActive || g.activeInHierarchy))
                   .SelectMany(g => g.components.OfType<MonoBehaviour>().Where(b => !b.destroyed)).ToList();

        // ---------------- messages ----------------
        static readonly Dictionary<(Type, string), MethodInfo> methodCache = new Dictionary<(Type, string), MethodInfo>();

        internal static MethodInfo Method(Type type, string name)
        {
            if (methodCache.TryGetValue((type, name), out MethodInfo found)) return found;
            MethodInfo m = null;
            for (Type t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                     .Where(x => x.Name == name).OrderBy(x => x.GetParameters().Length).FirstOrDefault();
            return methodCache[(type, name)] = m;
        }

        internal static object Call(Component c, string name, params object[] args)
        {
            MethodInfo m = Method(c.GetType(), name);
            if (m == null) return null;
            ParameterInfo[] ps = m.GetParameters();
            object[] values = ps.Select((p, i) => i < args.Length ? args[i] : (p.HasDefaultValue ? p.DefaultValue : null)).ToArray();
            try
            {
                return m.Invoke(c, values);
            }
            catch (TargetInvocationException e)
            {
                Report(e.InnerException);
                return null;
            }
        }

        // As in Unity, an exception in a script is logged and the game goes on.
        internal static readonly List<Exception> errors = new List<Exception>();
        static void Report(Exception e)
        {
            errors.Add(e);
            Debug.LogError(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
        }

        // Runs a message; an IEnumerator Start becomes a coroutine, as in Unity.
        static void Message(MonoBehaviour b, string name)
        {
            object r = Call(b, name);
            if (r is IEnumerator e) StartCoroutine(b, e);
        }

        // ---------------- life cycle ----------------
        internal static void Added(Component c)
        {
            InitSerialized(c, 0);
            if (building > 0 || !(c is MonoBehaviour b) || !c.go.InScene || !c.go.activeInHierarchy) return;
            Awaken(b);
        }

        static void Awaken(MonoBehaviour b)
        {
            if (b.awoken || b.destroyed) return;
            b.awoken = true;
            Message(b, "Awake");
            if (b.enabled && !b.destroyed && b.go.activeInHierarchy) Message(b, "OnEnable");
        }

        // Wakes every behaviour of the scene's active objects that has not woken yet.
        internal static void WakeAll()
        {
            if (building > 0) return;
            foreach (MonoBehaviour b in Behaviours(true)) if (b.go.activeInHierarchy) Awaken(b);
        }

        internal static List<Behaviour> ActiveBehaviours(GameObject g) =>
            g.GetComponentsInChildren<Behaviour>(true).Where(b => b.isActiveAndEnabled).ToList();

        internal static void ActiveChanged(GameObject g, List<Behaviour> before)
        {
            if (!g.InScene) return;
            if (!g.activeInHierarchy)
            {
                foreach (MonoBehaviour b in before.OfType<MonoBehaviour>())
                {
                    StopCoroutines(b);
                    if (b.awoken) Message(b, "OnDisable");
                }
                return;
            }
            if (building > 0) return;
            foreach (MonoBehaviour b in g.GetComponentsInChildren<MonoBehaviour>(false))
            {
                if (!b.awoken) Awaken(b);
                else if (b.enabled && !before.Contains(b)) Message(b, "OnEnable");
            }
        }

        internal static void EnabledChanged(Behaviour b, bool was)
        {
            if (!(b is MonoBehaviour m) || !m.awoken || was == b.isActiveAndEnabled) return;
            Message(m, b.isActiveAndEnabled ? "OnEnable" : "OnDisable");
        }

        static void StartPending()
        {
            for (int pass = 0; pass < 10; pass++)
            {
                WakeAll();
                var pending = Behaviours(true).Where(b => b.awoken && !b.started && b.isActiveAndEnabled).ToList();
                if (pending.Count == 0) return;
                foreach (MonoBehaviour b in pending)
                {
                    if (b.destroyed || b.started || !b.isActiveAndEnabled) continue;
                    b.started = true;
                    Message(b, "Start");
                }
            }
        }

        static void Broadcast(string name)
        {
            foreach (MonoBehaviour b in Behaviours(true))
                if (!b.destroyed && b.started && b.isActiveAndEnabled) Message(b, name);
        }

        internal static void Step(float dt, Action contacts = null)
        {
            frame++;
            Input.NewFrame();
            Time.unscaledDeltaTime = dt;
            // Here realtimeSinceStartup advances only by each step's dt. In Unity it reads the
            // wall clock. So waits measured in real time here pass exactly as fast as the host
            // steps frames.
            Time.realtimeSinceStartup += dt;
            Time.deltaTime = dt * Time.timeScale;
            StartPending();

            // Nothing caps the frame time here. Unity clamps deltaTime to Time.maximumDeltaTime, a
            // third of a second by default, and that also bounds the fixed steps per frame. Here
            // one long step runs every FixedUpdate its time covers. For example, a 1 s step with a
            // fixedDeltaTime of 0.02 runs about 50 FixedUpdate and physics passes before the
            // frame's single Update.
            fixedAccumulator += Time.deltaTime;
            while (fixedAccumulator >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                float frameDelta = Time.deltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                Broadcast("FixedUpdate");
                Physics2D.Simulate(Time.fixedDeltaTime);
                RunCoroutines(c => c.waitingOn is WaitForFixedUpdate);
                Time.deltaTime = frameDelta;
            }

            contacts?.Invoke();
            Time.time += Time.deltaTime;
            Time.timeSinceLevelLoad += Time.deltaTime;
            Broadcast("Update");
            RunInvokes();
            RunCoroutines(c => !(c.waitingOn is WaitForEndOfFrame) && !(c.waitingOn is WaitForFixedUpdate));
            Broadcast("LateUpdate");
            RunCoroutines(c => c.waitingOn is WaitForEndOfFrame);
            EndOfFrame();
        }

        // ---------------- coroutines and Invoke ----------------
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine(owner, routine);
            if (!owner.go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                c.done = true;
                return c;
            }
            coroutines.Add(c);
            Advance(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine c in coroutines.Where(c => c.owner == (object)owner).ToList())
            {
                c.done = true;
                coroutines.Remove(c);
            }
        }

        static bool Ready(Coroutine c)
        {
            switch (c.waitingOn)
            {
                case WaitForSeconds _: return Time.time >= c.resumeAt;
                case Coroutine other: return other.done;
                default: return true;
            }
        }

        static void RunCoroutines(Func<Coroutine, bool> which)
        {
            foreach (Coroutine c in coroutines.ToList())
                if (!c.done && c.lastFrame < frame && which(c) && Ready(c)) Advance(c);
        }

        static void Advance(Coroutine c)
        {
            c.lastFrame = frame;
            while (c.stack.Count > 0)
            {
                if (c.owner.destroyed) { c.stack.Clear(); break; }
                IEnumerator top = c.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    c.done = true;
                    coroutines.Remove(c);
                    Report(e);
                    return;
                }
                if (!more) { c.stack.Pop(); continue; }
                object y = top.Current;
                if (y is IEnumerator nested && !(y is CustomYieldInstruction)) { c.stack.Push(nested); continue; }
                if (y is CustomYieldInstruction custom) { c.stack.Push(custom); c.waitingOn = null; return; }
                c.waitingOn = y;
                if (y is WaitForSeconds w) c.resumeAt = Time.time + w.seconds;
                return;
            }
            c.done = true;
            coroutines.Remove(c);
        }

        internal static void Invoke(MonoBehaviour owner, string method, float delay) => invokes.Add((owner, method, Time.time + delay));

        static void RunInvokes()
        {
            foreach (var i in invokes.ToList())
            {
                if (i.at > Time.time || !invokes.Contains(i)) continue;
                invokes.Remove(i);
                if (i.owner.destroyed) continue;
                Call(i.owner, i.method);
            }
        }

        // ---------------- destroying ----------------
        internal static void ScheduleDestroy(Object obj, float t)
        {
            destroys.Add((obj, Time.time + t));
        }

        static void EndOfFrame()
        {
            RunDestroys();
            if (pendingScene != null)
            {
                string scene = pendingScene;
                pendingScene = null;
                foreach (GameObject g in objects.Where(g => g.transform.parent == null && !g.keptAcrossScenes && !g.asset).ToList())
                    DestroyNow(g, true);
                SceneManagement.SceneManager.Activate(scene);
                // What the new scene destroyed while waking is gone before its first frame.
                RunDestroys();
            }
        }

        static void RunDestroys()
        {
            foreach (var d in destroys.ToList())
            {
                if (d.at > Time.time) continue;
                destroys.Remove(d);
                if (d.obj.destroyed) continue;
                if (d.obj is GameObject g) DestroyNow(g, true);
                else if (d.obj is Component c && !(c is Transform)) DestroyComponent(c, true);
                else d.obj.destroyed = true;
            }
        }

        static void DestroyComponent(Component c, bool messages)
        {
            if (messages && c is MonoBehaviour b && b.awoken && c.go.InScene)
            {
                if (b.isActiveAndEnabled) Message(b, "OnDisable");
                Message(b, "OnDestroy");
            }
            if (c is MonoBehaviour m) { StopCoroutines(m); invokes.RemoveAll(i => i.owner == (object)m); }
            c.destroyed = true;
            c.go.components.Remove(c);
        }

        static void DestroyNow(GameObject g, bool messages)
        {
            if (g.destroyed) return;
            foreach (Transform child in g.transform.children.ToList()) DestroyNow(child.gameObject, messages);
            foreach (Component c in g.components.ToList()) if (!(c is Transform)) DestroyComponent(c, messages);
            g.transform.parentTransform?.children.Remove(g.transform);
            g.transform.parentTransform = null;
            g.destroyed = true;
            g.transform.destroyed = true;
            objects.Remove(g);
        }

        // ---------------- Instantiate ----------------
        internal static Object Clone(Object original, Vector3? position, Quaternion? rotation, Transform parent, bool worldPositionStays)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            building++;
            GameObject copy;
            try
            {
                copy = CopyHierarchy(source, map);
                foreach (var pair in map.ToList())
                    if (pair.Key is Component from && !(from is Transform)) CopyFields(from, pair.Value, map);
                copy.name = source.name + "(Clone)";
                if (parent != null) copy.transform.SetParent(parent, worldPositionStays);
                if (position.HasValue) copy.transform.position = position.Value;
                if (rotation.HasValue) copy.transform.rotation = rotation.Value;
            }
            finally
            {
                building--;
            }
            if (copy.InScene && building == 0)
                foreach (MonoBehaviour b in copy.GetComponentsInChildren<MonoBehaviour>(false)) Awaken(b);
            return original is GameObject ? copy : (Object)map[original];
        }

        static GameObject CopyHierarchy(GameObject source, Dictionary<object, object> map)
        {
            var g = new GameObject(source.name) { tag = source.tag, layer = source.layer, active = source.active };
            if (source.transform is RectTransform rt)
            {
                ((RectTransform)g.AddComponent(typeof(RectTransform))).pivot = rt.pivot;
            }
            g.transform.localPosition = source.transform.localPosition;
            g.transform.localRotation = source.transform.localRotation;
            g.transform.localScale = source.transform.localScale;
            map[source] = g;
            map[source.transform] = g.transform;
            foreach (Component c in source.components)
            {
                if (c is Transform || c.destroyed) continue;
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                g.Attach(n);
                map[c] = n;
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject cc = CopyHierarchy(child.gameObject, map);
                cc.transform.parentTransform = g.transform;
                g.transform.children.Add(cc.transform);
            }
            return g;
        }

        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        // The fields that Unity serializes: public or [SerializeField], of a serializable type.
        internal static FieldInfo[] SerializedFields(Type type)
        {
            if (fieldCache.TryGetValue(type, out FieldInfo[] found)) return found;
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && Serializable(f.FieldType))
                        list.Add(f);
            return fieldCache[type] = list.ToArray();
        }

        static bool Serializable(Type t)
        {
            // IsValueType makes every struct count as serializable here. Unity serializes a custom
            // struct only when it is marked [Serializable]. So Instantiate copies, and
            // InitSerialized walks, struct fields that Unity would leave at their defaults.
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || t.IsValueType) return true;
            // Arrays and lists are judged only by their element type. So multidimensional arrays,
            // jagged arrays and lists of lists all pass here. Unity's serializer does not
            // serialize such nested containers.
            if (t.IsArray) return Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            // Unity serializes the project's own [Serializable] classes, not the framework's collections.
            return t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t) && !(t.Namespace ?? "").StartsWith("System");
        }

        // Unity's serializer leaves no serialized field null: strings read "", arrays and lists are
        // empty, and serializable classes are made.
        internal static void InitSerialized(object o, int depth)
        {
            if (depth > 7) return;
            foreach (FieldInfo f in SerializedFields(o.GetType()))
            {
                if (f.GetValue(o) != null || typeof(Object).IsAssignableFrom(f.FieldType)) continue;
                Type t = f.FieldType;
                if (t == typeof(string)) f.SetValue(o, "");
                else if (t.IsArray) f.SetValue(o, Array.CreateInstance(t.GetElementType(), 0));
                else if (!t.IsValueType)
                {
                    object n = Activator.CreateInstance(t, true);
                    if (!(n is IList)) InitSerialized(n, depth + 1);
                    f.SetValue(o, n);
                }
            }
        }

        static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            foreach (FieldInfo f in SerializedFields(from.GetType()))
                f.SetValue(to, CopyValue(f.GetValue(from), map));
        }

        static object CopyValue(object v, Dictionary<object, object> map)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out object mapped) ? mapped : o;
                case string _: return v;
                case Array a:
                    Array na = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map), i);
                    return na;
                case IList l when v.GetType().IsGenericType:
                    var nl = (IList)Activator.CreateInstance(v.GetType());
                    foreach (object e in l) nl.Add(CopyValue(e, map));
                    return nl;
            }
            Type t = v.GetType();
            if (t.IsValueType || !Serializable(t)) return v;
            object n = Activator.CreateInstance(t, true);
            CopyFields(v, n, map);
            return n;
        }
    }
}
