// Stand-in for part of the Unity engine: the player loop (messages, coroutines, destroy), yield instructions, AsyncOperation (written for this project, not Unity's code).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    // The stand-in's own driver: the host or a test advances the engine with Frame/Step.
    public static class EngineLoop
    {
        private static readonly object s_ObjectsLock = new object();
        private static readonly List<Object> s_Objects = new List<Object>();
        private static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        private static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        private static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        private static readonly List<Object> s_PendingDestroy = new List<Object>();
        private static readonly List<AsyncOperation> s_Operations = new List<AsyncOperation>();
        private static readonly List<MonoBehaviour> s_Deferred = new List<MonoBehaviour>();
        private static readonly Dictionary<(Type, string, int), MethodInfo> s_Methods = new Dictionary<(Type, string, int), MethodInfo>();
        private static int s_DeferDepth;
        private static int s_CoroutinePass;
        private static bool s_InFrame;

        // Drops every object, scene, coroutine and the stand-in's statics (time, input, prefs cache, bundles, physics).
        // Objects alive before become destroyed (== null) without messages. Log handlers stay subscribed.
        public static void Reset()
        {
            lock (s_ObjectsLock)
            {
                foreach (Object obj in s_Objects)
                {
                    obj.m_Destroyed = true;
                }
                s_Objects.Clear();
            }
            s_GameObjects.Clear();
            s_Behaviours.Clear();
            foreach (Coroutine c in s_Coroutines)
            {
                c.Finish();
            }
            s_Coroutines.Clear();
            s_PendingDestroy.Clear();
            s_Operations.Clear();
            s_Deferred.Clear();
            s_DeferDepth = 0;
            s_InFrame = false;
            Time.Internal_Reset();
            Input.Internal_Reset();
            Application.Internal_Reset();
            PlayerPrefs.Internal_Reset();
            AssetBundle.Internal_Reset();
            Resources.Internal_Reset();
            SceneManager.Internal_Reset();
            Physics2D.Internal_Reset();
        }

        public static void Step()
        {
            Frame(Time.fixedDeltaTime);
        }

        // One frame: fixed steps (FixedUpdate, physics, WaitForFixedUpdate) as the accumulated time needs, then Update,
        // coroutines, scene/bundle loading, LateUpdate, WaitForEndOfFrame, then the objects Destroy marked.
        public static void Frame(float deltaTime)
        {
            if (s_InFrame)
            {
                Debug.LogError("EngineLoop.Frame called from inside a frame");
                return;
            }
            s_InFrame = true;
            try
            {
                Time.Internal_BeginFrame(Math.Max(0f, deltaTime));
                Input.Internal_BeginFrame();
                while (Time.Internal_BeginFixedStep())
                {
                    StartPass();
                    MessagePass("FixedUpdate");
                    try
                    {
                        Physics2D.Internal_OnFixedStep(Time.fixedDeltaTime);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                    CoroutinePass(WaitKind.FixedUpdate);
                    Time.Internal_EndFixedStep();
                }
                StartPass();
                MessagePass("Update");
                CoroutinePass(WaitKind.Frame);
                OperationPass();
                MessagePass("LateUpdate");
                CoroutinePass(WaitKind.EndOfFrame);
                DestroyPass();
                Compact();
                Input.Internal_EndFrame();
            }
            finally
            {
                Time.Internal_EndFixedStep();
                s_InFrame = false;
            }
        }

        internal static void Internal_Register(Object obj)
        {
            lock (s_ObjectsLock)
            {
                s_Objects.Add(obj);
            }
        }

        internal static Object[] Internal_AllObjects()
        {
            lock (s_ObjectsLock)
            {
                return s_Objects.ToArray();
            }
        }

        internal static void Internal_RegisterGameObject(GameObject go)
        {
            s_GameObjects.Add(go);
        }

        internal static List<GameObject> Internal_GameObjects
        {
            get { return s_GameObjects; }
        }

        internal static void Internal_AddBehaviour(MonoBehaviour mb)
        {
            s_Behaviours.Add(mb);
        }

        // While deferred (Instantiate, scene building), Awake/OnEnable wait until the outermost EndDefer.
        internal static void Internal_BeginDefer()
        {
            s_DeferDepth++;
        }

        internal static void Internal_EndDefer()
        {
            if (--s_DeferDepth > 0)
            {
                return;
            }
            s_DeferDepth = 0;
            MonoBehaviour[] pending = s_Deferred.ToArray();
            s_Deferred.Clear();
            foreach (MonoBehaviour mb in pending)
            {
                mb.m_RefreshQueued = false;
                Internal_Refresh(mb);
            }
        }

        internal static void Internal_RefreshHierarchy(GameObject go)
        {
            List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
            CollectBehaviours(go, behaviours);
            foreach (MonoBehaviour mb in behaviours)
            {
                Internal_Refresh(mb);
            }
        }

        private static void CollectBehaviours(GameObject go, List<MonoBehaviour> result)
        {
            foreach (Component c in go.m_Components)
            {
                if (c is MonoBehaviour mb)
                {
                    result.Add(mb);
                }
            }
            foreach (Transform child in go.transform.m_Children)
            {
                CollectBehaviours(child.m_GameObject, result);
            }
        }

        // Brings a behaviour's messages in line with its state: Awake once its object is active, OnEnable/OnDisable
        // as active-and-enabled changes; an inactive object's coroutines stop.
        internal static void Internal_Refresh(MonoBehaviour mb)
        {
            if (mb.m_Destroyed)
            {
                return;
            }
            if (s_DeferDepth > 0)
            {
                if (!mb.m_RefreshQueued)
                {
                    mb.m_RefreshQueued = true;
                    s_Deferred.Add(mb);
                }
                return;
            }
            GameObject go = mb.m_GameObject;
            bool active = go.activeInHierarchy;
            if (active && !mb.m_Awoken)
            {
                mb.m_Awoken = true;
                Internal_SendMessage(mb, "Awake");
                if (mb.m_Destroyed)
                {
                    return;
                }
                active = go.activeInHierarchy;
            }
            bool wanted = active && mb.m_Enabled;
            if (wanted && !mb.m_OnEnableSent)
            {
                mb.m_OnEnableSent = true;
                Internal_SendMessage(mb, "OnEnable");
            }
            else if (!wanted && mb.m_OnEnableSent)
            {
                mb.m_OnEnableSent = false;
                Internal_SendMessage(mb, "OnDisable");
            }
            if (!go.activeInHierarchy)
            {
                Internal_StopCoroutines(mb);
            }
        }

        private static MethodInfo FindMethod(Type type, string name, int parameterCount)
        {
            (Type, string, int) key = (type, name, parameterCount);
            if (s_Methods.TryGetValue(key, out MethodInfo found))
            {
                return found;
            }
            for (Type t = type; t != null && !SerializedFields.IsEngineBase(t); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == name && m.GetParameters().Length == parameterCount && !m.ContainsGenericParameters)
                    {
                        found = m;
                        break;
                    }
                }
                if (found != null)
                {
                    break;
                }
            }
            s_Methods[key] = found;
            return found;
        }

        // Calls a message method (any access, declared on the object's class or a base class); exceptions are logged.
        internal static void Internal_SendMessage(Object target, string name, object value = null)
        {
            MethodInfo method = FindMethod(target.GetType(), name, value == null ? 0 : 1);
            if (method == null)
            {
                return;
            }
            try
            {
                object result = method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, value == null ? null : new object[] { value }, null);
                // Any message method that returns an IEnumerator is started here as a coroutine,
                // Update included; Unity does this for Start but reports a script error that
                // Update can not be a coroutine.
                if (result is IEnumerator routine && target is MonoBehaviour mb)
                {
                    Internal_StartCoroutine(mb, routine);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        private static void StartPass()
        {
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
            {
                if (!mb.m_Started && mb.m_OnEnableSent && mb.isActiveAndEnabled)
                {
                    mb.m_Started = true;
                    Internal_SendMessage(mb, "Start");
                }
            }
        }

        private static void MessagePass(string message)
        {
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
            {
                if (mb.m_Started && mb.m_OnEnableSent && mb.isActiveAndEnabled)
                {
                    Internal_SendMessage(mb, message);
                }
            }
        }

        internal static Coroutine Internal_StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null)
            {
                Debug.LogError("StartCoroutine: routine is null");
                return null;
            }
            if (owner.m_Destroyed || !owner.m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine(owner, routine);
            s_Coroutines.Add(c);
            Advance(c);
            return c;
        }

        internal static void Internal_StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine c in s_Coroutines)
            {
                if (c.m_Owner == owner)
                {
                    c.Finish();
                }
            }
        }

        // Runs the coroutine until it yields something to wait for; nested IEnumerators run to their end first.
        private static void Advance(Coroutine c)
        {
            while (!c.m_Done)
            {
                if (c.m_Stack.Count == 0)
                {
                    c.Finish();
                    return;
                }
                IEnumerator top = c.m_Stack[c.m_Stack.Count - 1];
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    c.Finish();
                    return;
                }
                if (c.m_Done)
                {
                    return;
                }
                if (!more)
                {
                    c.m_Stack.RemoveAt(c.m_Stack.Count - 1);
                    continue;
                }
                object yielded = top.Current;
                c.m_Target = yielded;
                c.m_Frame = Time.frameCount;
                c.m_Pass = s_CoroutinePass;
                switch (yielded)
                {
                    case IEnumerator nested:
                        c.m_Stack.Add(nested);
                        continue;
                    case Coroutine other:
                        if (other.m_Done)
                        {
                            continue;
                        }
                        c.m_Wait = WaitKind.Coroutine;
                        return;
                    case WaitForSeconds seconds:
                        c.m_Wait = WaitKind.Seconds;
                        c.m_Until = Time.Internal_CurrentTime + seconds.m_Seconds;
                        return;
                    case WaitForFixedUpdate _:
                        c.m_Wait = WaitKind.FixedUpdate;
                        return;
                    case WaitForEndOfFrame _:
                        c.m_Wait = WaitKind.EndOfFrame;
                        return;
                    case AsyncOperation _:
                        c.m_Wait = WaitKind.Operation;
                        return;
                    default:
                        c.m_Wait = WaitKind.Frame;
                        return;
                }
            }
        }

        private static bool IsReady(Coroutine c, WaitKind pass)
        {
            bool laterFrame = c.m_Frame < Time.frameCount;
            switch (c.m_Wait)
            {
                case WaitKind.Frame:
                    return pass == WaitKind.Frame && laterFrame;
                case WaitKind.Seconds:
                    return pass == WaitKind.Frame && laterFrame && Time.Internal_CurrentTime >= c.m_Until - 1e-6;
                case WaitKind.Operation:
                    return pass == WaitKind.Frame && laterFrame && ((AsyncOperation)c.m_Target).isDone;
                case WaitKind.Coroutine:
                    return pass == WaitKind.Frame && ((Coroutine)c.m_Target).m_Done;
                default:
                    return pass == c.m_Wait;
            }
        }

        private static void CoroutinePass(WaitKind pass)
        {
            int passIndex = ++s_CoroutinePass;
            foreach (Coroutine c in s_Coroutines.ToArray())
            {
                if (c.m_Done || c.m_Pass >= passIndex)
                {
                    continue;
                }
                if (c.m_Owner.m_Destroyed || !c.m_Owner.m_GameObject.activeInHierarchy)
                {
                    c.Finish();
                    continue;
                }
                if (IsReady(c, pass))
                {
                    Advance(c);
                }
            }
        }

        internal static void Internal_AddOperation(AsyncOperation operation)
        {
            s_Operations.Add(operation);
        }

        private static void OperationPass()
        {
            foreach (AsyncOperation operation in s_Operations.ToArray())
            {
                bool finished;
                try
                {
                    finished = operation.Internal_Tick();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    finished = true;
                }
                if (finished)
                {
                    s_Operations.Remove(operation);
                }
            }
        }

        internal static void Internal_Destroy(Object obj)
        {
            if (!(obj is null || obj.m_Destroyed || obj.m_DestroyQueued))
            {
                obj.m_DestroyQueued = true;
                s_PendingDestroy.Add(obj);
            }
        }

        private static void DestroyPass()
        {
            for (int i = 0; i < s_PendingDestroy.Count; ++i)
            {
                Internal_DestroyNow(s_PendingDestroy[i]);
            }
            s_PendingDestroy.Clear();
        }

        internal static void Internal_DestroyNow(Object obj)
        {
            if (obj.m_Destroyed)
            {
                return;
            }
            switch (obj)
            {
                case GameObject go:
                    DestroyGameObject(go);
                    break;
                case Transform t:
                    Debug.LogError("Can't destroy the Transform of '" + t.name + "'; destroy the GameObject instead.");
                    break;
                case Component component:
                    DestroyComponent(component);
                    break;
                default:
                    obj.m_Destroyed = true;
                    break;
            }
        }

        // OnDisable, then OnDestroy (for behaviours that were awoken) over the whole hierarchy, then all are marked.
        private static void DestroyGameObject(GameObject go)
        {
            List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
            CollectBehaviours(go, behaviours);
            foreach (MonoBehaviour mb in behaviours)
            {
                if (mb.m_OnEnableSent && !mb.m_Destroyed)
                {
                    mb.m_OnEnableSent = false;
                    Internal_SendMessage(mb, "OnDisable");
                }
            }
            foreach (MonoBehaviour mb in behaviours)
            {
                if (mb.m_Awoken && !mb.m_Destroyed)
                {
                    Internal_SendMessage(mb, "OnDestroy");
                }
            }
            if (go.m_Destroyed)
            {
                return;
            }
            go.m_Scene = go.Internal_SceneData;
            go.transform.Internal_SetParentRaw(null);
            MarkDestroyed(go);
        }

        private static void MarkDestroyed(GameObject go)
        {
            foreach (Transform child in go.transform.m_Children)
            {
                MarkDestroyed(child.m_GameObject);
            }
            foreach (Component c in go.m_Components)
            {
                c.m_Destroyed = true;
                if (c is MonoBehaviour mb)
                {
                    Internal_StopCoroutines(mb);
                }
            }
            go.m_Destroyed = true;
        }

        private static void DestroyComponent(Component component)
        {
            if (component is MonoBehaviour mb)
            {
                if (mb.m_OnEnableSent)
                {
                    mb.m_OnEnableSent = false;
                    Internal_SendMessage(mb, "OnDisable");
                }
                if (mb.m_Awoken && !mb.m_Destroyed)
                {
                    Internal_SendMessage(mb, "OnDestroy");
                }
                Internal_StopCoroutines(mb);
            }
            component.m_GameObject?.m_Components.Remove(component);
            component.m_Destroyed = true;
        }

        private static void Compact()
        {
            lock (s_ObjectsLock)
            {
                s_Objects.RemoveAll(o => o.m_Destroyed);
            }
            s_GameObjects.RemoveAll(o => o.m_Destroyed);
            s_Behaviours.RemoveAll(o => o.m_Destroyed);
            s_Coroutines.RemoveAll(c => c.m_Done);
        }
    }

    internal enum WaitKind
    {
        Frame,
        Seconds,
        FixedUpdate,
        EndOfFrame,
        Operation,
        Coroutine,
    }

    public class YieldInstruction
    {
    }

    // A running coroutine; yielding it from another coroutine waits until it has ended.
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_Owner;
        internal readonly List<IEnumerator> m_Stack = new List<IEnumerator>();
        internal WaitKind m_Wait;
        internal object m_Target;
        internal double m_Until;
        internal int m_Frame;
        internal int m_Pass;
        internal bool m_Done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_Owner = owner;
            m_Stack.Add(routine);
        }

        internal void Finish()
        {
            m_Done = true;
            m_Stack.Clear();
        }
    }

    // Waits in scaled time (Time.time).
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    // Re-checked once per frame after Update while keepWaiting is true.
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public void Reset()
        {
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> m_Predicate;

        public WaitUntil(Func<bool> predicate)
        {
            m_Predicate = predicate;
        }

        public override bool keepWaiting
        {
            get { return !m_Predicate(); }
        }
    }

    // Waits in unscaled time (the sum of unscaled frame times), counted from the first check.
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private double m_End = -1;

        public WaitForSecondsRealtime(float time)
        {
            waitTime = time;
        }

        public float waitTime { get; set; }

        public override bool keepWaiting
        {
            get
            {
                if (m_End < 0)
                {
                    // Unity measures this against Time.realtimeSinceStartup, the wall clock,
                    // whereas here only time passed into Frame counts, so the wait does not
                    // advance while no frame runs.
                    m_End = Time.Internal_UnscaledTime + waitTime;
                }
                if (Time.Internal_UnscaledTime >= m_End - 1e-6)
                {
                    m_End = -1;
                    return false;
                }
                return true;
            }
        }
    }

    // A coroutine that yields it waits until isDone. Subclasses complete it with SetDone (thread-safe).
    public class AsyncOperation : YieldInstruction
    {
        private volatile bool m_IsDone;
        private volatile float m_Progress;

        public bool isDone
        {
            get { return m_IsDone; }
        }

        public float progress
        {
            get { return m_Progress; }
        }

        public bool allowSceneActivation { get; set; } = true;

        protected internal void SetProgress(float value)
        {
            m_Progress = value;
        }

        protected internal void SetDone()
        {
            m_Progress = 1f;
            m_IsDone = true;
        }

        // Called once per frame for operations the loop drives; true when finished.
        internal virtual bool Internal_Tick()
        {
            return m_IsDone;
        }
    }
}
