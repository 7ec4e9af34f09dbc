// Stands in for Unity's player loop (the one non-Unity entry, used by example/ and tests/ alone) and
// for Coroutine, WaitForSeconds and WaitForEndOfFrame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal object waitFor;
        internal int frame;
        internal float resumeAt;
        internal bool done;
        internal List<Coroutine> waiters = new List<Coroutine>();
    }

    /// <summary>
    /// Runs the scene: Frame() runs one frame (Start, Update, coroutines, LateUpdate, end-of-frame
    /// coroutines, pending Destroy calls); Quit() sends OnApplicationQuit and OnDestroy; Reset() clears
    /// the scene and the stand-in's statics for a fresh test.
    /// </summary>
    public static class PlayerLoopStandIn
    {
        internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        internal static List<(Object obj, float time)> destroyQueue = new List<(Object, float)>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        static Stopwatch clock;

        /// <summary>
        /// Set by Application.Quit (and by Quit); the host ends its loop when it sees it.
        /// </summary>
        public static bool QuitRequested;

        public static void Frame()
        {
            if (clock == null) clock = Stopwatch.StartNew();
            float now = (float)clock.Elapsed.TotalSeconds;
            Time.deltaTime = Time.frameCount == 0 ? 0 : now - Time.time;
            Time.time = now;
            Time.frameCount++;
            Input.BeginFrame();

            MonoBehaviour[] snapshot = behaviours.ToArray();
            foreach (MonoBehaviour b in snapshot)
            {
                if (b.isOn && !b.started)
                {
                    b.started = true;
                    Send(b, "Start");
                }
            }
            foreach (MonoBehaviour b in snapshot)
            {
                if (b.isOn && b.started) Send(b, "Update");
            }
            Resume(false);
            foreach (MonoBehaviour b in snapshot)
            {
                if (b.isOn && b.started) Send(b, "LateUpdate");
            }
            Resume(true);

            foreach (var d in destroyQueue.ToArray())
            {
                if (d.time > Time.time) continue;
                destroyQueue.Remove(d);
                Object.DestroyImmediate(d.obj);
            }
        }

        /// <summary>
        /// Sends OnApplicationQuit, then OnDisable/OnDestroy, to every live behaviour and ends the loop.
        /// </summary>
        public static void Quit()
        {
            foreach (MonoBehaviour b in behaviours.ToArray()) Send(b, "OnApplicationQuit");
            foreach (GameObject go in GameObject.all.ToArray())
            {
                if (go.transform.parent == null) Object.DestroyImmediate(go);
            }
            QuitRequested = true;
        }

        /// <summary>
        /// Forgets every object (no messages) and the stand-in's clock, input, coroutines and quit flag.
        /// </summary>
        public static void Reset()
        {
            foreach (GameObject go in GameObject.all)
            {
                go.destroyed = true;
                foreach (Component c in go.components) c.destroyed = true;
            }
            GameObject.all.Clear();
            behaviours.Clear();
            coroutines.Clear();
            destroyQueue.Clear();
            clock = null;
            Time.time = Time.deltaTime = 0;
            Time.frameCount = 0;
            Input.Reset();
            RenderTexture.active = null;
            QuitRequested = false;
        }

        /// <summary>
        /// Calls a message method (any access, declared on the class or a base) if the class has one;
        /// an exception is logged as an error. An IEnumerator result runs as a coroutine (IEnumerator Start).
        /// </summary>
        internal static void Send(MonoBehaviour b, string message)
        {
            Type type = b.GetType();
            if (!messages.TryGetValue((type, message), out MethodInfo m))
            {
                for (Type t = type; m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                messages[(type, message)] = m;
            }
            if (m == null) return;
            try
            {
                object r = m.Invoke(b, null);
                if (r is IEnumerator e) b.StartCoroutine(e);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        /// <summary>
        /// Resumes the coroutines whose wait is over: at the end of the frame those waiting for it,
        /// otherwise those that yielded in an earlier frame (null, a number, or seconds that have passed).
        /// </summary>
        static void Resume(bool endOfFrame)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.done || c.waitFor is Coroutine) continue;
                if (endOfFrame != (c.waitFor is WaitForEndOfFrame)) continue;
                if (!endOfFrame && (c.frame >= Time.frameCount || Time.time < c.resumeAt)) continue;
                Step(c);
            }
        }

        /// <summary>
        /// Runs the routine to its next yield and records what it waits for; a nested IEnumerator runs as
        /// a child coroutine and this one resumes as soon as the child ends.
        /// </summary>
        internal static void Step(Coroutine c)
        {
            while (!c.done)
            {
                bool more;
                try
                {
                    more = c.routine.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    more = false;
                }
                if (c.done) return;
                if (!more)
                {
                    Stop(c);
                    foreach (Coroutine w in c.waiters.ToArray())
                    {
                        w.waitFor = null;
                        Step(w);
                    }
                    return;
                }
                object y = c.routine.Current;
                if (y is IEnumerator nested) y = c.owner.StartCoroutine(nested);
                c.waitFor = y;
                c.frame = Time.frameCount;
                c.resumeAt = y is WaitForSeconds w2 ? Time.time + w2.seconds : 0;
                if (y is Coroutine child)
                {
                    if (!child.done)
                    {
                        child.waiters.Add(c);
                        return;
                    }
                    continue;
                }
                return;
            }
        }

        internal static void Stop(Coroutine c)
        {
            c.done = true;
            coroutines.Remove(c);
        }
    }
}
