// Stand-in for IUnifiedContainerBase (IUnified, asset store): the serializable base of the game's
// IUnifiedContainer<T>. It holds the engine object that implements the container's interface in a
// serialized field, so the engine's serializer keeps it and Instantiate points it at copies.
using System;
using UnityEngine;

namespace IUnifiedContainerBase
{
    [Serializable]
    public abstract class IUnifiedContainerBase
    {
        [SerializeField]
        private UnityEngine.Object objectField;

        protected UnityEngine.Object ObjectField
        {
            get => objectField;
            set => objectField = value;
        }
    }
}
