// Stand-in for Cinemachine.ICinemachineCamera (Cinemachine): what a brain knows of a virtual camera.
namespace Cinemachine
{
    public interface ICinemachineCamera
    {
        string Name { get; }

        int Priority { get; set; }
    }
}
