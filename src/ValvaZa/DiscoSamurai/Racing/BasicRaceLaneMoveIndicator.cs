/*
 * Road marker drawn by a decal that shows an icon, placed at a distance and lane chosen by the
 * caller, and switched to a correct or incorrect material after input.
 */
using ValvaZa.DiscoSamurai.Racing;
using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace ValvaZa.DiscoSamurai.Racing
{
    public class BasicRaceLaneMoveIndicator : RaceLaneMoveIndicator
    {
        [SerializeField] private Sprite icon;
        [SerializeField] private DecalProjector decalProjector;
        [SerializeField] private Material correctInputMaterial;
        [SerializeField] private Material incorrectInputMaterial;

        private void Start()
        {
            // Uses its own copy of the material so setting the icon doesn't change the shared
            // asset.
            decalProjector.material = Instantiate(decalProjector.material);
            RaceMoveIndicatorUtils.AssignSpriteToMaterial(decalProjector.material, icon);
        }

        public override void PlaceOnRoad(RaceWorld world, float distance, float lane)
        {
            world.PutInWorldAtPosition(gameObject, distance, lane);
        }

        public override void MarkCorrect()
        {
            // A fresh copy of the feedback material lacks the icon, so it is assigned again.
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
