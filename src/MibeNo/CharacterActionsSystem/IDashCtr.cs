/*
 * Serializable, non-generic IUnifiedContainer closed over the IDash interface type.
 */
using System;
using Assets.IUnified;

namespace MibeNo.CharacterActionsSystem
{
    [Serializable]
    public class IDashCtr : IUnifiedContainer<IDash>
    {
    }
}
