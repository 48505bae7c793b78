// Stand-in for UnityEngine.RenderTexture (Unity engine): a render target that holds its size.
namespace UnityEngine
{
    public class RenderTexture : Texture
    {
        private bool created;

        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
        }

        public int depth { get; set; }

        // The render target that ReadPixels reads from; null means the screen.
        public static RenderTexture active { get; set; }

        public bool Create()
        {
            created = true;
            return true;
        }

        public bool IsCreated() => created;

        public void Release()
        {
            created = false;
        }
    }
}
