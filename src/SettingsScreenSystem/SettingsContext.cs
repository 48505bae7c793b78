using System.Collections.Generic;
using System.Linq;

namespace SettingsScreenSystem
{
    /// <summary>
    /// Shared by the settings of one settings screen. Settings whose changes wait for Apply
    /// register here, so the screen can apply, revert and check them together.
    /// </summary>
    public class SettingsContext
    {
        private readonly List<IAppliedSetting> appliedSettings = new List<IAppliedSetting>();

        /// <summary>
        /// Registering the same setting again has no effect. The setting's current state becomes
        /// its baseline.
        /// </summary>
        public void RegisterAppliedSetting(IAppliedSetting setting)
        {
            if (appliedSettings.Contains(setting))
            {
                return;
            }

            appliedSettings.Add(setting);
            setting.SaveInitialState();
        }

        public bool HasUnappliedChanges()
        {
            return appliedSettings.Any(x => x.HasChanged());
        }

        /// <summary>
        /// Writes every pending choice and makes it the new baseline.
        /// </summary>
        public void ApplyAll()
        {
            foreach (IAppliedSetting setting in appliedSettings)
            {
                setting.Apply();
                setting.SaveInitialState();
            }
        }

        /// <summary>
        /// Drops every pending choice: the baseline is written back and shown again.
        /// </summary>
        public void RevertAll()
        {
            foreach (IAppliedSetting setting in appliedSettings)
            {
                setting.Revert();
                setting.DisplayCurrentData();
            }
        }

        public void SaveInitialStates()
        {
            foreach (IAppliedSetting setting in appliedSettings)
            {
                setting.SaveInitialState();
            }
        }
    }
}
