// Stand-in for UnityEngine.RuntimeAnimatorController (Unity engine): an asset reference the game
// assigns to animators; its state graph is not here.
namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
    }
}
