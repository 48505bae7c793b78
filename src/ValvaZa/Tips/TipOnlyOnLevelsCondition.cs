/*
 * Is met only when the level is one of the configured levels.
 */
using System;
using System.Linq;
using UnityEngine;

namespace ValvaZa.Tips
{
   [Serializable]
   public class TipOnlyOnLevelsCondition : ITipCondition
   {
      [SerializeField]
      private Level[] levels;

      public bool IsConditionMet(Level level, LevelsManager levelsManager)
      {
         return this.levels.Contains<Level>(level);
      }
   }
}
