// Stand-in for Cinemachine.CinemachineComponentBase (Cinemachine): a stage of a virtual camera's
// pipeline. The stand-in's components hold their settings; they move nothing.
using UnityEngine;

namespace Cinemachine
{
    public abstract class CinemachineComponentBase : MonoBehaviour
    {
        internal abstract CinemachineCore.Stage Stage { get; }
    }
}
