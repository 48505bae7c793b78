/*
 * Non-generic serializable subclass of IUnifiedContainer for IScreenStackBehaviour.
 */
using System;
using Assets.IUnified;

namespace MibeNo.UI.ScreensManagement
{
    [Serializable]
    public class IScreenCtr : IUnifiedContainer<IScreenStackBehaviour>
    {
    }
}
