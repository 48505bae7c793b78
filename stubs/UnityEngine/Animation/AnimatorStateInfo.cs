// Stand-in for UnityEngine.AnimatorStateInfo (Unity engine): which state a layer is in.
namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        internal AnimatorStateInfo(int fullPathHash, int shortNameHash, float normalizedTime, float speed)
        {
            this.fullPathHash = fullPathHash;
            this.shortNameHash = shortNameHash;
            this.normalizedTime = normalizedTime;
            this.speed = speed;
        }

        public int fullPathHash { get; }

        public int shortNameHash { get; }

        public float normalizedTime { get; }

        public float speed { get; }

        // The state's speed-multiplier parameter; none is bound without the controller's graph.
        public float speedMultiplier => 1f;

        // No motion is sampled, so a state lasts no time.
        public float length => 0f;

        // A name matches either the state's own name or its "Layer.State" path.
        public bool IsName(string name)
        {
            var hash = Animator.StringToHash(name);
            return hash == shortNameHash || hash == fullPathHash;
        }
    }
}
