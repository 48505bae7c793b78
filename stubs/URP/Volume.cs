// Stand-in for UnityEngine.Rendering.Volume (Unity render pipelines core): a component with a weight
// and a profile. Reading profile gives this volume its own copy of the shared profile (components
// copied too), or a new empty profile when there is none, as in the engine.
namespace UnityEngine.Rendering
{
    public class Volume : MonoBehaviour
    {
        public float weight = 1f;

        public VolumeProfile sharedProfile;

        private VolumeProfile instancedProfile;

        public VolumeProfile profile
        {
            get
            {
                if (instancedProfile == null)
                {
                    instancedProfile = ScriptableObject.CreateInstance<VolumeProfile>();
                    if (sharedProfile != null)
                    {
                        instancedProfile.name = sharedProfile.name;
                        foreach (var component in sharedProfile.components)
                        {
                            if (component != null)
                            {
                                instancedProfile.components.Add(Instantiate(component));
                            }
                        }
                    }
                }
                return instancedProfile;
            }
            set => instancedProfile = value;
        }
    }
}
