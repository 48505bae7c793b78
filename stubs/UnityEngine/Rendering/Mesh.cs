// Stand-in for UnityEngine.Mesh (Unity engine): triangles, UVs and bounds, kept as set.
namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        public int[] triangles { get; set; } = new int[0];

        public Vector2[] uv { get; set; } = new Vector2[0];

        public Bounds bounds { get; set; }

        internal override Object CloneAsset()
        {
            var copy = (Mesh)base.CloneAsset();
            copy.triangles = (int[])triangles.Clone();
            copy.uv = (Vector2[])uv.Clone();
            return copy;
        }
    }
}
