// Stand-in for UnityEngine.Joint (Unity engine): the base of the physics joints; plain.
namespace UnityEngine
{
    public class Joint : Component
    {
    }
}
