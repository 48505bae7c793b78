// Stand-in for MeshCombiner (Mesh Combiner, asset store): merges the meshes of the given filters
// into its own. Rendering is plain here, so no merged geometry is built; what the combiner does to
// the source objects is real: their renderers or whole objects are turned off as its settings say.
using UnityEngine;

public class MeshCombiner : MonoBehaviour
{
    public bool CreateMultiMaterialMesh { get; set; }

    public bool DeactivateCombinedChildren { get; set; }

    public bool DeactivateCombinedChildrenMeshRenderers { get; set; }

    // The combiner's own filter may be among meshFilters (the game passes it first); it is the
    // target, not a source. showInfo asks for a report of the made mesh, which isn't made here.
    public void CombineMeshes(MeshFilter[] meshFilters, bool showInfo)
    {
        var ownFilter = GetComponent<MeshFilter>();
        foreach (var meshFilter in meshFilters)
        {
            if (meshFilter == null || meshFilter == ownFilter)
            {
                continue;
            }
            if (DeactivateCombinedChildrenMeshRenderers)
            {
                var meshRenderer = meshFilter.GetComponent<MeshRenderer>();
                if (meshRenderer != null)
                {
                    meshRenderer.enabled = false;
                }
            }
            if (DeactivateCombinedChildren)
            {
                meshFilter.gameObject.SetActive(false);
            }
        }
    }
}
