/*
 * Collects the road segment, regular obstacle and jump obstacle templates placed under this object
 * into arrays that RaceWorld draws from, and exposes the background definition. Awake gathers the
 * templates once, including inactive children. The serialized, hidden initialized flag makes later
 * Awakes skip the search and keep the stored arrays, and so do copies that carry the flag.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ValvaZa.DiscoSamurai.Racing
{
    public class RaceWorldConfig : MonoBehaviour
    {
        [SerializeField] private GameplayBackgrounds.ParalaxBackgroundDefinition backgroundDefinition;
        
        [SerializeField]
        [HideInInspector]
        private bool initialized = false;

        [SerializeField]
        private Transform roadSegmentTemplatesParent = null;
        [SerializeField]
        [HideInInspector]
        private RoadSegmentTemplate[] roadSegmentTemplates = null;

        [SerializeField]
        private Transform regularObstacleTemplatesParent = null;
        [SerializeField]
        [HideInInspector]
        private RegularObstacleTemplate[] regularObstacleTemplates = null;

        [SerializeField]
        private Transform jumpObstacleTemplatesParent = null;
        [SerializeField]
        [HideInInspector]
        private RegularObstacleTemplate[] jumpObstacleTemplates;
        
        public GameplayBackgrounds.ParalaxBackgroundDefinition BackgroundDefinition => backgroundDefinition;
        public IReadOnlyList<RoadSegmentTemplate> RoadSegmentTemplates => roadSegmentTemplates;
        public IReadOnlyList<RegularObstacleTemplate> RegularObstacleTemplates => regularObstacleTemplates;
        public IReadOnlyList<RegularObstacleTemplate> JumpObstacleTemplates => jumpObstacleTemplates;

        /// <summary>
        /// Road templates are searched across every child of this object; obstacle templates are
        /// searched only under their respective parents.
        /// </summary>
        private void Awake()
        {
            if (initialized) return;
            initialized = true;
            
            roadSegmentTemplates = GetComponentsInChildren<RoadSegmentTemplate>(true);
            regularObstacleTemplates = regularObstacleTemplatesParent.GetComponentsInChildren<RegularObstacleTemplate>(true);
            jumpObstacleTemplates = jumpObstacleTemplatesParent.GetComponentsInChildren<RegularObstacleTemplate>(true);
        }
    }
}
