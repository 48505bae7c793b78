/*
 * Is met only for a DefaultLevel that spawns at least one enemy whose definition contains the
 * configured action.
 */
using System;
using System.Linq;
using UnityEngine;

namespace ValvaZa.Tips
{
   [Serializable]
   public class TipContainsEnemyWithActionCondition : ITipCondition
   {
      [SerializeField]
      private EnemySequencesSystem.EnemyActionDefinition actionDefinition;

      public bool IsConditionMet(Level level, LevelsManager levelsManager)
      {
         // Searches every enemy spawn in every enemies group of every combat group, and stops at
         // the first match.
         return !(level is DefaultLevel defaultLevel) ? false : defaultLevel.LevelConfig.CombatGroups.Any<LevelConfig.CombatGroup>((Func<LevelConfig.CombatGroup, bool>)(combatGroup => combatGroup.EnemiesGroups.Any<LevelConfig.EnemiesGroup>((Func<LevelConfig.EnemiesGroup, bool>)(x => x.EnemySpawnDatas.Any<LevelConfig.EnemySpawnData>((Func<LevelConfig.EnemySpawnData, bool>)(a => a.EnemyDefinition.ContainsAction(this.actionDefinition)))))));
      }
   }
}
