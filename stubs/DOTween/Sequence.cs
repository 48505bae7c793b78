// Stand-in for DG.Tweening.Sequence (DOTween): a timeline of tweens, intervals and callbacks.
// Append puts a tween after everything before it, AppendInterval adds empty time, AppendCallback
// calls at the current end. A tween added to a sequence leaves the root updates: the sequence
// moves it, taking its start values when the timeline first reaches it.
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public sealed class Sequence : Tween
    {
        private readonly List<Entry> entries = new List<Entry>();
        private float duration;

        internal Sequence()
        {
            easeType = Ease.Linear;
        }

        internal override float CycleDuration => duration;

        internal void AddTween(Tween tween)
        {
            if (tween == null || !tween.active || tween.sequenceParent != null || tween == this)
            {
                Debug.LogWarning("DOTween: a tween that is killed, null or already in a sequence can't be added to a sequence.");
                return;
            }
            TweenManager.Unregister(tween);
            tween.sequenceParent = this;
            tween.isPlaying = true;
            if (tween.HasInfiniteLoops)
            {
                tween.loops = 1;
            }
            var start = duration;
            entries.Add(new Entry(tween, null, start));
            duration = Mathf.Max(duration, start + tween.FullDuration);
        }

        internal void AddInterval(float interval)
        {
            duration += Mathf.Max(0f, interval);
        }

        internal void AddCallback(TweenCallback callback)
        {
            if (callback != null)
            {
                entries.Add(new Entry(null, callback, duration));
            }
        }

        internal override void Startup()
        {
        }

        internal override void ApplyCycle(float from, float to, bool fresh, bool fireCallbacks)
        {
            if (to >= from)
            {
                for (var i = 0; i < entries.Count && active; i++)
                {
                    var entry = entries[i];
                    var start = entry.start;
                    var end = entry.End;
                    if (entry.callback != null)
                    {
                        if (fireCallbacks && start <= to && (start > from || (fresh && start >= from)))
                        {
                            Invoke(entry.callback);
                        }
                    }
                    else if (start <= to && (end > from || (fresh && end >= from)))
                    {
                        entry.tween.GoTo(entry.LocalPosition(to), fireCallbacks);
                    }
                }
            }
            else
            {
                for (var i = entries.Count - 1; i >= 0 && active; i--)
                {
                    var entry = entries[i];
                    var start = entry.start;
                    var end = entry.End;
                    if (entry.callback != null)
                    {
                        if (fireCallbacks && start >= to && (start < from || (fresh && start <= from)))
                        {
                            Invoke(entry.callback);
                        }
                    }
                    else if (end >= to && (start < from || (fresh && start <= from)))
                    {
                        entry.tween.GoTo(entry.LocalPosition(to), fireCallbacks);
                    }
                }
            }
        }

        // Back to the start of the timeline, the last tweens first, so that the first one's start
        // values are what remains.
        internal override void RewindValues()
        {
            for (var i = entries.Count - 1; i >= 0; i--)
            {
                entries[i].tween?.Rewind();
            }
        }

        internal override void KillChildren()
        {
            foreach (var entry in entries)
            {
                entry.tween?.DoKill();
            }
        }

        private readonly struct Entry
        {
            internal readonly Tween tween;
            internal readonly TweenCallback callback;
            internal readonly float start;

            internal Entry(Tween tween, TweenCallback callback, float start)
            {
                this.tween = tween;
                this.callback = callback;
                this.start = start;
            }

            internal float End => tween == null ? start : start + tween.FullDuration;

            // Where the tween is when the timeline is at position; its very end once past it, so
            // that rounding can't leave it short of complete.
            internal float LocalPosition(float position)
            {
                if (position >= End)
                {
                    return tween.FullDuration;
                }
                return Mathf.Max(0f, position - start);
            }
        }
    }
}
