/*
 * Serializable, non-generic IUnifiedContainer closed over the IStaggerAction interface type.
 */
using System;
using Assets.IUnified;

namespace MibeNo.CharacterActionsSystem
{
    [Serializable]
    public class IStaggerActionCtr : IUnifiedContainer<IStaggerAction>
    {
    }
}
