/*
 * Declares a named Steam input action that is updated with controller handles and can be enabled.
 */
using Steamworks;

namespace InputActionsSystem.Steam
{
    public interface ISteamInputAction
    {
        string Name { get; }
        void Update(InputHandle_t[] controllers);
        void Enable();
    }
}
