/*
 * Declares adding skinned meshes to a character model, and adding static meshes placed at a local
 * pose on a rig bone.
 */
using UnityEngine;

namespace CharacterCreation
{
    public interface ICharacterModelEditor
    {
        void AddSkinnedMeshRenderer(SkinnedMeshRenderer skinnedMeshRenderer);
        void AddMeshRenderer(MeshRenderer meshRenderer, Vector3 localPosition, Quaternion localRotation, RigBone targetBoneType);
    }
}
