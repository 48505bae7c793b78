/*
 * Road marker like the lane variant, but placed in the lane set on the component (default 1); its
 * decal shows an icon and switches material on correct or incorrect input.
 */
using ValvaZa.DiscoSamurai.Racing;
using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace ValvaZa.DiscoSamurai.Racing
{
    public class BasicRaceMoveIndicator : RaceMoveIndicator
    {
        [SerializeField] private float lane = 1;
        [SerializeField] private Sprite icon;
        [SerializeField] private DecalProjector decalProjector;
        [SerializeField] private Material correctInputMaterial;
        [SerializeField] private Material incorrectInputMaterial;

        private void Start()
        {
            // Material copy for this instance, so the icon stays local to this marker.
            decalProjector.material = Instantiate(decalProjector.material);
            RaceMoveIndicatorUtils.AssignSpriteToMaterial(decalProjector.material, icon);
        }

        public override void PlaceOnRoad(RaceWorld world, float distance)
        {
            // Only the distance comes from the caller; the lane is the serialized field.
            world.PutInWorldAtPosition(gameObject, distance, lane);
        }

        public override void MarkCorrect()
        {
            // Each mark instantiates a new material and applies the icon again, since the new copy
            // does not carry it.
            decalProjector.material = Instantiate(correctInputMaterial);
            RaceMoveIndicatorUtils.AssignSpriteToMaterial(decalProjector.material, icon);
        }

        public override void MarkIncorrect()
        {
            decalProjector.material = Instantiate(incorrectInputMaterial);
            RaceMoveIndicatorUtils.AssignSpriteToMaterial(decalProjector.material, icon);
        }
    }
}
