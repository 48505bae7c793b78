// Stand-in for Steamworks.NET's InputDigitalActionData_t (Steam Input): the state of a button action;
// bActive and bState are 0 or 1, as the native structure holds them.
namespace Steamworks
{
    public struct InputDigitalActionData_t
    {
        public byte bState;
        public byte bActive;
    }
}
