// Stand-in for UnityEngine.ConstantForce (Unity engine): the force it would apply each physics
// step is kept; no physics is simulated here.
namespace UnityEngine
{
    public class ConstantForce : Behaviour
    {
        [SerializeField] private Vector3 forceValue;

        public Vector3 force
        {
            get => forceValue;
            set => forceValue = value;
        }
    }
}
