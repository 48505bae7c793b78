/*
 * Two example MonoBehaviour implementations of the same interface. Each builds its string from its
 * own class and member names and logs its own method call, so the output shows which one the
 * container holds.
 */
using UnityEngine;

namespace Assets.IUnified.Example
{
    public class MyInterfaceImplementation : MonoBehaviour, IMyInterface
    {
        /// <summary>
        /// This evaluates to "MyInterfaceImplementation.StringProperty".
        /// </summary>
        public string StringProperty => nameof(MyInterfaceImplementation) + "." + nameof(StringProperty);
        public void Method()
        {
            Debug.Log(nameof(MyInterfaceImplementation) + "." + nameof(Method) + "()");
        }
    }

    public class MyOtherInterfaceImplementation : MonoBehaviour, IMyInterface
    {
        public string StringProperty => nameof(MyOtherInterfaceImplementation) + "." + nameof(StringProperty);
        public void Method()
        {
            Debug.Log(nameof(MyOtherInterfaceImplementation) + "." + nameof(Method) + "()");
        }
    }
}
