// Stand-in for Steamworks.NET's UserStatsReceived_t: the payload of the "stats received" callback,
// which never arrives while Steam is absent. The game reads nothing from it.
namespace Steamworks
{
    public struct UserStatsReceived_t
    {
    }
}
