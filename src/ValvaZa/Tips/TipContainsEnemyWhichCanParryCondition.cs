/*
 * Is met only for a DefaultLevel in which some enemy, in any enemies group of any combat group,
 * can parry a light attack.
 */
using System;
using System.Linq;
using UnityEngine;

namespace ValvaZa.Tips
{
   [Serializable]
   public class TipContainsEnemyWhichCanParryCondition : ITipCondition
   {
      public bool IsConditionMet(Level level, LevelsManager levelsManager)
      {
         if (level is DefaultLevel defaultLevel)
            return defaultLevel.LevelConfig.CombatGroups.Any<LevelConfig.CombatGroup>((Func<LevelConfig.CombatGroup, bool>)(combatGroup => combatGroup.EnemiesGroups.Any<LevelConfig.EnemiesGroup>((Func<LevelConfig.EnemiesGroup, bool>)(x => x.EnemySpawnDatas.Any<LevelConfig.EnemySpawnData>((Func<LevelConfig.EnemySpawnData, bool>)(a => a.EnemyDefinition.CanParryLightAttack()))))));
         // Levels that are not DefaultLevel never satisfy this condition.
         return false;
      }
   }
}
