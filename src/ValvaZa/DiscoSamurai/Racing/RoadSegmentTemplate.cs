/*
 * Acts as a hidden prototype road segment. Awake caches the active TemplateElement children and
 * disables the object. InstantiateTemplate clones it beside itself, activates the clone, lets each
 * element randomise it and attaches a RoadSegment with this length.
 */
using UnityEngine;

namespace ValvaZa.DiscoSamurai.Racing
{
    public class RoadSegmentTemplate : MonoBehaviour
    {
        [SerializeField]
        private float length = 20f;
        [SerializeField]
        private float priority = 1f;
        [SerializeField]
        [HideInInspector]
        private bool initialized;
        [SerializeField]
        [HideInInspector]
        private TemplateElement[] templateElements;

        public float Priority => priority;

        /// <summary>
        /// initialized and templateElements are serialized, so a clone arrives with the flag set
        /// and its own elements already listed. Its Awake returns early, and the clone stays
        /// active.
        /// </summary>
        private void Awake()
        {
            if (initialized) return;
            initialized = true;

            templateElements = GetComponentsInChildren<TemplateElement>();
            gameObject.SetActive(false);
        }

        public RoadSegment InstantiateTemplate()
        {
            RoadSegmentTemplate roadSegmentTemplate = Instantiate(this, transform.parent);
            roadSegmentTemplate.gameObject.SetActive(true);

            foreach (var templateElement in roadSegmentTemplate.templateElements)
            {
                templateElement.OnTemplateInstantiate();
            }
            
            RoadSegment roadSegment = roadSegmentTemplate.gameObject.AddComponent<RoadSegment>();
            roadSegment.Init(length);
            
            return roadSegment;
        }
    }
}
