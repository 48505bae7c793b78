/*
 * Extends a setting with apply, revert, initial-state capture and a change check.
 */
namespace SettingsScreenSystem
{
    public interface IAppliedSetting : ISetting
    {
        void Apply();
        void Revert();
        void SaveInitialState();
        bool HasChanged();
    }
}
