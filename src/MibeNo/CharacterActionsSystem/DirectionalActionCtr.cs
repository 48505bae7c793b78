/*
 * Serializable, non-generic IUnifiedContainer closed over the IDirectionalAction interface type.
 */
using System;
using Assets.IUnified;

namespace MibeNo.CharacterActionsSystem
{
    [Serializable]
    public class DirectionalActionCtr : IUnifiedContainer<IDirectionalAction>
    {
    }
}
