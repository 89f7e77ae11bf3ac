// Stand-in for the Unity player's loop, driven by the host (the start, or a test): a frame runs fixed steps,
// Start, Update, coroutines, Invoke, LateUpdate, OnGUI, then the end of frame (destroys, level loads).
// Lifecycle methods are private and found by name, as Unity does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Internal
{
    public static class Engine
    {
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
        private static readonly List<KeyValuePair<Object, float>> pendingDestroys = new List<KeyValuePair<Object, float>>();
        private static readonly List<KeyValuePair<string, AsyncOperation>> pendingLoads = new List<KeyValuePair<string, AsyncOperation>>();
        private static readonly Dictionary<string, MethodInfo[]> methodCache = new Dictionary<string, MethodInfo[]>();

        /// <summary>Scene builders by scene name; Application.LoadLevel builds the scene of that name.</summary>
        public static readonly Dictionary<string, Action> Scenes = new Dictionary<string, Action>();
        /// <summary>Scene names in build order (Application.loadedLevel).</summary>
        public static readonly List<string> SceneOrder = new List<string>();
        /// <summary>Where Debug.Log writes; nothing when null.</summary>
        public static TextWriter Log;
        /// <summary>Exceptions thrown by the game's methods that the loop caught and logged, as Unity does.</summary>
        public static readonly List<Exception> Exceptions = new List<Exception>();
        /// <summary>URLs the game opened with Application.OpenURL.</summary>
        public static readonly List<string> OpenedUrls = new List<string>();
        public static bool QuitRequested;
        /// <summary>Seconds of a frame (the loop is fixed-step, so a run repeats exactly).</summary>
        public const float FrameTime = 1f / 30f;

        internal static void Register(GameObject go) { Objects.Add(go); }

        /// <summary>Makes the object an asset (a prefab): it never wakes, is never found and outlives level loads;
        /// its clones are ordinary objects. Mark it before adding components.</summary>
        public static void MarkAsAsset(GameObject root) { root.m_IsAsset = true; }

        /// <summary>Runs one frame.</summary>
        public static void Frame()
        {
            Time.BeginFrame(FrameTime);
            Input.BeginFrame();
            Time.m_FixedAccumulator += Time.deltaTime;
            // The 1E-6 slack lets a rounded accumulator still count a full step; with timeScale 0
            // the accumulator never grows and no fixed step runs.
            while (Time.fixedDeltaTime > 0f && Time.m_FixedAccumulator >= Time.fixedDeltaTime - 1E-6f)
            {
                Time.m_FixedAccumulator -= Time.fixedDeltaTime;
                Time.m_InFixedStep = true;
                Time.m_FixedTime += Time.fixedDeltaTime;
                RunStarts();
                ForEachActive("FixedUpdate");
                Physics.Step(Time.fixedDeltaTime);
                ResumeCoroutines(typeof(WaitForFixedUpdate));
                Time.m_InFixedStep = false;
            }
            RunStarts();
            ForEachActive("Update");
            ResumeCoroutines(null);
            RunInvokes();
            ForEachActive("LateUpdate");
            GUI.BeginFrame();
            ForEachActive("OnGUI");
            GUI.EndFrame();
            ResumeCoroutines(typeof(WaitForEndOfFrame));
            ProcessDestroys();
            ProcessLoads();
            Input.EndFrame();
        }

        /// <summary>Runs frames for the given seconds of unscaled time.</summary>
        public static void Run(float seconds)
        {
            int frames = Mathf.Max(1, Mathf.RoundToInt(seconds / FrameTime));
            for (int i = 0; i < frames && !QuitRequested; i++) Frame();
        }

        /// <summary>Destroys every object and clears the loop, for a new run in the same process.</summary>
        public static void Reset()
        {
            foreach (GameObject go in Objects.ToArray()) if (go.transform.parent == null) DestroyNow(go);
            Objects.Clear(); Behaviours.Clear(); coroutines.Clear(); invokes.Clear();
            pendingDestroys.Clear(); pendingLoads.Clear(); Exceptions.Clear(); OpenedUrls.Clear();
            QuitRequested = false;
            Application.m_LoadedLevelName = string.Empty;
            Time.Reset();
            Physics.Reset();
            Input.Reset();
            Random.seed = 0;
        }

        private static void RunStarts()
        {
            foreach (MonoBehaviour b in Behaviours.ToArray())
            {
                if (b.m_Started || !b.isActiveAndEnabled) continue;
                b.m_Started = true;
                object result = Call(b, "Start", null);
                if (result is IEnumerator) StartCoroutine(b, (IEnumerator)result, "Start");
            }
        }

        /// <summary>A pass over the behaviours enabled when it begins: one enabled during the pass waits for the next
        /// (as Unity's behaviour lists take in new members only between passes); one disabled during it is skipped.</summary>
        private static void ForEachActive(string method)
        {
            foreach (MonoBehaviour b in Behaviours.Where(b => b.m_Started && b.isActiveAndEnabled).ToArray())
                if (b.isActiveAndEnabled) Call(b, method, null);
        }

        internal static void Reconcile(GameObject root)
        {
            if (root.m_Destroyed) return;
            foreach (GameObject go in root.SelfAndDescendants().ToArray())
                foreach (Component c in go.m_Components.ToArray())
                    UpdateState(c);
        }

        private static void UpdateState(Component c)
        {
            if (c.m_Destroyed) return;
            if (!c.m_Awoken && c.gameObject.activeInHierarchy)
            {
                c.m_Awoken = true;
                if (c is MonoBehaviour) Call(c, "Awake", null);
            }
            if (c.m_Destroyed) return;
            bool active = c.gameObject.activeInHierarchy;
            bool enable = active && (!(c is Behaviour) || ((Behaviour)c).m_Enabled);
            if (enable && !c.m_EnableCalled)
            {
                c.m_EnableCalled = true;
                if (c is MonoBehaviour) Call(c, "OnEnable", null);
            }
            else if (!enable && c.m_EnableCalled)
            {
                c.m_EnableCalled = false;
                if (c is MonoBehaviour)
                {
                    Call(c, "OnDisable", null);
                    if (!active) StopCoroutines((MonoBehaviour)c, co => true);
                }
            }
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            pendingDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        /// <summary>Destroys the objects together, as a level load does its scene: every OnDisable, then every
        /// OnDestroy, while the others still live.</summary>
        private static void DestroyNow(GameObject[] roots)
        {
            GameObject[] all = roots.SelectMany(r => r.SelfAndDescendants()).ToArray();
            foreach (GameObject g in all)
                foreach (Component c in g.m_Components.ToArray())
                    if (c.m_EnableCalled) { c.m_EnableCalled = false; if (c is MonoBehaviour) Call(c, "OnDisable", null); }
            foreach (GameObject g in all)
                foreach (Component c in g.m_Components.ToArray())
                    if (c.m_Awoken && c is MonoBehaviour && !c.m_Destroyed) { c.m_Awoken = false; Call(c, "OnDestroy", null); }
            foreach (GameObject go in roots)
                if (go.transform.parent != null) go.transform.AttachTo(null);
            foreach (GameObject g in all)
            {
                foreach (Component c in g.m_Components) Forget(c);
                g.m_Destroyed = true;
                Objects.Remove(g);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (Object.IsNull(obj)) return;
            GameObject go = obj as GameObject;
            Component component = obj as Component;
            if (go != null)
                DestroyNow(new[] { go });
            else if (component != null)
            {
                if (component is Transform) { Debug.LogError("Can't destroy Transform component."); return; }
                if (component.m_EnableCalled) { component.m_EnableCalled = false; if (component is MonoBehaviour) Call(component, "OnDisable", null); }
                if (component.m_Awoken && component is MonoBehaviour) Call(component, "OnDestroy", null);
                component.gameObject.m_Components.Remove(component);
                Forget(component);
            }
            else obj.m_Destroyed = true;
        }

        private static void Forget(Component c)
        {
            c.m_Destroyed = true;
            MonoBehaviour b = c as MonoBehaviour;
            if (b == null) return;
            Behaviours.Remove(b);
            StopCoroutines(b, co => true);
            CancelInvoke(b, null);
        }

        private static void ProcessDestroys()
        {
            foreach (KeyValuePair<Object, float> pair in pendingDestroys.ToArray())
            {
                if (pair.Value > Time.time + 1E-5f) continue;
                pendingDestroys.Remove(pair);
                DestroyNow(pair.Key);
            }
        }

        internal static AsyncOperation LoadLevel(string name, bool additive)
        {
            AsyncOperation op = new AsyncOperation();
            // A new single load replaces a single load still pending this frame, while additive
            // ones queue; all run at the end of the frame.
            if (!additive) pendingLoads.RemoveAll(p => p.Value.priority == -1);
            if (!additive) op.priority = -1;
            pendingLoads.Add(new KeyValuePair<string, AsyncOperation>(name, op));
            return op;
        }

        private static void ProcessLoads()
        {
            foreach (KeyValuePair<string, AsyncOperation> load in pendingLoads.ToArray())
            {
                pendingLoads.Remove(load);
                Action build;
                if (!Scenes.TryGetValue(load.Key, out build))
                {
                    Debug.LogError("Level '" + load.Key + "' (-1) couldn't be loaded because it has not been added to the build settings.");
                    continue;
                }
                bool single = load.Value.priority == -1;
                if (single)
                {
                    DestroyNow(Objects.Where(go => !go.m_Destroyed && go.transform.parent == null && !go.m_DontDestroyOnLoad && !go.m_IsAsset).ToArray());
                    // This also cancels delayed Destroy calls on objects that survive the load
                    // (DontDestroyOnLoad, assets), whereas Unity still destroys them when the
                    // delay ends.
                    pendingDestroys.Clear();
                    Application.m_LoadedLevelName = load.Key;
                    Time.m_LevelLoadTime = Time.time;
                }
                build();
                load.Value.m_IsDone = true;
                if (single)
                {
                    int index = SceneOrder.IndexOf(load.Key);
                    foreach (MonoBehaviour b in Behaviours.ToArray())
                        if (b.isActiveAndEnabled) Call(b, "OnLevelWasLoaded", index);
                }
            }
        }

        /// <summary>Calls a method by name on a MonoBehaviour or ScriptableObject, with 0 or 1 argument.
        /// Returns its result; an exception is logged and kept in Exceptions.</summary>
        internal static object Call(object target, string method, object arg)
        {
            object result;
            TryCall(target, method, arg, out result);
            return result;
        }

        private static bool TryCall(object target, string method, object arg, out object result)
        {
            result = null;
            MethodInfo m = FindMethod(target.GetType(), method, arg);
            if (m == null) return false;
            try
            {
                result = m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { arg });
            }
            catch (TargetInvocationException e)
            {
                Exceptions.Add(e.InnerException);
                Debug.LogException(e.InnerException);
            }
            return true;
        }

        private static MethodInfo FindMethod(Type type, string name, object arg)
        {
            string key = type.FullName + "::" + name;
            MethodInfo[] candidates;
            if (!methodCache.TryGetValue(key, out candidates))
            {
                List<MethodInfo> found = new List<MethodInfo>();
                // The walk stops at MonoBehaviour, so the stub's own methods (StartCoroutine,
                // Invoke) are never taken for a message; one method per override chain and
                // parameter count is kept.
                for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition && !found.Any(f => f.GetBaseDefinition() == m.GetBaseDefinition() && f.GetParameters().Length == m.GetParameters().Length))
                            found.Add(m);
                candidates = found.ToArray();
                methodCache[key] = candidates;
            }
            // No argument picks the zero-parameter overload; a null argument otherwise fits only a
            // reference-type parameter, and an argument that fits no parameter falls back to the
            // zero-parameter method, so SendMessage("Hit", 5) reaches Hit() when there is no
            // Hit(int).
            MethodInfo none = candidates.FirstOrDefault(m => m.GetParameters().Length == 0);
            if (arg == null && none != null) return none;
            foreach (MethodInfo m in candidates)
            {
                ParameterInfo[] ps = m.GetParameters();
                if (ps.Length == 1 && (arg == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(arg))) return m;
            }
            return none;
        }

        /// <summary>SendMessage: calls the method on every MonoBehaviour of the object that has it.</summary>
        internal static bool SendMessage(GameObject go, string method, object value)
        {
            bool received = false;
            foreach (Component c in go.m_Components.ToArray())
            {
                object result;
                if (c is MonoBehaviour && !c.m_Destroyed && TryCall(c, method, value, out result)) received = true;
            }
            return received;
        }

        /// <summary>Sends a message to the behaviours that are awake (Unity's OnApplicationQuit, OnApplicationPause).</summary>
        public static void Broadcast(string method, object value = null)
        {
            foreach (MonoBehaviour b in Behaviours.ToArray())
                if (b.m_Awoken && !b.m_Destroyed) Call(b, method, value);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) return null;
            Coroutine co = new Coroutine { m_Owner = owner, m_Routine = routine, m_MethodName = methodName };
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                co.m_Finished = true;
                return co;
            }
            coroutines.Add(co);
            Step(co);
            return co;
        }

        private static void Step(Coroutine co)
        {
            co.m_Waiting = null;
            bool more;
            try { more = co.m_Routine.MoveNext(); }
            catch (Exception e)
            {
                Exceptions.Add(e);
                Debug.LogException(e);
                more = false;
            }
            if (!more || co.m_Finished)
            {
                co.m_Finished = true;
                coroutines.Remove(co);
                return;
            }
            object current = co.m_Routine.Current;
            // A yielded null or other unknown value resumes in the next frame's Update phase;
            // WaitForSeconds counts from Time.time, the fixed clock if this step ran inside a
            // fixed step.
            co.m_ResumeFrame = Time.frameCount + 1;
            if (current is WaitForSeconds) co.m_ResumeTime = Time.time + ((WaitForSeconds)current).m_Seconds;
            else if (current is IEnumerator && !(current is CustomYieldInstruction))
                current = StartCoroutine(co.m_Owner, (IEnumerator)current, null);
            co.m_Waiting = current;
        }

        private static bool IsReady(Coroutine co, Type phase)
        {
            object w = co.m_Waiting;
            if (phase != null) return w != null && w.GetType() == phase;
            if (w is WaitForEndOfFrame || w is WaitForFixedUpdate) return false;
            if (w is WaitForSeconds) return Time.time >= co.m_ResumeTime - 1E-5f;
            if (w is Coroutine) return ((Coroutine)w).m_Finished;
            if (w is AsyncOperation) return ((AsyncOperation)w).isDone;
            if (w is WWW) return ((WWW)w).isDone;
            if (w is CustomYieldInstruction) return !((CustomYieldInstruction)w).keepWaiting;
            return Time.frameCount >= co.m_ResumeFrame;
        }

        private static void ResumeCoroutines(Type phase)
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.m_Finished || !coroutines.Contains(co)) continue;
                if (IsReady(co, phase)) Step(co);
            }
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> match)
        {
            foreach (Coroutine co in coroutines.ToArray())
                if (co.m_Owner == (object)owner && match(co)) { co.m_Finished = true; coroutines.Remove(co); }
        }

        private sealed class InvokeEntry
        {
            public MonoBehaviour Owner;
            public string Method;
            public float Time;
        }

        internal static void AddInvoke(MonoBehaviour owner, string method, float delay)
        {
            invokes.Add(new InvokeEntry { Owner = owner, Method = method, Time = Time.time + delay });
        }

        internal static void CancelInvoke(MonoBehaviour owner, string method)
        {
            invokes.RemoveAll(i => i.Owner == (object)owner && (method == null || i.Method == method));
        }

        internal static bool IsInvoking(MonoBehaviour owner, string method)
        {
            return invokes.Any(i => i.Owner == (object)owner && (method == null || i.Method == method));
        }

        private static void RunInvokes()
        {
            foreach (InvokeEntry entry in invokes.ToArray())
            {
                // Due times use scaled Time.time with 1E-5 slack; an entry whose owner is disabled
                // or inactive when due is dropped without a call.
                if (!invokes.Contains(entry) || entry.Time > Time.time + 1E-5f) continue;
                if (entry.Owner.m_Destroyed) { invokes.Remove(entry); continue; }
                invokes.Remove(entry);
                if (entry.Owner.isActiveAndEnabled) Call(entry.Owner, entry.Method, null);
            }
        }
    }
}
