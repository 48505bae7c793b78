// Stand-in for UnityEngine.Texture2D (Unity engine): a CPU-side image whose pixels are really kept.
namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8 = 1,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5
    }

    public class Texture2D : Texture
    {
        private Color[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            format = textureFormat;
            Reinitialize(width, height);
        }

        public TextureFormat format { get; private set; }

        public bool isReadable => true;

        public bool Reinitialize(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
            return true;
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < width && y < height)
            {
                pixels[y * width + x] = Stored(color);
            }
        }

        public Color GetPixel(int x, int y) => pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];

        public void SetPixels(Color[] colors)
        {
            for (var i = 0; i < pixels.Length && i < colors.Length; i++)
            {
                pixels[i] = Stored(colors[i]);
            }
        }

        public Color[] GetPixels() => (Color[])pixels.Clone();

        // Uploads to the GPU in the engine; there is no GPU here.
        public void Apply()
        {
        }

        // An alpha-only texture keeps only the alpha channel, as the format does.
        private Color Stored(Color color) => format == TextureFormat.Alpha8 ? new Color(1f, 1f, 1f, color.a) : color;

        internal override Object CloneAsset()
        {
            var copy = (Texture2D)base.CloneAsset();
            copy.pixels = (Color[])pixels.Clone();
            return copy;
        }
    }
}
