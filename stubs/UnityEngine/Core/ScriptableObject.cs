// Stand-in for UnityEngine.ScriptableObject (Unity engine): data assets made with CreateInstance,
// which get the serializer's default values and then Awake and OnEnable, as in the engine.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type) => CreateInstance(type, null);

        // A copy of source when it is given (Instantiate), else a new asset.
        internal static ScriptableObject CreateInstance(Type type, Object source)
        {
            var asset = (ScriptableObject)Activator.CreateInstance(type, true);
            SerializedFields.Initialize(asset);
            if (source != null)
            {
                SerializedFields.Copy(source, asset, o => o);
            }
            Messages.Send(asset, "Awake");
            Messages.Send(asset, "OnEnable");
            return asset;
        }

        internal override void DestroyNow()
        {
            if (isDestroyed)
            {
                return;
            }
            Messages.Send(this, "OnDisable");
            Messages.Send(this, "OnDestroy");
            base.DestroyNow();
        }
    }
}
