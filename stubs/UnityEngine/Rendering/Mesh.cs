// Stand-in for UnityEngine.Mesh (Unity engine): vertices and triangles, with bounds worked out
// from the vertices.
using System.Linq;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        private Vector3[] verticesValue = new Vector3[0];

        public Vector3[] vertices
        {
            get => (Vector3[])verticesValue.Clone();
            set
            {
                verticesValue = (Vector3[])value.Clone();
                RecalculateBounds();
            }
        }

        public int[] triangles { get; set; } = new int[0];

        public Vector2[] uv { get; set; } = new Vector2[0];

        public int vertexCount => verticesValue.Length;

        public Bounds bounds { get; set; }

        public void RecalculateBounds()
        {
            if (verticesValue.Length == 0)
            {
                bounds = new Bounds();
                return;
            }
            var b = new Bounds(verticesValue[0], Vector3.zero);
            foreach (var v in verticesValue.Skip(1))
            {
                b.Encapsulate(v);
            }
            bounds = b;
        }

        internal override Object CloneAsset()
        {
            var copy = (Mesh)base.CloneAsset();
            copy.verticesValue = (Vector3[])verticesValue.Clone();
            copy.triangles = (int[])triangles.Clone();
            copy.uv = (Vector2[])uv.Clone();
            return copy;
        }
    }
}
