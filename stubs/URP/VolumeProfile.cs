// Stand-in for UnityEngine.Rendering.VolumeProfile (Unity render pipelines core): an asset holding
// at most one volume component of each type.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            foreach (var candidate in components)
            {
                if (candidate != null && candidate.GetType() == typeof(T))
                {
                    component = (T)candidate;
                    return true;
                }
            }
            component = null;
            return false;
        }

        // With overrides, every parameter of the new component overrides.
        public T Add<T>(bool overrides = false) where T : VolumeComponent
        {
            if (TryGet<T>(out _))
            {
                throw new InvalidOperationException($"The profile already has a {typeof(T).Name}.");
            }
            var component = CreateInstance<T>();
            foreach (var parameter in component.Parameters)
            {
                parameter.overrideState = overrides;
            }
            components.Add(component);
            return component;
        }
    }
}
