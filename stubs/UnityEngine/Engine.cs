// Stand-in for the Unity player's frame loop: Awake and OnEnable when a component comes alive, Start
// before its first Update, Update in [DefaultExecutionOrder] order, coroutines, posted work of the main
// thread's SynchronizationContext, OnGUI, OnDisable and OnDestroy; Time advanced by the host's frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// The host's part: what the Unity player does from outside the scripts, with no Unity API for it.
    /// </summary>
    public static class Host
    {
        /// <summary>
        /// Runs one frame, deltaTime seconds after the last one.
        /// </summary>
        public static void Frame(float deltaTime = 1f / 60)
        {
            Engine.Frame(deltaTime);
        }

        /// <summary>
        /// A clean engine: every object and asset destroyed, time at 0, the scene's unload raised.
        /// </summary>
        public static void Reset()
        {
            Engine.Reset();
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal Func<bool> ready;
        internal bool finished;
    }

    static class Engine
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Object> doomed = new List<Object>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        static readonly FrameContext context = new FrameContext();
        static double clock;

        internal static IEnumerable<GameObject> SceneObjects()
        {
            return objects.Where(go => !go.destroyed && !go.isAsset).ToArray();
        }

        internal static void Register(GameObject go)
        {
            objects.Add(go);
        }

        internal static void MakeAsset(Object asset)
        {
            if (asset is GameObject go)
            {
                go.transform.SetParentQuietly(null);
                foreach (var part in go.GetComponentsInChildren<Transform>(true))
                {
                    part.gameObject.isAsset = true;
                }
                Refresh(go);
            }
        }

        /// <summary>
        /// Brings each behaviour of the object and its children in line with its active state:
        /// Awake once and OnEnable on the way in, OnDisable and the end of its coroutines on the way out.
        /// </summary>
        internal static void Refresh(GameObject go)
        {
            foreach (var component in go.components.ToArray())
            {
                Refresh(component);
            }
            foreach (Transform child in go.transform)
            {
                Refresh(child.gameObject);
            }
        }

        internal static void Refresh(Component component)
        {
            if (!(component is MonoBehaviour b) || b.destroyed)
            {
                return;
            }
            bool active = b.gameObject.activeInHierarchy;
            if (active && !b.awoken)
            {
                b.awoken = true;
                b.order = b.GetType().GetCustomAttribute<DefaultExecutionOrder>()?.order ?? 0;
                behaviours.Add(b);
                Send(b, "Awake");
            }
            if (!active)
            {
                StopCoroutines(b);
            }
            bool live = active && b.enabled && !b.destroyed;
            if (live != b.live)
            {
                b.live = live;
                Send(b, live ? "OnEnable" : "OnDisable");
            }
        }

        static void Send(MonoBehaviour b, string message)
        {
            var key = (b.GetType(), message);
            if (!messages.TryGetValue(key, out var method))
            {
                for (Type type = b.GetType(); method == null && type != typeof(MonoBehaviour); type = type.BaseType)
                {
                    method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
                }
                messages[key] = method;
            }
            if (method == null)
            {
                return;
            }
            try
            {
                method.Invoke(b, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        static void StopCoroutines(MonoBehaviour owner)
        {
            coroutines.RemoveAll(c => ReferenceEquals(c.owner, owner) && (c.finished = true));
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine { owner = owner, routine = routine };
            if (Step(coroutine))
            {
                coroutines.Add(coroutine);
            }
            return coroutine;
        }

        /// <summary>
        /// Runs the coroutine to its next yield and notes when it may go on; false when it has ended.
        /// </summary>
        static bool Step(Coroutine c)
        {
            try
            {
                if (c.finished || !c.routine.MoveNext())
                {
                    c.finished = true;
                    return false;
                }
            }
            catch (Exception e)
            {
                c.finished = true;
                Debug.LogException(e);
                return false;
            }
            switch (c.routine.Current)
            {
                case WaitForSeconds wait:
                    float until = Time.time + wait.seconds;
                    c.ready = () => Time.time >= until;
                    break;
                case AsyncOperation operation:
                    c.ready = () => operation.isDone;
                    break;
                case Coroutine other:
                    c.ready = () => other.finished;
                    break;
                // Anything else, an IEnumerator included, only waits one frame in this stub; Unity
                // runs a yielded IEnumerator as a nested coroutine and resumes when that coroutine
                // ends.
                default:
                    c.ready = null;
                    break;
            }
            return true;
        }

        internal static void DestroyLater(Object obj)
        {
            if (!ReferenceEquals(obj, null) && !doomed.Contains(obj))
            {
                doomed.Add(obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed)
            {
                return;
            }
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform)
                {
                    DestroyNow(child.gameObject);
                }
                foreach (var component in go.components.ToArray())
                {
                    DestroyNow(component);
                }
                go.transform.SetParentQuietly(null);
                go.destroyed = true;
                objects.Remove(go);
                return;
            }
            if (obj is MonoBehaviour b)
            {
                if (b.live)
                {
                    b.live = false;
                    Send(b, "OnDisable");
                }
                if (b.awoken)
                {
                    Send(b, "OnDestroy");
                }
                StopCoroutines(b);
                behaviours.Remove(b);
            }
            obj.destroyed = true;
            if (obj is Component part && !(obj is Transform))
            {
                part.gameObject.components.Remove(part);
            }
        }

        internal static void Frame(float deltaTime)
        {
            SynchronizationContext.SetSynchronizationContext(context);
            clock += deltaTime;
            Time.time = (float)clock;
            Time.deltaTime = deltaTime;
            // A coroutine started during this frame has run to its first yield; it goes on next frame.
            var waiting = coroutines.ToArray();

            var ordered = behaviours.OrderBy(b => b.order).ToArray();
            foreach (var b in ordered.Where(b => b.live && !b.started))
            {
                b.started = true;
                // A Start that returns IEnumerator is invoked here and its result dropped, so its
                // body never runs; Unity runs such a Start as a coroutine.
                Send(b, "Start");
            }
            // This stub sends no FixedUpdate or LateUpdate, while Unity calls FixedUpdate on its
            // fixed timestep and LateUpdate every frame after Update.
            foreach (var b in ordered.Where(b => b.live && b.started))
            {
                Send(b, "Update");
            }
            foreach (var c in waiting)
            {
                if (!c.finished && (c.ready == null || c.ready()))
                {
                    Step(c);
                }
            }
            coroutines.RemoveAll(c => c.finished);
            context.Run();
            GUILayout.BeginPass();
            foreach (var b in ordered.Where(b => b.live))
            {
                Send(b, "OnGUI");
            }
            GUILayout.EndPass();
            foreach (var obj in doomed.ToArray())
            {
                DestroyNow(obj);
            }
            doomed.Clear();
        }

        /// <summary>
        /// What SceneManager.LoadScene does: everything not kept by DontDestroyOnLoad goes.
        /// </summary>
        internal static void UnloadScene()
        {
            foreach (var go in SceneObjects().Where(go => go.transform.parent == null && !go.keptOnLoad))
            {
                DestroyNow(go);
            }
        }

        internal static void Reset()
        {
            SynchronizationContext.SetSynchronizationContext(context);
            foreach (var go in objects.ToArray())
            {
                DestroyNow(go);
            }
            Resources.Clear();
            objects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            doomed.Clear();
            context.Clear();
            clock = 0;
            Time.time = 0;
            Time.deltaTime = 0;
            Application.Reset();
            Input.location = new LocationService();
            GUILayout.Reset();
            SceneManager.RaiseUnloaded();
        }

        /// <summary>
        /// The main thread's SynchronizationContext: posted work runs in the next frame, and what it
        /// throws is logged, so an await resumes in a frame as in Unity.
        /// </summary>
        sealed class FrameContext : SynchronizationContext
        {
            readonly Queue<(SendOrPostCallback, object)> queue = new Queue<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback d, object state)
            {
                lock (queue)
                {
                    queue.Enqueue((d, state));
                }
            }

            /// <summary>
            /// Here d runs at once on whatever thread calls Send; Unity's main-thread context does
            /// that only on the main thread, and from other threads waits for the main thread to
            /// run it.
            /// </summary>
            public override void Send(SendOrPostCallback d, object state)
            {
                d(state);
            }

            internal void Run()
            {
                (SendOrPostCallback, object)[] work;
                lock (queue)
                {
                    work = queue.ToArray();
                    queue.Clear();
                }
                foreach (var (callback, state) in work)
                {
                    try
                    {
                        callback(state);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }

            internal void Clear()
            {
                lock (queue)
                {
                    queue.Clear();
                }
            }
        }
    }
}
