// Stand-in for UnityEngine.Rendering.CompareFunction (Unity engine): the depth and stencil test
// comparisons; only the value the game names.
namespace UnityEngine.Rendering
{
    public enum CompareFunction
    {
        Disabled = 0,
        NotEqual = 6
    }
}
