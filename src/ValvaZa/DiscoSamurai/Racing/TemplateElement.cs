/*
 * Base for parts of a road segment template that adjust themselves each time the segment is
 * copied.
 */
using UnityEngine;

namespace ValvaZa.DiscoSamurai.Racing
{
    public abstract class TemplateElement : MonoBehaviour
    {
        public abstract void OnTemplateInstantiate();
    }
}
