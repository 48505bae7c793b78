// Stand-in for UnityEngine.Motion (Unity engine): an animation asset; it holds its average
// duration, its curves are not here.
namespace UnityEngine
{
    public class Motion : Object
    {
        [SerializeField] private float averageDurationValue;

        public float averageDuration => averageDurationValue;
    }
}
