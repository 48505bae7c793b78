// Stand-in for Steamworks.NET's InputAnalogActionData_t (Steam Input): the position of an analog action.
namespace Steamworks
{
    public struct InputAnalogActionData_t
    {
        public float x;
        public float y;
    }
}
