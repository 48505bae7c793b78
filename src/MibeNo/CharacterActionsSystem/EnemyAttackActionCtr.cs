/*
 * Serializable, non-generic IUnifiedContainer closed over the IEnemyAttackAction interface type.
 */
using System;
using Assets.IUnified;

namespace MibeNo.CharacterActionsSystem
{
    [Serializable]
    public class EnemyAttackActionCtr : IUnifiedContainer<IEnemyAttackAction>
    {
    }
}
