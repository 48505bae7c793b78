/*
 * Enumerates input backends: none, Unity alone, or a Unity and Steam hybrid.
 */
namespace InputActionsSystem.UnitySteamHybrid
{
    public enum InputSystemType
    {
        None,
        Unity,
        UnitySteamHybrid
    }
}
