/*
 * Serializable, non-generic IUnifiedContainer closed over the IChanneledAttackAction interface
 * type.
 */
using System;
using Assets.IUnified;

namespace MibeNo.CharacterActionsSystem
{
    [Serializable]
    public class ChanneledAttackActionCtr : IUnifiedContainer<IChanneledAttackAction>
    {
    }
}
