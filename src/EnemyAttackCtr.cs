/*
 * Concrete serializable IUnifiedContainer over IEnemyAttack; it adds no members.
 */
using UnityEngine;
using Assets.IUnified;

[System.Serializable]
public class EnemyAttackCtr : IUnifiedContainer<IEnemyAttack>
{
}
