/*
 * Holds the serialized grenade spawn steps of a boss event and exposes them in order as an
 * IReadOnlyList.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ValvaZa.DiscoSamurai.BossFights
{
    [Serializable]
    public class BossFightGrenadesSpawnEvent
    {
        [SerializeField]
        private GrenadesSpawnStep[] steps;

        public IReadOnlyList<GrenadesSpawnStep> Steps => steps;
    }
}
