/*
 * A ScriptableObject implementation of the example interface that can be created as an asset from
 * the editor's create menu; it reports and logs its own class and member names.
 */
using UnityEngine;

namespace Assets.IUnified.Example
{
    [CreateAssetMenu(menuName = "IUnified/MySoImpl", fileName = "MyScriptableObjectImplementation")]
    public class MyScriptableObjectImplementation : ScriptableObject, IMyInterface
    {
        public string StringProperty => nameof(MyScriptableObjectImplementation) + "." + nameof(StringProperty);
        public void Method()
        {
            Debug.Log(nameof(MyScriptableObjectImplementation) + "." + nameof(Method) + "()");
        }
    }
}
