/*
 * Declares a level exit request that carries the direction of leaving.
 */
using UnityEngine;

public interface IExitableLevel
{
    void RequestExit(Vector3 levelExitDirection);
}
