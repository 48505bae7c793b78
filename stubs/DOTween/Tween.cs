// Stand-in for DG.Tweening.Tween (DOTween): the base of tweeners and sequences. A tween runs its
// cycles (loops) one after another, every other one backwards for Yoyo; it calls OnUpdate after
// each step, OnComplete when it reaches its end and OnKill when it is killed. A tween at the root is advanced by TweenManager in the frame loop;
// a tween inside a sequence is moved by the sequence.
using System;
using UnityEngine;

namespace DG.Tweening
{
    public abstract class Tween
    {
        // How fast this tween runs compared with its clock.
        public float timeScale = 1f;

        internal object target;
        internal int loops = 1;
        internal LoopType loopType = LoopType.Restart;
        internal UpdateType updateType = UpdateType.Normal;
        internal bool isIndependentUpdate;
        internal bool autoKill = true;
        internal Ease easeType = EaseFunctions.DefaultEase;
        internal AnimationCurve customEase;
        internal TweenCallback onUpdate;
        internal TweenCallback onComplete;
        internal TweenCallback onKill;

        internal Sequence sequenceParent;
        internal bool active = true;
        internal bool isPlaying = true;
        internal bool isComplete;
        internal bool startupDone;
        internal bool cycleFresh = true;
        internal float fullPosition;
        internal int creationFrame;

        internal Tween()
        {
            TweenManager.Register(this);
        }

        // The length of one cycle.
        internal abstract float CycleDuration { get; }

        internal bool HasInfiniteLoops => loops < 0;

        // The length of all cycles.
        internal float FullDuration => HasInfiniteLoops ? float.PositiveInfinity : CycleDuration * loops;

        // Takes the start values from the target (tweeners) when the tween first runs.
        internal abstract void Startup();

        // Moves within one cycle from the position from to the position to; fresh when nothing of
        // this cycle has been applied yet. fireCallbacks is false when a sequence is completed
        // without its internal callbacks.
        internal abstract void ApplyCycle(float from, float to, bool fresh, bool fireCallbacks);

        // Puts the target back at its start values (once they have been taken).
        internal abstract void RewindValues();

        // One step of a root tween by its clock's delta time.
        internal void Update(float deltaTime)
        {
            if (!active || !isPlaying || isComplete)
            {
                return;
            }
            deltaTime *= timeScale;
            GoTo(fullPosition + deltaTime, true);
            if (active && isComplete)
            {
                if (autoKill)
                {
                    DoKill();
                }
                else
                {
                    isPlaying = false;
                }
            }
        }

        // Moves the tween to a position counted from its start across all cycles.
        internal void GoTo(float position, bool fireCallbacks)
        {
            if (!startupDone)
            {
                startupDone = true;
                Startup();
            }
            var full = FullDuration;
            position = Mathf.Clamp(position, 0f, full);
            Locate(fullPosition, out var previousIndex, out var previousLocal);
            Locate(position, out var index, out var local);
            fullPosition = position;
            if (index == previousIndex)
            {
                ApplyCycle(previousLocal, local, cycleFresh, fireCallbacks);
            }
            else
            {
                ApplyCycle(previousLocal, CycleEnd(previousIndex), cycleFresh, fireCallbacks);
                // A sequence walks every cycle it passes; a long jump walks only the last two.
                for (var i = Math.Max(previousIndex + 1, index - 1); i <= index && active; i++)
                {
                    if (loopType == LoopType.Restart)
                    {
                        RewindValues();
                    }
                    cycleFresh = true;
                    ApplyCycle(CycleStart(i), i == index ? local : CycleEnd(i), true, fireCallbacks);
                }
            }
            cycleFresh = false;
            if (!active)
            {
                return;
            }
            Invoke(onUpdate);
            if (!active)
            {
                return;
            }
            if (position >= full)
            {
                if (!isComplete)
                {
                    isComplete = true;
                    Invoke(onComplete);
                }
            }
            else
            {
                isComplete = false;
            }
        }

        internal void DoKill()
        {
            if (!active)
            {
                return;
            }
            active = false;
            isPlaying = false;
            TweenManager.Unregister(this);
            KillChildren();
            Invoke(onKill);
        }

        internal virtual void KillChildren()
        {
        }

        // Sends the tween to its end; a tween with infinite loops has no end and stays.
        internal void DoComplete(bool withCallbacks)
        {
            if (!active || sequenceParent != null || HasInfiniteLoops)
            {
                return;
            }
            if (!isComplete)
            {
                GoTo(FullDuration, withCallbacks);
            }
            if (active && isComplete && autoKill)
            {
                DoKill();
            }
        }

        internal void Rewind()
        {
            if (startupDone)
            {
                RewindValues();
            }
            fullPosition = 0f;
            isComplete = false;
            cycleFresh = true;
        }

        internal void Invoke(TweenCallback callback)
        {
            if (callback == null)
            {
                return;
            }
            try
            {
                callback();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        // Which cycle a position falls in, and where in that cycle (counted forwards in time, so
        // a backwards Yoyo cycle gives the mirrored place).
        private void Locate(float position, out int index, out float local)
        {
            var cycle = CycleDuration;
            if (cycle <= 0f)
            {
                index = HasInfiniteLoops ? 0 : loops - 1;
                local = 0f;
                return;
            }
            if (!HasInfiniteLoops && position >= FullDuration)
            {
                index = loops - 1;
                local = CycleEnd(index);
                return;
            }
            index = (int)Math.Floor(position / cycle);
            local = position - index * cycle;
            if (IsBackwards(index))
            {
                local = cycle - local;
            }
        }

        private bool IsBackwards(int cycleIndex) => loopType == LoopType.Yoyo && cycleIndex % 2 == 1;

        private float CycleStart(int cycleIndex) => IsBackwards(cycleIndex) ? CycleDuration : 0f;

        private float CycleEnd(int cycleIndex) => IsBackwards(cycleIndex) ? 0f : CycleDuration;
    }
}
