/*
 * Serializable, non-generic closed form of IUnifiedContainer holding an ISimpleAction.
 */
using System;
using Assets.IUnified;

namespace MibeNo.CharacterActionsSystem
{
    [Serializable]
    public class SimpleActionCtr : IUnifiedContainer<ISimpleAction>
    {
    }
}
