/*
 * Renders one mesh as a character module: Awake caches the MeshRenderer, BindToUI hands each
 * material to a display, IsSame matches modules by shared mesh, and ApplyToModel passes the
 * renderer with its stored offset and target bone to a model editor.
 */
using UnityEngine;

namespace CharacterCreation
{
    public class MeshCharacterModule : CharacterModule
    {
        [SerializeField] private RigBoneSO targetRigBone;
        [SerializeField] private Vector3 localPosition;
        [SerializeField] private Vector3 localRotation;
        private MeshRenderer meshRenderer;

        private void Awake()
        {
            // BindToUI and ApplyToModel both depend on this cache, so they need Awake to have run
            // and a MeshRenderer on the same object.
            meshRenderer = GetComponent<MeshRenderer>();
        }

        public override void BindToUI(ICharacterModuleDisplay characterModuleDisplay,
            CharacterModule characterModulePrefab)
        {
            // Reading materials gives this renderer its own material instances, so edits bound to
            // the display affect only this renderer.
            foreach (var material in meshRenderer.materials)
            {
                characterModuleDisplay.BindMaterial(material, characterModulePrefab);
            }
        }

        public override bool IsSame(CharacterModule otherModule)
        {
            static Mesh GetMeshFromModule(CharacterModule module)
            {
                var meshFilter = module.GetComponent<MeshFilter>();
                if (meshFilter != null)
                {
                    return meshFilter.sharedMesh;
                }

                return null;
            }

            // Other module types never match, even if they carry a MeshFilter.
            if (otherModule is not MeshCharacterModule)
            {
                return false;
            }

            // Two mesh modules without a MeshFilter both yield null and count as the same.
            return GetMeshFromModule(this) == GetMeshFromModule(otherModule);
        }

        public override void ApplyToModel(ICharacterModelEditor characterModelEditor)
        {
            // localRotation holds Euler angles in degrees.
            characterModelEditor.AddMeshRenderer(meshRenderer, localPosition, Quaternion.Euler(localRotation),
                targetRigBone.Value);
        }

        public override CharacterModule InstantiatePrefabBasedOnInstance(CharacterModule sourceInstance)
        {
            return null;
        }
    }
}
