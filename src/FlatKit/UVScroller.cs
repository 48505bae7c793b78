/*
 * Scrolls a material's main texture offset each frame at a fixed rate per axis, and restores the
 * offset captured at Start when the component is disabled.
 */
using UnityEngine;

namespace FlatKit
{
    public class UvScroller : MonoBehaviour {
        public Material targetMaterial;
        public float speedX;
        public float speedY;

        private Vector2 offset;
        private Vector2 initOffset;

        void Start() {
            offset = targetMaterial.mainTextureOffset;
            initOffset = targetMaterial.mainTextureOffset;
        }

        void OnDisable() {
            targetMaterial.mainTextureOffset = initOffset;
        }

        void Update() {
            // Scaling by deltaTime gives units per second: with speedX at 0.5, the offset moves
            // 0.5 in X each second.
            offset.x += speedX * Time.deltaTime;
            offset.y += speedY * Time.deltaTime;
            targetMaterial.mainTextureOffset = offset;
        }
    }
}
