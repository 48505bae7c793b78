// Stand-in for UnityEngine.Rendering.VolumeComponent (Unity render pipelines core): a set of effect
// parameters held in a volume profile.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Rendering
{
    public class VolumeComponent : ScriptableObject
    {
        // The component's parameters: its public fields of a parameter type.
        internal IEnumerable<VolumeParameter> Parameters =>
            GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)
                .Where(f => typeof(VolumeParameter).IsAssignableFrom(f.FieldType))
                .Select(f => (VolumeParameter)f.GetValue(this))
                .Where(p => p != null);
    }
}
