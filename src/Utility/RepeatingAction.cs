using System;

namespace Utility
{
    /// <summary>
    /// Runs an action at intervals measured by the time its owner feeds to Update. The first
    /// Update runs it at once; the interval may be fixed or drawn anew after every run.
    /// </summary>
    public class RepeatingAction
    {
        private readonly Action action;
        private readonly Func<float> intervalProvider;

        private float timeUntilNextRun;

        public RepeatingAction(Action action, float interval)
            : this(action, () => interval)
        {
        }

        public RepeatingAction(Action action, Func<float> intervalProvider)
        {
            this.action = action;
            this.intervalProvider = intervalProvider;
        }

        /// <summary>
        /// Runs the action at most once per call, so a long frame does not replay missed runs.
        /// </summary>
        public void Update(float deltaTime)
        {
            timeUntilNextRun -= deltaTime;
            if (timeUntilNextRun > 0f)
            {
                return;
            }

            timeUntilNextRun = intervalProvider();
            action();
        }
    }
}
