/*
 * One step of a grenade spawn sequence. It pairs a step type with the grenade groups to spawn;
 * both are set in the inspector, and the list is exposed as IReadOnlyList.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ValvaZa.DiscoSamurai.BossFights
{
    [Serializable]
    public class GrenadesSpawnStep
    {
        [SerializeField]
        private GrenadesSpawnStepType stepType;

        [SerializeField]
        private List<BossGrenadesGroup> groupsToSpawn;

        public GrenadesSpawnStepType StepType => stepType;

        public IReadOnlyList<BossGrenadesGroup> GroupsToSpawn => groupsToSpawn;
    }
}
