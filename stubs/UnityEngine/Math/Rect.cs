// Stand-in for UnityEngine.Rect (Unity engine): a real 2D rectangle.
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace UnityEngine
{
    /// <summary>
    /// Unity's Rect also has center, min, max, Contains and Overlaps, which this stub lacks.
    /// </summary>
    [Serializable]
    public struct Rect : IEquatable<Rect>
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public Rect(Vector2 position, Vector2 size)
            : this(position.x, position.y, size.x, size.y)
        {
        }

        [JsonIgnore]
        public Vector2 position
        {
            get => new Vector2(x, y);
            set
            {
                x = value.x;
                y = value.y;
            }
        }

        [JsonIgnore]
        public Vector2 size
        {
            get => new Vector2(width, height);
            set
            {
                width = value.x;
                height = value.y;
            }
        }

        [JsonIgnore]
        public float xMin
        {
            get => x;
            set
            {
                var right = x + width;
                x = value;
                width = right - value;
            }
        }

        [JsonIgnore]
        public float yMin
        {
            get => y;
            set
            {
                var top = y + height;
                y = value;
                height = top - value;
            }
        }

        [JsonIgnore]
        public float xMax
        {
            get => x + width;
            set => width = value - x;
        }

        [JsonIgnore]
        public float yMax
        {
            get => y + height;
            set => height = value - y;
        }

        public static bool operator ==(Rect a, Rect b) => a.x == b.x && a.y == b.y && a.width == b.width && a.height == b.height;

        public static bool operator !=(Rect a, Rect b) => !(a == b);

        public bool Equals(Rect other) => x.Equals(other.x) && y.Equals(other.y) && width.Equals(other.width) && height.Equals(other.height);

        public override bool Equals(object other) => other is Rect r && Equals(r);

        public override int GetHashCode() => x.GetHashCode() ^ (width.GetHashCode() << 2) ^ (y.GetHashCode() >> 2) ^ (height.GetHashCode() >> 1);

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height);
        }
    }
}
