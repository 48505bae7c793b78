/*
 * Serializable, non-generic closed form of IUnifiedContainer holding an IBeatDash.
 */
using System;
using Assets.IUnified;

namespace MibeNo.CharacterActionsSystem
{
    [Serializable]
    public class DashBeatActionCtr : IUnifiedContainer<IBeatDash>
    {
    }
}
