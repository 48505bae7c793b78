/*
 * Runs a fixed list of steps one by one, one per call, and counts progress in beat.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;

namespace EnemySequencesSystem
{
    public class SequenceActionBeatProgression
    {
        private int beat;
        private readonly List<Action<EnemySequenceAction.UpdateStateParams>> actions = new();

        public void AddAction(Action action)
        {
            // Wraps a step with no parameters so both overloads share one list.
            actions.Add(_ => action());
        }

        public void AddAction(Action<EnemySequenceAction.UpdateStateParams> action)
        {
            actions.Add(action);
        }

        public SequenceActionStateUpdateResult PerformNextAction(
            EnemySequenceAction.UpdateStateParams updateStateParams)
        {
            var toPerform = actions.ElementAtOrDefault(beat);
            if (toPerform == null)
                return new SequenceActionStateUpdateResult(true, false);
            
            toPerform(updateStateParams);
            
            beat++;
            if (beat >= actions.Count)
                return new SequenceActionStateUpdateResult(true, false);

            // With two steps: call one runs step 0 and returns (false, true); call two runs step 1
            // and returns (true, false); later calls run nothing and return (true, false).
            return new SequenceActionStateUpdateResult(false, beat == actions.Count - 1);
        }
    }
}
