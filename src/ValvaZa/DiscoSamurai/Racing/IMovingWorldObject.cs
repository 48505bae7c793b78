/*
 * Declares two contracts for movable world objects, one whose move returns colliders and one whose
 * move returns nothing.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ValvaZa.DiscoSamurai.Racing
{
    public interface IMovingWorldCollisionObject
    {
        List<Collider> Move(Vector3 movement);
    }
    
    public interface IMovingWorldSimpleObject
    {
        void Move(Vector3 movement);
    }
}
