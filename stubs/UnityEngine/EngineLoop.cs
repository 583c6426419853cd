// Stands in for the Unity engine's player loop: EngineLoop (the host's frame step), Time, coroutines
// and yield instructions (a plain stand-in that lets the scripts run off the engine).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// The frame loop the host drives: Step runs one frame, Reset clears the whole engine state for tests.
    /// </summary>
    public static class EngineLoop
    {
        private sealed class PendingInvoke { public MonoBehaviour owner; public MethodInfo method; public double due; public int frame; }
        private sealed class PendingDestroy { public Object target; public double due; }

        private static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<PendingInvoke> invokes = new List<PendingInvoke>();
        private static readonly List<PendingDestroy> destroys = new List<PendingDestroy>();
        private static readonly HashSet<Object> dying = new HashSet<Object>();
        private static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
        private static bool quitSent;

        /// <summary>Raised each frame after the Update calls with the scaled delta time (the DOTween stand-in
        /// advances its tweens here). Reset keeps its handlers.</summary>
        public static event Action<float> FrameUpdate;

        internal static int frame;
        internal static bool inEndOfFrame;

        /// <summary>Steps one frame of deltaTime seconds: Start, Update, FrameUpdate, Invoke, coroutines, LateUpdate,
        /// end-of-frame coroutines, pending destroys, Application.Quit, then a pending scene load.</summary>
        public static void Step(float deltaTime)
        {
            frame++;
            Time.unscaledDeltaTime = deltaTime;
            // The step length is never capped here, while Unity limits deltaTime to
            // Time.maximumDeltaTime after a long frame, so one large Step moves game time by its
            // full length.
            Time.deltaTime = deltaTime * Time.timeScale;
            Time.timeD += (double)deltaTime * Time.timeScale;
            Time.realD += deltaTime;

            List<MonoBehaviour> behaviours = LiveBehaviours();
            foreach (MonoBehaviour mb in behaviours)
            {
                if (!Runnable(mb) || mb.started) continue;
                mb.started = true;
                if (SendMessage(mb, "Start") is IEnumerator routine) StartCoroutine(mb, routine, "Start");
            }
            foreach (MonoBehaviour mb in behaviours)
                if (mb.started && Runnable(mb)) SendMessage(mb, "Update");
            FrameUpdate?.Invoke(Time.deltaTime);

            foreach (PendingInvoke inv in invokes.ToArray())
            {
                if (inv.owner.destroyed) { invokes.Remove(inv); continue; }
                if (inv.frame >= frame || !Time.Reached(inv.due)) continue;
                invokes.Remove(inv);
                Call(inv.owner, inv.method, null);
            }

            RunCoroutines(false);
            foreach (MonoBehaviour mb in LiveBehaviours())
                if (mb.started && Runnable(mb)) SendMessage(mb, "LateUpdate");
            inEndOfFrame = true;
            RunCoroutines(true);
            inEndOfFrame = false;

            RunDestroys();
            if (Application.quitRequested && !quitSent)
            {
                quitSent = true;
                foreach (MonoBehaviour mb in LiveBehaviours()) SendMessage(mb, "OnApplicationQuit");
            }
            SceneManager.LoadPending();
        }

        /// <summary>Sends OnApplicationPause(paused) to every live behaviour, as when the app goes to the background and back.</summary>
        public static void Pause(bool paused)
        {
            foreach (MonoBehaviour mb in LiveBehaviours()) SendMessage(mb, "OnApplicationPause", paused);
        }

        /// <summary>Destroys every object (OnDisable/OnDestroy run), drops coroutines, invokes and scene
        /// handlers, sets time to 0 and the scene back to "Loading", and forgets cached PlayerPrefs and test hooks.</summary>
        public static void Reset()
        {
            // Destroy callbacks may create objects again (a singleton asked for in OnDestroy): a few passes.
            for (int pass = 0; pass < 5 && objects.Count > 0; pass++)
                foreach (GameObject go in Roots()) DestroyNow(go);
            foreach (GameObject go in objects) go.destroyed = true;
            objects.Clear();
            coroutines.Clear();
            invokes.Clear();
            destroys.Clear();
            dying.Clear();
            frame = 0;
            quitSent = false;
            Time.ResetTime();
            SceneManager.ResetScenes();
            PlayerPrefs.ClearCache();
            Application.quitRequested = false;
            Purchasing.UnityPurchasing.ResetForTests();
            Advertisements.Advertisement.SetResultForTests(null);
        }

        internal static void Register(GameObject go) { objects.Add(go); }

        internal static GameObject[] Objects() { return objects.ToArray(); }

        internal static List<GameObject> Roots()
        {
            return objects.FindAll(go => go.transform.parentT == null);
        }

        private static List<MonoBehaviour> LiveBehaviours()
        {
            List<MonoBehaviour> list = new List<MonoBehaviour>();
            foreach (GameObject go in objects)
            {
                if (!go.activeInHierarchy) continue;
                foreach (Component c in go.components)
                    if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed) list.Add(mb);
            }
            return list;
        }

        private static bool Runnable(MonoBehaviour mb)
        {
            return !mb.destroyed && mb.enabled && mb.awoken && mb.gameObject.activeInHierarchy;
        }

        // Engine messages are found by name on the script's own classes, private or public.
        internal static MethodInfo FindMethod(Type type, string name, Type[] args)
        {
            string key = type.AssemblyQualifiedName + ":" + name + ":" + args.Length;
            if (methods.TryGetValue(key, out MethodInfo found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
                found = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, args, null);
            methods[key] = found;
            return found;
        }

        internal static object SendMessage(Behaviour b, string message)
        {
            if (!(b is MonoBehaviour)) return null;
            MethodInfo m = FindMethod(b.GetType(), message, Type.EmptyTypes);
            return m == null ? null : Call(b, m, null);
        }

        private static void SendMessage(Behaviour b, string message, bool arg)
        {
            if (!(b is MonoBehaviour)) return;
            MethodInfo m = FindMethod(b.GetType(), message, new[] { typeof(bool) });
            if (m != null) Call(b, m, new object[] { arg });
        }

        // As in the engine, an exception in a script message is logged and the frame goes on.
        private static object Call(object target, MethodInfo m, object[] args)
        {
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return null; }
        }

        internal static void Awaken(Component c)
        {
            Behaviour b = c as Behaviour;
            if (b == null || b.awoken) return;
            b.awoken = true;
            SendMessage(b, "Awake");
            if (b.enabled && !b.destroyed && b.gameObject.activeInHierarchy) SendMessage(b, "OnEnable");
        }

        internal static void Activate(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (!go.activeInHierarchy) return;
                Behaviour b = c as Behaviour;
                if (b == null || b.destroyed) continue;
                if (!b.awoken) Awaken(b);
                else if (b.enabled) SendMessage(b, "OnEnable");
            }
            foreach (Transform child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf && go.activeInHierarchy) Activate(child.gameObject);
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                Behaviour b = c as Behaviour;
                if (b == null || b.destroyed || !b.awoken) continue;
                if (b is MonoBehaviour mb) StopCoroutines(mb, null);
                if (b.enabled) SendMessage(b, "OnDisable");
            }
            foreach (Transform child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf) Deactivate(child.gameObject);
        }

        internal static void QueueDestroy(Object target, float delay)
        {
            destroys.Add(new PendingDestroy { target = target, due = Time.timeD + delay });
        }

        private static void RunDestroys()
        {
            for (bool any = true; any;)
            {
                any = false;
                foreach (PendingDestroy d in destroys.ToArray())
                {
                    if (!Time.Reached(d.due)) continue;
                    destroys.Remove(d);
                    DestroyNow(d.target);
                    any = true;
                }
            }
        }

        internal static void DestroyNow(Object target)
        {
            if (target.destroyed || !dying.Add(target)) return;
            try
            {
                if (target is GameObject go)
                {
                    if (go.activeInHierarchy) Deactivate(go);
                    DestroyTree(go);
                    go.transform.parentT?.children.Remove(go.transform);
                }
                else if (target is Transform) Debug.LogError("Destroying the transform component is not allowed.");
                else if (target is Component c)
                {
                    Behaviour b = c as Behaviour;
                    if (b != null && b.awoken)
                    {
                        if (b is MonoBehaviour mb) StopCoroutines(mb, null);
                        if (b.enabled && b.gameObject.activeInHierarchy) SendMessage(b, "OnDisable");
                        SendMessage(b, "OnDestroy");
                    }
                    c.destroyed = true;
                    c.gameObject.components.Remove(c);
                }
                else target.destroyed = true;
            }
            finally { dying.Remove(target); }
        }

        private static void DestroyTree(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (c is Behaviour b && b.awoken)
                {
                    if (b is MonoBehaviour mb) StopCoroutines(mb, null);
                    SendMessage(b, "OnDestroy");
                }
                c.destroyed = true;
            }
            go.destroyed = true;
            objects.Remove(go);
            foreach (Transform child in go.transform.children.ToArray()) DestroyTree(child.gameObject);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string method)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (owner.destroyed || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine(owner, routine, method);
            coroutines.Add(co);
            co.Advance();
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, string method)
        {
            foreach (Coroutine co in coroutines.ToArray())
                if (co.owner == (object)owner && (method == null || co.method == method)) co.Stop();
        }

        private static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.finished || co.owner.destroyed) { co.finished = true; coroutines.Remove(co); continue; }
                if (co.owner.gameObject.activeInHierarchy && co.Ready(endOfFrame)) co.Advance();
                if (co.finished) coroutines.Remove(co);
            }
        }

        internal static void QueueInvoke(MonoBehaviour owner, string methodName, float time)
        {
            MethodInfo m = FindMethod(owner.GetType(), methodName, Type.EmptyTypes);
            if (m == null) { Debug.LogError("Trying to Invoke method: " + owner.GetType().Name + "." + methodName + " couldn't be called."); return; }
            invokes.Add(new PendingInvoke { owner = owner, method = m, due = Time.timeD + time, frame = frame });
        }
    }

    public static class Time
    {
        internal static double timeD;
        internal static double realD;

        public static float time { get { return (float)timeD; } }
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        /// <summary>
        /// This is always the current scaled frame delta, while Unity smooths it over recent
        /// frames.
        /// </summary>
        public static float smoothDeltaTime { get { return deltaTime; } }
        /// <summary>
        /// Real time moves only by the deltaTime passed to Step, not by the wall clock as in Unity,
        /// so WaitForSecondsRealtime ends after the host has stepped that much time in total.
        /// </summary>
        public static float realtimeSinceStartup { get { return (float)realD; } }
        public static float timeScale { get; set; } = 1f;

        // Waits end on the frame whose time reaches them; the small margin absorbs float steps (10 x 0.1f reaches 1s).
        internal static bool Reached(double due) { return timeD + 1e-6 >= due; }

        internal static void ResetTime()
        {
            timeD = realD = 0.0;
            deltaTime = unscaledDeltaTime = 0f;
            timeScale = 1f;
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    /// <summary>Waits while keepWaiting is true; runs as a nested routine of the coroutine that yields it.</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private readonly double until;
        public WaitForSecondsRealtime(float time) { until = Time.realD + time; }
        public override bool keepWaiting { get { return Time.realD + 1e-6 < until; } }
    }

    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// Each operation is done from the start here, so a coroutine that yields it carries on
        /// without waiting and progress reads 1, while Unity reports load progress in steps until
        /// the operation completes.
        /// </summary>
        public bool isDone { get; internal set; } = true;
        public float progress { get { return isDone ? 1f : 0f; } }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly string method;
        internal bool finished;
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        private List<Coroutine> waiters;
        private object wait;
        private double waitUntil;
        private int waitFrame;
        private bool waitInEnd;
        private bool running;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string method)
        {
            this.owner = owner;
            this.method = method;
            stack.Push(routine);
        }

        internal void Stop() { finished = true; }

        internal bool Ready(bool endOfFrame)
        {
            if (finished || running) return false;
            if (wait is WaitForEndOfFrame) return endOfFrame && (waitFrame < EngineLoop.frame || !waitInEnd);
            if (endOfFrame || waitFrame >= EngineLoop.frame) return false;
            if (wait is Coroutine c) return c.finished;
            if (wait is AsyncOperation op) return op.isDone;
            if (wait is WaitForSeconds) return Time.Reached(waitUntil);
            return true;
        }

        internal void Advance()
        {
            running = true;
            try
            {
                while (!finished)
                {
                    IEnumerator top = stack.Peek();
                    bool moved;
                    try { moved = top.MoveNext(); }
                    catch (Exception e) { Debug.LogException(e); Finish(); return; }
                    if (finished) return;
                    if (!moved)
                    {
                        stack.Pop();
                        if (stack.Count == 0) { Finish(); return; }
                        continue;
                    }
                    object y = top.Current;
                    if (y is IEnumerator nested) { stack.Push(nested); continue; }
                    if (y is Coroutine c)
                    {
                        if (c.finished) continue;
                        (c.waiters ??= new List<Coroutine>()).Add(this);
                    }
                    if (y is AsyncOperation op && op.isDone) continue;
                    wait = y;
                    waitFrame = EngineLoop.frame;
                    waitInEnd = EngineLoop.inEndOfFrame;
                    if (y is WaitForSeconds w) waitUntil = Time.timeD + w.seconds;
                    return;
                }
            }
            finally { running = false; }
        }

        // A finished coroutine resumes the coroutines that yielded it, in the same frame.
        private void Finish()
        {
            finished = true;
            List<Coroutine> ws = waiters;
            waiters = null;
            if (ws == null) return;
            foreach (Coroutine w in ws)
                if (!w.finished && !w.running && !w.owner.destroyed) w.Advance();
        }
    }
}
