using UnityEngine;

namespace CharacterCreation
{
    /// <summary>
    /// A character part rendered through a SkinnedMeshRenderer, so it can be bound to the
    /// character's rig.
    /// </summary>
    public class SkinnedMeshCharacterModule : CharacterModule
    {
        private SkinnedMeshRenderer skinnedMeshRenderer;

        private void Awake()
        {
            // Prefabs may be authored with a plain MeshRenderer; in that case it is swapped for a
            // SkinnedMeshRenderer that keeps the mesh and the materials.
            var meshRenderer = GetComponent<MeshRenderer>();
            var meshFilter = GetComponent<MeshFilter>();

            if (meshRenderer != null)
            {
                // Mesh and materials are read before Destroy, because the renderer and filter
                // cannot be used after they are removed. The renderer is removed at once, because a
                // GameObject holds one renderer and the skinned one could not be added beside it.
                var materials = meshRenderer.materials;
                var mesh = meshFilter != null ? meshFilter.sharedMesh : null;
                DestroyImmediate(meshRenderer);
                Destroy(meshFilter);

                skinnedMeshRenderer = gameObject.AddComponent<SkinnedMeshRenderer>();
                skinnedMeshRenderer.sharedMesh = mesh;
                skinnedMeshRenderer.materials = materials;
            }
            else
            {
                skinnedMeshRenderer = gameObject.GetComponent<SkinnedMeshRenderer>();
            }
        }

        public override void BindToUI(ICharacterModuleDisplay characterModuleDisplay, CharacterModule characterModulePrefab)
        {
            foreach (Material skinnedMeshMaterial in skinnedMeshRenderer.materials)
            {
                characterModuleDisplay.BindMaterial(skinnedMeshMaterial, characterModulePrefab);
            }
        }

        public override bool IsSame(CharacterModule otherModule)
        {
            // Checks the MeshFilter first, because Destroy is deferred and a converted instance
            // can still carry it during its first frame; prefabs keep it permanently.
            Mesh GetMeshFromModule(CharacterModule module)
            {
                var meshFilter = module.GetComponent<MeshFilter>();
                if (meshFilter != null)
                {
                    return meshFilter.sharedMesh;
                }

                var skinnedMeshRenderer = module.GetComponent<SkinnedMeshRenderer>();
                if (skinnedMeshRenderer != null)
                {
                    return skinnedMeshRenderer.sharedMesh;
                }

                return null;
            }

            // Only skinned modules compare equal; the same mesh is treated as the same module.
            if (otherModule is SkinnedMeshCharacterModule otherSkinnedMeshModule)
            {
                return GetMeshFromModule(this) == GetMeshFromModule(otherModule);
            }

            return false;
        }

        public override void ApplyToModel(ICharacterModelEditor characterModelEditor)
        {
            characterModelEditor.AddSkinnedMeshRenderer(skinnedMeshRenderer);
        }

        public override CharacterModule InstantiatePrefabBasedOnInstance(CharacterModule sourceInstance)
        {
            return null;
        }
    }
}
