// Stand-in for UnityEngine.StateMachineBehaviour (Unity engine): a script attached to an animator
// state; with no controller graph here, nothing enters states to call it.
namespace UnityEngine
{
    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }
    }
}
