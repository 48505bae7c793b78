/*
 * Abstract ScriptableObject base for race tutorials, requiring handlers for race start, obstacle
 * start and race end.
 */
using ValvaZa.DiscoSamurai.Racing;
using UnityEngine;

public abstract class RaceTutorial : ScriptableObject, IRaceLifetimeEvent
{
    public abstract void OnRaceStart(Race race);
    public abstract void OnObstaclesBegin();
    public abstract void OnRaceEnd();
}
