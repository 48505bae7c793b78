using UnityEngine;

namespace ValvaZa.DiscoSamurai.Racing
{
    /// <summary>
    /// One piece of road made from a RoadSegmentTemplate. RaceWorld chains the pieces end to end
    /// along the moving world, using each piece's length.
    /// </summary>
    public class RoadSegment : MonoBehaviour
    {
        [SerializeField]
        private float length;

        public float Length => length;

        public void Init(float length)
        {
            this.length = length;
        }
    }
}
