/*
 * Declares race lifetime hooks for the start, the beginning of obstacles, and the end.
 */
using UnityEngine;

namespace ValvaZa.DiscoSamurai.Racing
{
    public interface IRaceLifetimeEvent
    {
        void OnRaceStart(Race race);
        void OnObstaclesBegin();
        void OnRaceEnd();
    }
}
