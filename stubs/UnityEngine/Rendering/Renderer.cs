// Stand-in for UnityEngine.Renderer and its common kinds (Unity engine): MeshRenderer,
// SkinnedMeshRenderer, SpriteRenderer and MeshFilter hold their materials, meshes and sprites.
// Nothing is drawn; bounds come from the mesh or sprite and the transform.
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] private Material[] sharedMaterialsValue = new Material[0];
        [SerializeField] private bool enabledValue = true;
        [SerializeField] private uint renderingLayerMaskValue = 1;
        [SerializeField] private ShadowCastingMode shadowCastingModeValue = ShadowCastingMode.On;
        [SerializeField] private Bounds localBoundsValue;
        private bool instanced;

        public bool enabled
        {
            get => enabledValue;
            set => enabledValue = value;
        }

        public uint renderingLayerMask
        {
            get => renderingLayerMaskValue;
            set => renderingLayerMaskValue = value;
        }

        public ShadowCastingMode shadowCastingMode
        {
            get => shadowCastingModeValue;
            set => shadowCastingModeValue = value;
        }

        public Material sharedMaterial
        {
            get => sharedMaterialsValue.FirstOrDefault();
            set => sharedMaterials = new[] { value };
        }

        public Material[] sharedMaterials
        {
            get => (Material[])sharedMaterialsValue.Clone();
            set
            {
                sharedMaterialsValue = (Material[])value.Clone();
                instanced = false;
            }
        }

        // Reading the material gives this renderer its own copies, as in the engine.
        public Material material
        {
            get => materials.FirstOrDefault();
            set => sharedMaterial = value;
        }

        public Material[] materials
        {
            get
            {
                if (!instanced)
                {
                    sharedMaterialsValue = sharedMaterialsValue.Select(m => m == null ? null : Instantiate(m)).ToArray();
                    instanced = true;
                }
                return (Material[])sharedMaterialsValue.Clone();
            }
            set => sharedMaterials = value;
        }

        public virtual Bounds localBounds
        {
            get => localBoundsValue;
            set => localBoundsValue = value;
        }

        public Bounds bounds => transform.TransformBounds(localBounds);
    }

    public class MeshRenderer : Renderer
    {
        public override Bounds localBounds
        {
            get => GetComponent<MeshFilter>()?.sharedMesh?.bounds ?? base.localBounds;
            set => base.localBounds = value;
        }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        [SerializeField] private Mesh sharedMeshValue;

        public Mesh sharedMesh
        {
            get => sharedMeshValue;
            set => sharedMeshValue = value;
        }
    }

    public class SpriteRenderer : Renderer
    {
        [SerializeField] private Sprite spriteValue;
        [SerializeField] private Color colorValue = Color.white;

        public Sprite sprite
        {
            get => spriteValue;
            set => spriteValue = value;
        }

        public Color color
        {
            get => colorValue;
            set => colorValue = value;
        }

        public override Bounds localBounds
        {
            get => sprite != null ? sprite.bounds : base.localBounds;
            set => base.localBounds = value;
        }
    }

    public sealed class MeshFilter : Component
    {
        [SerializeField] private Mesh sharedMeshValue;

        public Mesh sharedMesh
        {
            get => sharedMeshValue;
            set => sharedMeshValue = value;
        }
    }
}
