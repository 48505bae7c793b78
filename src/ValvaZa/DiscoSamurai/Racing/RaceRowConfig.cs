/*
 * Groups the obstacle setups for one row, with one config per lane. Lanes can be read in left,
 * middle, right order through an array or by index 0 to 2.
 */
using UnityEngine;

namespace ValvaZa.DiscoSamurai.Racing
{
    [System.Serializable]
    public class RaceRowConfig
    {
        [field: SerializeField] public RaceRowLaneConfig LeftLaneConfig { get; private set; }
        [field: SerializeField] public RaceRowLaneConfig MiddleLaneConfig { get; private set; }
        [field: SerializeField] public RaceRowLaneConfig RightLaneConfig { get; private set; }

        /// <summary>
        /// Builds a new array on every call, so changing the array does not change the row.
        /// </summary>
        public RaceRowLaneConfig[] GetAsArray()
        {
            return new RaceRowLaneConfig[] { LeftLaneConfig, MiddleLaneConfig, RightLaneConfig };
        }

        public RaceRowLaneConfig this[int i]
        {
            get
            {
                // Indices 0, 1 and 2 map to left, middle and right; any other index throws
                // IndexOutOfRangeException.
                switch (i)
                {
                    case 0: return LeftLaneConfig;
                    case 1: return MiddleLaneConfig;
                    case 2: return RightLaneConfig;
                    default: throw new System.IndexOutOfRangeException();
                }
            }
        }
    }
}
