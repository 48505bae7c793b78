// Stand-in for UnityEngine.Sprite (Unity engine): a rectangle of a texture with a pivot.
namespace UnityEngine
{
    public sealed class Sprite : Object
    {
        private Sprite()
        {
        }

        public Texture2D texture { get; private set; }

        public Rect rect { get; private set; }

        public Rect textureRect => rect;

        // The pivot in pixels from the rectangle's bottom-left corner, as the engine gives it.
        public Vector2 pivot { get; private set; }

        public float pixelsPerUnit { get; private set; }

        public Bounds bounds => new Bounds(
            new Vector3((rect.width / 2f - pivot.x) / pixelsPerUnit, (rect.height / 2f - pivot.y) / pixelsPerUnit),
            new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit));

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            return new Sprite
            {
                texture = texture,
                rect = rect,
                pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                pixelsPerUnit = pixelsPerUnit,
                name = texture?.name ?? ""
            };
        }
    }
}
