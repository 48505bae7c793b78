/*
 * Payload of a summon-enemies boss event: the enemy definitions to summon and the boss action
 * definitions, both edited in the inspector and returned as arrays.
 */
using System;
using UnityEngine;

namespace ValvaZa.DiscoSamurai.BossFights
{
    [Serializable]
    public class BossFightSummonEnemiesEvent
    {
        [SerializeField]
        private EnemyDefinition[] enemies;

        [SerializeField]
        private EnemySequencesSystem.EnemyActionDefinition[] bossActions;

        public EnemyDefinition[] Enemies => enemies;

        public EnemySequencesSystem.EnemyActionDefinition[] BossActions => bossActions;
    }
}
