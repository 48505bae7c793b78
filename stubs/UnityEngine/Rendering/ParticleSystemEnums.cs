// Stand-in for the particle-system enums of the Unity engine (stop action and behaviour, shape
// type, curve and gradient modes).
namespace UnityEngine
{
    public enum ParticleSystemStopAction
    {
        None,
        Disable,
        Destroy,
        Callback
    }

    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear,
        StopEmitting
    }

    public enum ParticleSystemShapeType
    {
        Cone = 4,
        SkinnedMeshRenderer = 14
    }

    public enum ParticleSystemCurveMode
    {
        Constant,
        TwoConstants = 3
    }

    public enum ParticleSystemGradientMode
    {
        Color,
        Gradient,
        RandomColor = 4
    }
}
