// Stand-in for UnityEngine.Renderer and its common kinds (Unity engine): MeshRenderer,
// SkinnedMeshRenderer, SpriteRenderer and MeshFilter hold their materials, meshes and sprites.
// Nothing is drawn; bounds come from the mesh or sprite and the transform.
using System.Linq;

namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material[] sharedMaterialsValue = new Material[0];
        private bool instanced;

        public bool enabled { get; set; } = true;

        public uint renderingLayerMask { get; set; } = 1;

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

        public virtual Bounds localBounds { get; set; }

        public Bounds bounds
        {
            get
            {
                var local = localBounds;
                var world = new Bounds(transform.TransformPoint(local.center), Vector3.zero);
                foreach (var x in new[] { -1f, 1f })
                foreach (var y in new[] { -1f, 1f })
                foreach (var z in new[] { -1f, 1f })
                {
                    world.Encapsulate(transform.TransformPoint(local.center + Vector3.Scale(local.extents, new Vector3(x, y, z))));
                }
                return world;
            }
        }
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
        public Mesh sharedMesh { get; set; }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }

        public Color color { get; set; } = Color.white;

        public override Bounds localBounds
        {
            get => sprite != null ? sprite.bounds : base.localBounds;
            set => base.localBounds = value;
        }
    }

    public sealed class MeshFilter : Component
    {
        private Mesh meshValue;

        public Mesh sharedMesh { get; set; }

        // Reading the mesh gives this filter its own copy, as in the engine.
        public Mesh mesh
        {
            get
            {
                if (meshValue == null && sharedMesh != null)
                {
                    meshValue = Instantiate(sharedMesh);
                    sharedMesh = meshValue;
                }
                return meshValue;
            }
            set => sharedMesh = meshValue = value;
        }
    }
}
