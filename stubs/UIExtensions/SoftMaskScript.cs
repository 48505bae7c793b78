// Stand-in for SoftMaskScript (Unity UI Extensions): a graphic's soft alpha mask. It holds its mask
// settings; nothing is drawn here.
namespace UnityEngine.UI.Extensions
{
    public class SoftMaskScript : MonoBehaviour
    {
        [SerializeField] private Texture alphaMask;
        [SerializeField] private bool flipAlphaMask;

        public Texture AlphaMask
        {
            get => alphaMask;
            set => alphaMask = value;
        }

        public bool FlipAlphaMask
        {
            get => flipAlphaMask;
            set => flipAlphaMask = value;
        }
    }
}
