// Stand-in for UnityEngine.Light and LightType (Unity engine): a component holding its kind and
// intensity; nothing is lit.
namespace UnityEngine
{
    public enum LightType
    {
        Directional = 1,
        Point = 2
    }

    public sealed class Light : Behaviour
    {
        [SerializeField] private LightType typeValue = LightType.Point;
        [SerializeField] private float intensityValue = 1f;

        public LightType type
        {
            get => typeValue;
            set => typeValue = value;
        }

        public float intensity
        {
            get => intensityValue;
            set => intensityValue = value;
        }
    }
}
