using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace ValvaZa.DiscoSamurai.Racing
{
    /// <summary>
    /// Road decal showing the glyph of the input bound to a race move. Without a glyph (an unbound
    /// action) the decal is hidden.
    /// </summary>
    public class RoadInputIndicator : MonoBehaviour
    {
        [SerializeField] private DecalProjector decalProjector;

        private Material material;

        public void SetSprite(Sprite sprite)
        {
            if (sprite == null)
            {
                decalProjector.enabled = false;
                return;
            }

            // The shared material is copied once, so each indicator shows its own glyph.
            if (material == null)
            {
                material = Instantiate(decalProjector.material);
                decalProjector.material = material;
            }

            RaceMoveIndicatorUtils.AssignSpriteToMaterial(material, sprite);
            decalProjector.enabled = true;
        }
    }
}
