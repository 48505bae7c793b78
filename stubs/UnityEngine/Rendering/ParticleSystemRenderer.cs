// Stand-in for UnityEngine.ParticleSystemRenderer (Unity engine): the renderer of a particle
// system, holding its materials; nothing is drawn.
namespace UnityEngine
{
    public sealed class ParticleSystemRenderer : Renderer
    {
    }
}
