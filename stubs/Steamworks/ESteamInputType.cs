// Stand-in for Steamworks.NET's ESteamInputType (Steam Input): the controller kinds the game names.
// With Steam absent no controller is connected, so no handle ever has one of these types.
namespace Steamworks
{
    public enum ESteamInputType
    {
        k_ESteamInputType_XBox360Controller = 1,
        k_ESteamInputType_XBoxOneController = 2,
        k_ESteamInputType_PS3Controller = 3,
        k_ESteamInputType_PS4Controller = 4,
        k_ESteamInputType_PS5Controller = 5,
    }
}
