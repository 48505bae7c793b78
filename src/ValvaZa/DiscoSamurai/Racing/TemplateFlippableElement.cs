/*
 * Randomly mirrors a template part on selected axes whenever a copy is made.
 */
using UnityEngine;

namespace ValvaZa.DiscoSamurai.Racing
{
    public class TemplateFlippableElement : TemplateElement
    {
        [Header("Randomized flip")]
        [SerializeField]
        private bool flipX;
        [SerializeField]
        private bool flipY;
        [SerializeField]
        private bool flipZ;
            
        public override void OnTemplateInstantiate()
        {
            // Each enabled axis is negated independently with even odds by multiplying the current
            // scale; e.g. flipX alone leaves x at either 1 or -1 times its value.
            transform.localScale = new Vector3
            (
                transform.localScale.x * (flipX && Random.value > .5f ? -1 : 1 ),
                transform.localScale.y * (flipY && Random.value > .5f ? -1 : 1),
                transform.localScale.z * (flipZ && Random.value > .5f ? -1 : 1)
            );
        }
    }
}
