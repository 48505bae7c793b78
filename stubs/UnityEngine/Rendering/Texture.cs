// Stand-in for UnityEngine.Texture (Unity engine): size and sampling settings of an image.
namespace UnityEngine
{
    public enum FilterMode
    {
        Point,
        Bilinear
    }

    public abstract class Texture : Object
    {
        public virtual int width { get; set; }

        public virtual int height { get; set; }

        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }
}
