/*
 * Combines static level geometry into merged meshes. The search methods walk a hierarchy and
 * collect the MeshFilters of active objects that carry only transform, mesh, renderer, collider or
 * combiner components and have an enabled renderer. Merge splits the filters into shadow-casting
 * and non-shadow groups and builds one static merged object per group under the given parent
 * through MeshCombiner. The class keeps no state between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

public class LevelMeshMerger
{
    public void Merge(Transform mergedMeshParent, IEnumerable<MeshFilter> meshFilters)
    {
        // Both Where queries are lazy and enumerate meshFilters again. Each filter needs a
        // MeshRenderer, because shadowCastingMode is read straight from the GetComponent result.
        var meshFiltersWithShadows = meshFilters.Where(x =>
            x.GetComponent<MeshRenderer>().shadowCastingMode != ShadowCastingMode.Off);
        
        var meshFiltersWithNoShadows = meshFilters.Where(x =>
            x.GetComponent<MeshRenderer>().shadowCastingMode == ShadowCastingMode.Off);

        CreateMergedMesh(mergedMeshParent, meshFiltersWithShadows);

        var noShadowsRenderer = CreateMergedMesh(mergedMeshParent, meshFiltersWithNoShadows).GetComponent<MeshRenderer>();
        // Only the non-shadow group's merged renderer has its shadow mode forced to Off after
        // combining.
        noShadowsRenderer.shadowCastingMode = ShadowCastingMode.Off;
    }
    
    public MeshFilter CreateMergedMesh(Transform mergedMeshParent, IEnumerable<MeshFilter> meshFilters)
    {
        var mergedMesh = new GameObject("Merged mesh");
        mergedMesh.isStatic = true;
        mergedMesh.transform.parent = mergedMeshParent;
        // The merged object sits at the world origin and is parented to mergedMeshParent.
        mergedMesh.transform.position = Vector3.zero;

        var meshCombiner = mergedMesh.AddComponent<MeshCombiner>();
        meshCombiner.CreateMultiMaterialMesh = true;
        meshCombiner.DeactivateCombinedChildren = false;
        // The source objects stay active, and only their mesh renderers are deactivated, so their
        // colliders keep working.
        meshCombiner.DeactivateCombinedChildrenMeshRenderers = true;
        // The merged object's own MeshFilter, looked up after MeshCombiner is added, is placed
        // first in the array, ahead of the source filters.
        var meshFiltersToCombine = meshFilters.Prepend(mergedMesh.GetComponent<MeshFilter>());
        meshCombiner.CombineMeshes(meshFiltersToCombine.ToArray(), true);
        
        return mergedMesh.GetComponent<MeshFilter>();
    }

    public List<MeshFilter> SearchMeshFiltersToCombine(Transform root)
    {
        var meshFilters = new List<MeshFilter>();
        SearchMeshFiltersToCombine(root, meshFilters);
        return meshFilters;
    }
    
    public List<MeshFilter> SearchByChildNames(
        Transform root, params string[] correctChildrenKeywords
    ) {
        var meshFilters = new List<MeshFilter>();
        
        var children = Enumerable.Range(0, root.childCount).Select(x => root.GetChild(x));
        foreach (var child in children)
        {
            // Only direct children of root are tested, with a case-insensitive substring match;
            // the keyword "wall", for example, matches "Stone_Wall_01". A matching child itself is
            // never collected, because the search below starts from that child's children.
            if (!correctChildrenKeywords.Any(x => child.name.Contains(x, StringComparison.OrdinalIgnoreCase)))
                continue;

            SearchMeshFiltersToCombine(child, meshFilters);
        }

        return meshFilters;
    }

    private void SearchMeshFiltersToCombine(Transform transform, List<MeshFilter> meshFilters)
    {
        var children = Enumerable.Range(0, transform.childCount).Select(x => transform.GetChild(x));

        foreach (var child in children)
        {
            // An inactive child is skipped together with its whole subtree.
            if (!child.gameObject.activeSelf)
                continue;
            
            // Any other component type excludes the child. Because continue comes before the
            // recursive call, its descendants are excluded too: a child with a Light skips
            // everything under it.
            var allComponentsOfAllowedTypes = child.GetComponents<Component>().All(x =>
                x is Transform || x is MeshFilter || x is MeshRenderer || x is Collider || x is MeshCombiner);
            
            if (!allComponentsOfAllowedTypes)
                continue;
            
            var meshFilter = child.GetComponent<MeshFilter>();

            if (meshFilter != null)
            {
                var meshRenderer = meshFilter.GetComponent<MeshRenderer>();
                // A disabled renderer leaves out only this filter; the search still goes on into
                // this child's descendants.
                if (meshRenderer != null && meshRenderer.enabled)
                {
                    meshFilters.Add(meshFilter);
                }
            }

            SearchMeshFiltersToCombine(child, meshFilters);
        }
    }
}
