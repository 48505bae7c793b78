// Stand-in for Steamworks.NET's Constants: the size of a Steam Input controller buffer.
namespace Steamworks
{
    public static class Constants
    {
        public const int STEAM_INPUT_MAX_COUNT = 16;
    }
}
