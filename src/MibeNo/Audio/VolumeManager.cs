/*
 * Holds the volume controls assigned in the inspector so other code can read them.
 */
using UnityEngine;

namespace MibeNo.Audio
{
    public class VolumeManager : MonoBehaviour
    {
        [field: SerializeField]
        public VolumeControl[] VolumeSettings { get; private set; }
    }
}
