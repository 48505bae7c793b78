// Stand-in for Cinemachine.CinemachineFramingTransposer (Cinemachine): the body stage that frames
// the followed object; it holds its tracked-object offset.
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineFramingTransposer : CinemachineComponentBase
    {
        public Vector3 m_TrackedObjectOffset;

        internal override CinemachineCore.Stage Stage => CinemachineCore.Stage.Body;
    }
}
