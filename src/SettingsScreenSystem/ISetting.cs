/*
 * Declares a settings entry that initialises from a context, displays current data, restores
 * defaults and raises a change event.
 */
using System;

namespace SettingsScreenSystem
{
    public interface ISetting
    {
        event Action OnChanged;
        void Init(SettingsContext settingsContext);
        void DisplayCurrentData();
        void RestoreDefault();
    }
}
