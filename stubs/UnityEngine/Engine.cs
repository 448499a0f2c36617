// Stand-in for the Unity engine's player loop: the world of GameObjects, scenes built in code,
// prefabs, the frame (FixedUpdate and physics, Update, coroutines, Invokes, LateUpdate, OnGUI,
// gizmos, destroys), SendMessage, Instantiate and the lifecycle calls. The host and the tests drive
// it with AddScene, AddPrefab, Frame, Run and Reset.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        /// <summary>
        /// A constant here, so the fixed step can't be changed, unlike Unity's Time.fixedDeltaTime,
        /// which is settable and only defaults to 0.02.
        /// </summary>
        public const float FixedStep = 0.02f;

        static readonly List<GameObject> s_Objects = new List<GameObject>();
        static readonly Dictionary<string, GameObject> s_Prefabs = new Dictionary<string, GameObject>();
        static readonly List<string> s_SceneOrder = new List<string>();
        static readonly Dictionary<string, Action> s_Scenes = new Dictionary<string, Action>();
        static readonly List<Component> s_PendingAwake = new List<Component>();
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
        static readonly List<KeyValuePair<Object, float>> s_Destroys = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<string, MethodInfo[]> s_Methods = new Dictionary<string, MethodInfo[]>();
        static int s_Building;
        static float s_FixedAccum;
        static string s_AsyncLevel;
        static AsyncOperation s_AsyncOp;

        class InvokeEntry { public MonoBehaviour owner; public string method; public float time, repeat; }

        /// <summary>Raised once a frame before Update (the network pump hangs here).</summary>
        public static event Action Tick;
        /// <summary>Raised at the start of Reset.</summary>
        public static event Action Resetting;

        public static void AddScene(string name, Action build)
        {
            if (!s_Scenes.ContainsKey(name)) s_SceneOrder.Add(name);
            s_Scenes[name] = build;
        }

        /// <summary>Keeps the object as an inactive template, found by name, that survives loads.</summary>
        public static void AddPrefab(GameObject template)
        {
            template.SetActive(false);
            template.m_IsPrefab = true;
            Unregister(template);
            s_Prefabs[template.name] = template;
        }

        public static GameObject Prefab(string name)
        {
            GameObject go;
            return s_Prefabs.TryGetValue(name, out go) ? go : null;
        }

        internal static IEnumerable<GameObject> Objects() { return s_Objects.ToArray(); }
        internal static void Register(GameObject go) { s_Objects.Add(go); }
        static void Unregister(GameObject go)
        {
            s_Objects.Remove(go);
            foreach (Transform c in go.transform.m_Children) Unregister(c.m_GameObject);
        }

        // ---------------------------------------------------------------- lifecycle

        internal static void ComponentAdded(Component c)
        {
            if (s_Building > 0) { s_PendingAwake.Add(c); return; }
            if (c.m_GameObject.activeInHierarchy) Awaken(c);
        }

        static void Awaken(Component c)
        {
            if (c.m_Awoken || !c) return;
            c.m_Awoken = true;
            if (!(c is MonoBehaviour)) return;
            Call(c, "Awake");
            if (c && ((Behaviour)c).m_Enabled && c.m_GameObject.activeInHierarchy) Call(c, "OnEnable");
        }

        static void BeginBuild() { s_Building++; }
        static void EndBuild()
        {
            if (--s_Building > 0) return;
            while (s_PendingAwake.Count > 0)
            {
                Component[] pending = s_PendingAwake.ToArray();
                s_PendingAwake.Clear();
                foreach (Component c in pending) if (c && c.m_GameObject.activeInHierarchy) Awaken(c);
            }
        }

        internal static void ActivationChanged(GameObject go, bool wasActive)
        {
            bool now = go.activeInHierarchy;
            if (now == wasActive) return;
            List<GameObject> all = new List<GameObject>();
            Subtree(go, all);
            foreach (GameObject g in all)
            {
                if (!g.activeInHierarchy && now) continue;
                foreach (Component c in g.m_Components.ToArray())
                {
                    if (!(c is MonoBehaviour) || !c) continue;
                    if (now)
                    {
                        if (s_Building > 0 && !c.m_Awoken) { if (!s_PendingAwake.Contains(c)) s_PendingAwake.Add(c); }
                        else if (!c.m_Awoken) Awaken(c);
                        else if (((Behaviour)c).m_Enabled) Call(c, "OnEnable");
                    }
                    else if (c.m_Awoken && ((Behaviour)c).m_Enabled) Call(c, "OnDisable");
                }
                if (!now) StopCoroutinesOf(g);
            }
        }

        static void Subtree(GameObject go, List<GameObject> all)
        {
            all.Add(go);
            foreach (Transform c in go.transform.m_Children.ToArray()) if (c.m_GameObject.m_ActiveSelf) Subtree(c.m_GameObject, all);
        }

        // ---------------------------------------------------------------- method calls

        static MethodInfo[] Methods(Type type, string name)
        {
            string key = type.FullName + "::" + name;
            MethodInfo[] found;
            if (s_Methods.TryGetValue(key, out found)) return found;
            List<MethodInfo> list = new List<MethodInfo>();
            for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && !m.IsGenericMethod && list.TrueForAll(o => o.GetBaseDefinition() != m.GetBaseDefinition())) list.Add(m);
            found = list.ToArray();
            s_Methods[key] = found;
            return found;
        }

        internal static bool Call(object target, string name)
        {
            foreach (MethodInfo m in Methods(target.GetType(), name))
                if (m.GetParameters().Length == 0) { Invoke(target, m, null); return true; }
            return false;
        }

        /// <summary>Invokes a method as the engine does: an exception is logged and play goes on.</summary>
        public static object Invoke(object target, MethodInfo m, object[] args)
        {
            try
            {
                object r = m.Invoke(target, args);
                if (r is IEnumerator && target is MonoBehaviour && m.ReturnType == typeof(IEnumerator))
                    StartCoroutine((MonoBehaviour)target, (IEnumerator)r);
                return r;
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        static bool Takes(ParameterInfo p, object value)
        {
            if (value == null) return !p.ParameterType.IsValueType;
            return p.ParameterType.IsInstanceOfType(value);
        }

        internal static void SendMessage(GameObject go, string name, object value, bool hasValue, SendMessageOptions options)
        {
            bool received = false;
            if (go.activeInHierarchy) foreach (Component c in go.m_Components.ToArray())
            {
                if (!(c is MonoBehaviour) || !c) continue;
                foreach (MethodInfo m in Methods(c.GetType(), name))
                {
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length == 0) { Invoke(c, m, null); received = true; break; }
                    if (ps.Length == 1 && hasValue && Takes(ps[0], value)) { Invoke(c, m, new[] { value }); received = true; break; }
                }
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + name + " has no receiver!");
        }

        /// <summary>A message to every active GameObject: no value, one value, or the array as the value.</summary>
        public static void Broadcast(string method, params object[] args)
        {
            foreach (GameObject go in Objects())
            {
                if (!go.activeInHierarchy) continue;
                if (args == null || args.Length == 0) SendMessage(go, method, null, false, SendMessageOptions.DontRequireReceiver);
                else SendMessage(go, method, args.Length == 1 ? args[0] : args, true, SendMessageOptions.DontRequireReceiver);
            }
        }

        // ---------------------------------------------------------------- coroutines and invokes

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine co = new Coroutine { m_Owner = owner, m_Routine = routine };
            Step(co);
            if (!co.m_Done) s_Coroutines.Add(co);
            return co;
        }

        static void Step(Coroutine co)
        {
            IEnumerator r = co.m_Routine;
            bool more;
            try { more = r.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); more = false; }
            if (!more) { co.m_Done = true; return; }
            co.m_Waiting = r.Current;
            WaitForSeconds w = r.Current as WaitForSeconds;
            if (w != null) co.m_WakeTime = Time.time + w.m_Seconds;
        }

        static bool Waiting(Coroutine co)
        {
            object w = co.m_Waiting;
            if (w is WaitForSeconds) return Time.time < co.m_WakeTime;
            if (w is CustomYieldInstruction) return ((CustomYieldInstruction)w).keepWaiting;
            if (w is AsyncOperation) return !((AsyncOperation)w).isDone;
            if (w is Coroutine) return !((Coroutine)w).m_Done;
            // Any other yielded value, null included, resumes at the next RunCoroutines pass. A
            // coroutine started during Update that yields null therefore steps again later in that
            // same frame, where Unity would resume it a frame later. WaitForFixedUpdate and
            // WaitForEndOfFrame get no special timing either.
            return false;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine co in s_Coroutines) if (co.m_Owner == (object)owner) co.m_Done = true;
        }

        static void StopCoroutinesOf(GameObject go)
        {
            foreach (Coroutine co in s_Coroutines) if (co.m_Owner.m_GameObject == go) co.m_Done = true;
        }

        static void RunCoroutines()
        {
            foreach (Coroutine co in s_Coroutines.ToArray())
            {
                if (co.m_Done) continue;
                if (!co.m_Owner || !co.m_Owner.m_GameObject.activeInHierarchy) { co.m_Done = true; continue; }
                if (!Waiting(co)) Step(co);
            }
            s_Coroutines.RemoveAll(c => c.m_Done);
        }

        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat)
        {
            s_Invokes.Add(new InvokeEntry { owner = owner, method = method, time = Time.time + time, repeat = repeat });
        }

        internal static void CancelInvoke(MonoBehaviour owner, string method)
        {
            s_Invokes.RemoveAll(i => i.owner == (object)owner && (method == null || i.method == method));
        }

        static void RunInvokes()
        {
            foreach (InvokeEntry e in s_Invokes.ToArray())
            {
                if (!s_Invokes.Contains(e)) continue;
                if (!e.owner) { s_Invokes.Remove(e); continue; }
                if (e.time > Time.time || !e.owner.m_GameObject.activeInHierarchy) continue;
                if (e.repeat > 0) e.time += e.repeat; else s_Invokes.Remove(e);
                if (!Call(e.owner, e.method)) Debug.LogError("Trying to Invoke method: " + e.owner.GetType().Name + "." + e.method + " couldn't be called.");
            }
        }

        // ---------------------------------------------------------------- destroy and instantiate

        internal static void ScheduleDestroy(Object obj, float t) { s_Destroys.Add(new KeyValuePair<Object, float>(obj, Time.time + t)); }

        internal static void DestroyNow(Object obj)
        {
            if (!obj) return;
            GameObject go = obj as GameObject;
            if (go != null)
            {
                foreach (Transform child in go.transform.m_Children.ToArray()) DestroyNow(child.m_GameObject);
                bool active = go.activeInHierarchy;
                foreach (Component c in go.m_Components.ToArray()) DestroyComponent(c, active);
                go.m_Destroyed = true;
                StopCoroutinesOf(go);
                if (go.transform.m_Parent != null) go.transform.m_Parent.m_Children.Remove(go.transform);
                s_Objects.Remove(go);
                return;
            }
            Component comp = (Component)obj;
            if (comp is Transform) { DestroyNow(comp.m_GameObject); return; }
            DestroyComponent(comp, comp.m_GameObject.activeInHierarchy);
            comp.m_GameObject.m_Components.Remove(comp);
        }

        static void DestroyComponent(Component c, bool active)
        {
            if (!c) return;
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null && c.m_Awoken)
            {
                if (active && mb.m_Enabled) Call(c, "OnDisable");
                Call(c, "OnDestroy");
            }
            c.m_Destroyed = true;
        }

        internal static Object CloneObject(Object original, Vector3? pos, Quaternion? rot, Action<GameObject> beforeAwake)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            Component comp = original as Component;
            GameObject src = comp != null ? comp.m_GameObject : (GameObject)original;
            GameObject clone = CloneHierarchy(src, pos, rot, beforeAwake);
            if (comp == null) return clone;
            return clone.m_Components[src.m_Components.IndexOf(comp)];
        }

        /// <summary>Clones a GameObject and its children; beforeAwake runs on the clone before any Awake.</summary>
        public static GameObject Clone(GameObject original, Vector3 position, Quaternion rotation, Action<GameObject> beforeAwake)
        {
            return CloneHierarchy(original, position, rotation, beforeAwake);
        }

        static GameObject CloneHierarchy(GameObject src, Vector3? pos, Quaternion? rot, Action<GameObject> beforeAwake)
        {
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            List<Component> sources = new List<Component>();
            BeginBuild();
            try
            {
                GameObject root = CloneGo(src, null, map, sources);
                root.name = src.name + "(Clone)";
                // Prefab templates are kept inactive, so the clone's root is always made active.
                // In Unity, a prefab whose root was saved inactive would instantiate inactive.
                if (src.m_IsPrefab) root.m_ActiveSelf = true;
                foreach (Component s in sources) CopyFields(s, (Component)map[s], map);
                if (pos.HasValue) root.transform.position = pos.Value;
                if (rot.HasValue) root.transform.rotation = rot.Value;
                if (beforeAwake != null) beforeAwake(root);
                return root;
            }
            finally { EndBuild(); }
        }

        static GameObject CloneGo(GameObject src, Transform parent, Dictionary<Object, Object> map, List<Component> sources)
        {
            GameObject go = new GameObject(src.name);
            go.tag = src.tag;
            go.m_ActiveSelf = src.m_ActiveSelf;
            map[src] = go;
            map[src.transform] = go.transform;
            go.transform.m_LocalPosition = src.transform.m_LocalPosition;
            go.transform.m_LocalRotation = src.transform.m_LocalRotation;
            go.transform.m_LocalScale = src.transform.m_LocalScale;
            if (parent != null) { go.transform.m_Parent = parent; parent.m_Children.Add(go.transform); }
            foreach (Component c in src.m_Components)
            {
                if (c is Transform || !c) continue;
                Component n = (Component)Activator.CreateInstance(c.GetType(), true);
                n.m_GameObject = go;
                go.m_Components.Add(n);
                map[c] = n;
                sources.Add(c);
                if (n is Behaviour) ((Behaviour)n).m_Enabled = ((Behaviour)c).m_Enabled;
                s_PendingAwake.Add(n);
            }
            foreach (Transform child in src.transform.m_Children) CloneGo(child.m_GameObject, go.transform, map, sources);
            return go;
        }

        static readonly Assembly s_Stubs = typeof(Engine).Assembly;

        // Scripts keep their public and [SerializeField] fields; engine parts keep all but [NonSerialized].
        static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            for (Type t = src.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsInitOnly) continue;
                    if (t.Assembly != s_Stubs && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    f.SetValue(dst, Remap(f.GetValue(src), map));
                }
            }
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            Object o = value as Object;
            if (!ReferenceEquals(o, null)) { Object m; return map.TryGetValue(o, out m) ? m : o; }
            Array arr = value as Array;
            if (arr != null && !arr.GetType().GetElementType().IsValueType)
            {
                Array copy = Array.CreateInstance(arr.GetType().GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++) copy.SetValue(Remap(arr.GetValue(i), map), i);
                return copy;
            }
            IList list = value as IList;
            if (list != null && value.GetType().IsGenericType)
            {
                IList copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list) copy.Add(Remap(item, map));
                return copy;
            }
            // Any other reference goes back unchanged, so the clone shares it with the original.
            // That includes arrays of value types, plain class instances and dictionaries. Unity
            // copies arrays and [Serializable] class instances when instantiating, and leaves
            // fields of types it can't serialize at their constructor values.
            return value;
        }

        // ---------------------------------------------------------------- scenes

        internal static string s_LoadedLevelName = string.Empty;
        internal static int s_LoadedLevel = -1;

        internal static void LoadLevel(string name)
        {
            Action build;
            if (!s_Scenes.TryGetValue(name, out build))
            {
                Debug.LogError("Level '" + name + "' couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            foreach (GameObject go in Objects())
                if (go.transform.m_Parent == null && !go.m_Kept && !go.m_Destroyed) DestroyNow(go);
            BeginBuild();
            try { build(); }
            finally
            {
                s_LoadedLevelName = name;
                s_LoadedLevel = s_SceneOrder.IndexOf(name);
                EndBuild();
            }
            Broadcast("OnLevelWasLoaded", s_LoadedLevel);
        }

        internal static AsyncOperation LoadLevelAsync(string name)
        {
            // Only the latest request is kept, so if this is called twice before the next Frame,
            // the first AsyncOperation never completes. The level then loads all at once at the
            // start of that Frame, not in the background over several frames as in Unity.
            s_AsyncLevel = name;
            s_AsyncOp = new AsyncOperation();
            return s_AsyncOp;
        }

        // ---------------------------------------------------------------- the frame

        static void CallAll(string method, bool started)
        {
            foreach (GameObject go in Objects())
            {
                if (!go.activeInHierarchy) continue;
                foreach (Component c in go.m_Components.ToArray())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb == null || !mb || !mb.m_Enabled || !mb.m_Awoken || (started && !mb.m_Started) || !go.activeInHierarchy) continue;
                    Call(mb, method);
                }
            }
        }

        static void StartPending()
        {
            foreach (GameObject go in Objects())
            {
                if (!go.activeInHierarchy) continue;
                foreach (Component c in go.m_Components.ToArray())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb == null || !mb || !mb.m_Enabled || !mb.m_Awoken || mb.m_Started || !go.activeInHierarchy) continue;
                    mb.m_Started = true;
                    Call(mb, "Start");
                }
            }
        }

        public static void Frame(float dt)
        {
            if (s_AsyncLevel != null)
            {
                string level = s_AsyncLevel;
                AsyncOperation op = s_AsyncOp;
                s_AsyncLevel = null;
                LoadLevel(level);
                op.m_Done = true;
            }
            Time.s_DeltaTime = dt * Time.timeScale;
            Time.s_Time += Time.s_DeltaTime;
            Time.s_FrameCount++;
            StartPending();
            s_FixedAccum += Time.s_DeltaTime;
            float frameDelta = Time.s_DeltaTime;
            // Nothing caps the number of fixed steps, so a long frame runs every step it owes. For
            // example, a dt of 1 runs 50 FixedUpdate and physics steps. Unity instead limits a
            // frame's catch-up with Time.maximumDeltaTime.
            while (s_FixedAccum >= FixedStep)
            {
                s_FixedAccum -= FixedStep;
                Time.s_DeltaTime = FixedStep;
                CallAll("FixedUpdate", true);
                Physics.Step(FixedStep);
            }
            Time.s_DeltaTime = frameDelta;
            if (Tick != null) Tick();
            StartPending();
            CallAll("Update", true);
            RunCoroutines();
            RunInvokes();
            CallAll("LateUpdate", true);
            GUI.BeginPass();
            // OnGUI runs once per frame here, while Unity calls it several times per frame, once
            // for each layout, repaint and input event.
            CallAll("OnGUI", true);
            GUI.EndPass();
            if (Application.isEditor)
            {
                Gizmos.Drawn.Clear();
                foreach (GameObject go in Objects())
                    if (go.activeInHierarchy) foreach (Component c in go.m_Components.ToArray()) if (c is MonoBehaviour) { Gizmos.color = Color.white; Call(c, "OnDrawGizmos"); }
            }
            Input.EndFrame();
            foreach (KeyValuePair<Object, float> d in s_Destroys.ToArray())
                if (d.Value <= Time.s_Time) { s_Destroys.Remove(d); DestroyNow(d.Key); }
        }

        /// <summary>Runs frames in real time for that many seconds.</summary>
        public static void Run(float seconds)
        {
            Stopwatch sw = Stopwatch.StartNew();
            double last = 0;
            while (sw.Elapsed.TotalSeconds < seconds)
            {
                System.Threading.Thread.Sleep(15);
                double now = sw.Elapsed.TotalSeconds;
                Frame((float)(now - last));
                last = now;
            }
        }

        /// <summary>A fresh, empty world: no objects, scenes or prefabs, time at zero, default settings.</summary>
        public static void Reset()
        {
            if (Resetting != null) Resetting();
            foreach (GameObject go in s_Objects)
            {
                go.m_Destroyed = true;
                foreach (Component c in go.m_Components) c.m_Destroyed = true;
            }
            s_Objects.Clear();
            s_Prefabs.Clear();
            s_Scenes.Clear();
            s_SceneOrder.Clear();
            s_PendingAwake.Clear();
            s_Coroutines.Clear();
            s_Invokes.Clear();
            s_Destroys.Clear();
            s_Building = 0;
            s_FixedAccum = 0;
            s_AsyncLevel = null;
            s_LoadedLevelName = string.Empty;
            s_LoadedLevel = -1;
            Time.s_Time = 0;
            Time.s_DeltaTime = 0;
            Time.timeScale = 1;
            Application.Reset();
            Input.Reset();
            GUI.Reset();
            Physics.Reset();
            AudioSource.Played.Clear();
            Gizmos.Drawn.Clear();
        }
    }
}
