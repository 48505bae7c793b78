/*
 * Serializable, non-generic closed form of IUnifiedContainer holding an IMovementAction.
 */
using System;
using Assets.IUnified;

namespace MibeNo.CharacterActionsSystem
{
    [Serializable]
    public class IMovementActionCtr : IUnifiedContainer<IMovementAction>
    {
    }
}
