/*
 * Serializable, non-generic closed form of IUnifiedContainer holding an IAttackAction.
 */
using System;
using Assets.IUnified;

namespace MibeNo.CharacterActionsSystem
{
    [Serializable]
    public class AttackActionCtr : IUnifiedContainer<IAttackAction>
    {
    }
}
