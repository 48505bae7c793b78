// Stand-in for Steamworks.NET's EOverlayToStoreFlag (Steam friends overlay): the one flag the game passes.
namespace Steamworks
{
    public enum EOverlayToStoreFlag
    {
        k_EOverlayToStoreFlag_None = 0,
    }
}
