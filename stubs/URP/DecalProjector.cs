// Stand-in for UnityEngine.Rendering.Universal.DecalProjector (Universal Render Pipeline): a decal
// component holding its material, projection size and fade factor (0 to 1); nothing is projected.
namespace UnityEngine.Rendering.Universal
{
    public class DecalProjector : MonoBehaviour
    {
        [SerializeField]
        private Material m_Material;

        [SerializeField]
        private Vector3 m_Size = new Vector3(1f, 1f, 1f);

        [SerializeField]
        private float m_FadeFactor = 1f;

        public Material material
        {
            get => m_Material;
            set => m_Material = value;
        }

        public Vector3 size
        {
            get => m_Size;
            set => m_Size = value;
        }

        public float fadeFactor
        {
            get => m_FadeFactor;
            set => m_FadeFactor = Mathf.Clamp01(value);
        }
    }
}
