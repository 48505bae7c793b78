// Stand-in for NaughtyAttributes.EButtonEnableMode (NaughtyAttributes, asset store): when an
// inspector button may be pressed. The inspector is absent here; the value is only carried.
namespace NaughtyAttributes
{
    public enum EButtonEnableMode
    {
        Always,
        Editor,
        Playmode
    }
}
