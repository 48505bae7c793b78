using System.Collections.Generic;
using System.Linq;
using CharacterCreation;
using DG.Tweening;
using UnityEngine;
using Xunit;

namespace MibeNo.Tests
{
    /// <summary>
    /// Swappable character parts (CharacterCreation). Nothing in this repository applies them yet:
    /// the character editor and the module display they are written for are not part of it, so a
    /// recording editor and display stand where those would be. Parts are prefabs copied into
    /// place, as a character editor would instantiate them.
    /// </summary>
    public class CharacterCreationTests : EngineTest
    {
        private class Recorder : ICharacterModelEditor, ICharacterModuleDisplay
        {
            public readonly List<SkinnedMeshRenderer> Skinned = new List<SkinnedMeshRenderer>();
            public readonly List<(MeshRenderer renderer, Vector3 position, Quaternion rotation, RigBone bone)> Rigid = new List<(MeshRenderer, Vector3, Quaternion, RigBone)>();
            public readonly List<(Material material, CharacterModule prefab)> Bound = new List<(Material, CharacterModule)>();

            public void AddSkinnedMeshRenderer(SkinnedMeshRenderer skinnedMeshRenderer) => Skinned.Add(skinnedMeshRenderer);

            public void AddMeshRenderer(MeshRenderer meshRenderer, Vector3 localPosition, Quaternion localRotation, RigBone targetBoneType) =>
                Rigid.Add((meshRenderer, localPosition, localRotation, targetBoneType));

            public void BindMaterial(Material material, CharacterModule characterModulePrefab) => Bound.Add((material, characterModulePrefab));
        }

        private readonly Transform prefabs;

        public CharacterCreationTests()
        {
            var holder = new GameObject("Parts");
            holder.SetActive(false);
            prefabs = holder.transform;
        }

        /// <summary>
        /// A part prefab as authored: a mesh with its renderer and materials, and the module.
        /// </summary>
        private T Part<T>(string name, Mesh mesh, params string[] materials) where T : CharacterModule
        {
            var go = new GameObject(name);
            go.transform.SetParent(prefabs, false);
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            go.AddComponent<MeshRenderer>().sharedMaterials = materials.Select(x => new Material((Shader)null) { name = x }).ToArray();
            return go.AddComponent<T>();
        }

        [Fact]
        public void PartsAreAppliedToTheModelAsASkinnedRendererKeepingTheirMaterialsOrAsAMeshAtTheirBone()
        {
            var recorder = new Recorder();
            var jacketMesh = new Mesh();
            var jacketPrefab = Part<SkinnedMeshCharacterModule>("Jacket", jacketMesh, "Cloth", "Buttons");
            var hatPrefab = Part<MeshCharacterModule>("Hat", new Mesh(), "Felt");
            var head = ScriptableObject.CreateInstance<RigBoneSO>();
            Set(head, "Value", RigBone.Head);
            Set(hatPrefab, "targetRigBone", head);
            Set(hatPrefab, "localPosition", new Vector3(0, 0.2f, 0));
            Set(hatPrefab, "localRotation", new Vector3(0, 90, 0));

            // The parts are made during a frame, as the game makes them, where a removal waits for
            // the frame's end.
            SkinnedMeshCharacterModule jacket = null;
            MeshCharacterModule hat = null;
            DOVirtual.DelayedCall(0f, () =>
            {
                jacket = Object.Instantiate(jacketPrefab);
                hat = Object.Instantiate(hatPrefab);
                jacket.ApplyToModel(recorder);
                hat.ApplyToModel(recorder);
                jacket.BindToUI(recorder, jacketPrefab);
            });
            EngineLoop.RunFrame(1f / 60f);

            // The skinned part's mesh renderer is swapped for a skinned one with its mesh and
            // materials, which the model takes over and the display binds to the prefab.
            SkinnedMeshRenderer skinned = Assert.Single(recorder.Skinned);
            Assert.Same(jacket.GetComponent<SkinnedMeshRenderer>(), skinned);
            Assert.Null(jacket.GetComponent<MeshRenderer>());
            Assert.Same(jacketMesh, skinned.sharedMesh);
            Assert.Equal(new[] { "Cloth", "Buttons" }, skinned.sharedMaterials.Select(x => x.name.Replace("(Clone)", "").Trim()));
            Assert.Equal(skinned.sharedMaterials, recorder.Bound.Select(x => x.material));
            Assert.All(recorder.Bound, x => Assert.Same(jacketPrefab, x.prefab));

            // The rigid part keeps its mesh renderer and is placed at its bone with its offset.
            var rigid = Assert.Single(recorder.Rigid);
            Assert.Same(hat.GetComponent<MeshRenderer>(), rigid.renderer);
            Assert.Equal((new Vector3(0, 0.2f, 0), RigBone.Head), (rigid.position, rigid.bone));
            Assert.Equal(90f, rigid.rotation.eulerAngles.y, 3);
        }

        /// <summary>
        /// A part is the same as another of its own kind with the same mesh; a skinned part swapped
        /// from a mesh renderer compares by the mesh it was authored with.
        /// </summary>
        [Theory]
        [InlineData(true, true, true, true)]
        [InlineData(true, true, false, false)]
        [InlineData(true, false, true, false)]
        [InlineData(false, false, true, true)]
        [InlineData(false, false, false, false)]
        [InlineData(false, true, true, false)]
        public void APartIsTheSameAsAnotherOfItsKindWithTheSameMesh(bool skinned, bool otherSkinned, bool sameMesh, bool same)
        {
            var mesh = new Mesh();
            CharacterModule Make(bool isSkinned, Mesh partMesh) => isSkinned
                ? Object.Instantiate(Part<SkinnedMeshCharacterModule>("Skinned part", partMesh))
                : Part<MeshCharacterModule>("Mesh part", partMesh);

            CharacterModule part = Make(skinned, mesh);
            CharacterModule other = Make(otherSkinned, sameMesh ? mesh : new Mesh());

            EngineLoop.RunFrame(1f / 60f);

            Assert.Equal(same, part.IsSame(other));
        }
    }
}
