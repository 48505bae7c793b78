/*
 * Serializable, non-generic closed form of IUnifiedContainer holding an IClashAction.
 */
using System;
using Assets.IUnified;

namespace MibeNo.CharacterActionsSystem
{
    [Serializable]
    public class IClashActionCtr : IUnifiedContainer<IClashAction>
    {
    }
}
