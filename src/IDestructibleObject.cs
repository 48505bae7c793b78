/*
 * A destructible object exposes its root GameObject and a Destruct call.
 */
using UnityEngine;

public interface IDestructibleObject
{
    GameObject RootObject { get; }

    void Destruct();
}
