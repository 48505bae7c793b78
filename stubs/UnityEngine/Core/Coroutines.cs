// Stand-in for the Unity engine's coroutines and yield instructions: Coroutine, WaitForSeconds,
// WaitForSecondsRealtime, WaitUntil, WaitWhile, WaitForEndOfFrame, WaitForFixedUpdate,
// CustomYieldInstruction and AsyncOperation, resumed by the frame loop as the engine does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitingFor;
        internal int yieldFrame;
        internal float resumeTime;
        internal bool finished;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current => null;

        public bool MoveNext() => keepWaiting;

        public virtual void Reset()
        {
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool keepWaiting => !predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;

        public WaitWhile(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool keepWaiting => predicate();
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private float waitUntil = -1f;

        public WaitForSecondsRealtime(float time)
        {
            waitTime = time;
        }

        public float waitTime { get; set; }

        public override bool keepWaiting
        {
            get
            {
                if (waitUntil < 0f)
                {
                    waitUntil = Time.realtimeSinceStartup + waitTime;
                }
                var waiting = Time.realtimeSinceStartup < waitUntil;
                if (!waiting)
                {
                    Reset();
                }
                return waiting;
            }
        }

        public override void Reset()
        {
            waitUntil = -1f;
        }
    }

    /// <summary>
    /// Unlike Unity's AsyncOperation, this stub has no progress, priority or allowSceneActivation
    /// members; it reports isDone only once Complete has been called.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        private bool done;

        public event Action<AsyncOperation> completed;

        public bool isDone => done;

        protected internal void Complete()
        {
            if (done)
            {
                return;
            }
            done = true;
            completed?.Invoke(this);
        }
    }

    internal static class Coroutines
    {
        private static readonly List<Coroutine> Running = new List<Coroutine>();

        internal static void Clear() => Running.Clear();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine { owner = owner, root = routine };
            coroutine.stack.Push(routine);
            Running.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        internal static void Stop(MonoBehaviour owner, Coroutine coroutine, IEnumerator routine)
        {
            foreach (var c in Running.Where(c => c.owner == owner && (c == coroutine || (routine != null && c.root == routine))).ToArray())
            {
                Finish(c);
            }
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (var c in Running.Where(c => ReferenceEquals(c.owner, owner)).ToArray())
            {
                Finish(c);
            }
        }

        private static void Finish(Coroutine coroutine)
        {
            if (coroutine.finished)
            {
                return;
            }
            coroutine.finished = true;
            Running.Remove(coroutine);
            foreach (var waiting in Running.Where(c => c.waitingFor == coroutine).ToArray())
            {
                Step(waiting);
            }
        }

        private static void Step(Coroutine coroutine)
        {
            coroutine.waitingFor = null;
            while (!coroutine.finished)
            {
                var top = coroutine.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(coroutine);
                    return;
                }
                if (!moved)
                {
                    coroutine.stack.Pop();
                    if (coroutine.stack.Count == 0)
                    {
                        Finish(coroutine);
                        return;
                    }
                    continue;
                }
                var current = top.Current;
                if (current is CustomYieldInstruction || (current is IEnumerator && !(current is Coroutine)))
                {
                    coroutine.stack.Push((IEnumerator)current);
                    continue;
                }
                if (current is Coroutine other && other.finished)
                {
                    continue;
                }
                coroutine.waitingFor = current;
                coroutine.yieldFrame = Time.frameCount;
                if (current is WaitForSeconds wait)
                {
                    coroutine.resumeTime = Time.time + wait.seconds;
                }
                return;
            }
        }

        // Resumes the coroutines whose wait is over at this point of the frame.
        internal static void Resume(Func<Coroutine, bool> ready)
        {
            foreach (var coroutine in Running.ToArray())
            {
                if (!coroutine.finished && ready(coroutine))
                {
                    Step(coroutine);
                }
            }
        }

        internal static void ResumeAfterUpdate()
        {
            Resume(c =>
            {
                if (c.yieldFrame >= Time.frameCount)
                {
                    return false;
                }
                switch (c.waitingFor)
                {
                    case WaitForSeconds _:
                        return Time.time >= c.resumeTime;
                    case WaitForEndOfFrame _:
                    case WaitForFixedUpdate _:
                    case Coroutine _:
                        return false;
                    case AsyncOperation operation:
                        return operation.isDone;
                    default:
                        return true;
                }
            });
        }

        internal static void ResumeAfterFixedUpdate() => Resume(c => c.waitingFor is WaitForFixedUpdate);

        internal static void ResumeAtEndOfFrame() => Resume(c => c.waitingFor is WaitForEndOfFrame);
    }
}
