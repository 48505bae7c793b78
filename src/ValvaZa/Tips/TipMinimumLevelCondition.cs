/*
 * Is met when the level appears at or after minimumLevel in levelsManager.Levels. For example,
 * index 3 against a minimum at index 2 passes, and a level missing from the list gets index -1.
 */
using System;
using System.Linq;
using UnityEngine;

namespace ValvaZa.Tips
{
   [Serializable]
   public class TipMinimumLevelCondition : ITipCondition
   {
      [SerializeField]
      private Level minimumLevel;

      public bool IsConditionMet(Level level, LevelsManager levelsManager)
      {
         return levelsManager.Levels.ToList<Level>().IndexOf(level) >= levelsManager.Levels.ToList<Level>().IndexOf(this.minimumLevel);
      }
   }
}
