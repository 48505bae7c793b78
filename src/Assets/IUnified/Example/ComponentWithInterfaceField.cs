/*
 * Shows a component that holds an interface reference through a serializable container subclass
 * and exposes it as a property. Whenever the inspector validates the component, it logs the
 * interface's string and calls its method.
 */
using UnityEngine;

namespace Assets.IUnified.Example
{
    public class ComponentWithInterfaceField : MonoBehaviour
    {
        [SerializeField] private MyInterfaceContainer _myInterfaceContainer;

        public IMyInterface MyInterface
        {
            get => _myInterfaceContainer.Result;
            set => _myInterfaceContainer.Result = value;
        }

        private void OnValidate()
        {
            if (MyInterface != null)
            {
                Debug.Log(MyInterface.StringProperty);
                MyInterface.Method();
            }
        }
    }

    /// <summary>
    /// A concrete, non-generic subclass of the generic container, marked serializable.
    /// </summary>
    [System.Serializable]
    public class MyInterfaceContainer : IUnifiedContainer<IMyInterface>
    {
    }
}
