/*
 * Serializable, non-generic closed form of IUnifiedContainer for IDirectionalBeatAction.
 */
using System;
using Assets.IUnified;

namespace MibeNo.CharacterActionsSystem
{
    [Serializable]
    public class DirectionalBeatActionCtr : IUnifiedContainer<IDirectionalBeatAction>
    {
    }
}
