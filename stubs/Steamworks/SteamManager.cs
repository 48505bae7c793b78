// Stand-in for the SteamManager component that comes with Steamworks.NET (global namespace): it
// starts the Steam API when it wakes. The Steam client is not running here, so it never starts and
// Initialized stays false.
using UnityEngine;

public class SteamManager : MonoBehaviour
{
    public static bool Initialized => false;
}
