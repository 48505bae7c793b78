/*
 * Finds attack targets through a reachable-target detector. GetTargetsInRange returns at most one
 * living entity, detected while the user's rigidbody is briefly turned toward the attack
 * direction. GetTarget also includes trigger colliders. It accepts explosives and entities only
 * when they are listed as possible targets, plus any gong, and then resolves the chosen collider
 * to an object in the order explosive, entity, gong.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MibeNo.Utility;
using UnityEngine;

public class TargetDetectionAttackShape : AttackShape
{
    public float EstimatedRange => targetDetection.MaxDistance;

    [SerializeField] private Transform user;
    [SerializeField] private ReachableTargetDetection targetDetection;
    
    public float CalculateTargetPriority(GameObject gameObject, Vector2 attackDirection)
    {
        return targetDetection.CalculateTargetPriority(gameObject, attackDirection);
    }

    public override Entity[] GetTargetsInRange(Vector3 attackDirection)
    {
        // The rigidbody faces the attack direction only for this detection call and is restored
        // right after, so the turn does not persist.
        var rb = user.GetComponent<Rigidbody>();
        var originalRotation = rb.rotation;
        rb.rotation = Quaternion.LookRotation(attackDirection);
        var target = targetDetection.Detect(
            attackDirection.TopDown3DTo2D(),
            (collider) =>
            {
                var entity = collider.GetComponent<Entity>();
                if (entity != null && entity.CurrentHealth > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        );
        rb.rotation = originalRotation;
        var entity = target != null 
            ? target.GetComponent<Entity>() 
            : null;

        
        // Returns zero or one entity, never null.
        return entity != null
            ? new[] { entity }
            : new Entity[] { };
    }

    public GameObject GetTarget(Vector3 attackDirection, IReadOnlyList<GameObject> possibleTargets)
    {
        var collider = targetDetection.Detect(
            attackDirection.TopDown3DTo2D(),
            (collider) =>
            {
                // The filter tests kinds in the same order as the resolution below, so a collider
                // belonging to an explosive is judged by that rule alone.
                var explosiveTarget = GetExplosiveTargetFromCollider(collider);
                if (explosiveTarget != null)
                {
                    return possibleTargets.Contains(explosiveTarget);
                }

                var entity = GetEntityTargetFromCollider(collider);
                if (entity != null)
                {
                    return possibleTargets.Contains(entity);
                }

                // A gong passes the filter whether or not it is among possibleTargets.
                var gong = GetGongTargetFromCollider(collider);
                if (gong != null && gong)
                {
                    return true;
                }

                return false;
            },
            QueryTriggerInteraction.Collide
        );
        if (collider == null)
        {
            return null;
        }

        var explosiveTarget = GetExplosiveTargetFromCollider(collider);
        if (explosiveTarget != null)
        {
            return explosiveTarget;
        }
        
        var entity = GetEntityTargetFromCollider(collider);
        if (entity != null)
        {
            return entity;
        }

        var gong = GetGongTargetFromCollider(collider);
        if (gong != null)
        {
            return gong;
        }

        // Reached only when the detected collider matches none of the three lookups.
        throw new InvalidOperationException();
    }

    private GameObject GetExplosiveTargetFromCollider(Collider collider)
    {
        // Explosives and gongs are found through the collider's attached rigidbody, so a child
        // collider resolves to the component on the rigidbody's object.
        if (collider.attachedRigidbody != null)
        {
            var explosiveBehaviour = collider.attachedRigidbody.GetComponent<ExplosiveBehaviour>();
            if (explosiveBehaviour != null)
            {
                return explosiveBehaviour.RootObject;
            }
        }
        return null;
    }

    private GameObject GetGongTargetFromCollider(Collider collider)
    {
        if (collider.attachedRigidbody != null)
        {
            var gong = collider.attachedRigidbody.GetComponent<Gong>();
            if (gong != null)
            {
                return gong.gameObject;
            }
        }
        return null;
    }

    private GameObject GetEntityTargetFromCollider(Collider collider)
    {
        var entity = collider.GetComponent<Entity>();
        // An entity also needs the collider to be one it marks as used for target detection, so
        // its other colliders are ignored.
        if (entity != null && entity.CurrentHealth > 0 && entity.IsColliderUsedForTargetDetection(collider))
        {
            return entity.gameObject;
        }
        return null;
    }
 }
