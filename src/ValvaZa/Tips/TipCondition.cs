/*
 * Holds one serialized slot for each tip condition type and chooses the active one by name.
 * conditionTypeName must equal the short type name of one of the fields, e.g.
 * "TipOnlyOnLevelsCondition" selects onlyOnLevelsCondition. IsMet finds it by reflection and
 * delegates to it.
 */
using System;
using System.Linq;
using UnityEngine;

namespace ValvaZa.Tips
{
   [Serializable]
   public class TipCondition
   {
      [SerializeField]
      private string conditionTypeName;
      [SerializeField]
      private TipMinimumLevelCondition minimumLevelCondition;
      [SerializeField]
      private TipContainsEnemyWithActionCondition containsEnemyWithActionCondition;
      [SerializeField]
      private TipOnlyOnLevelsCondition onlyOnLevelsCondition;
      [SerializeField]
      private TipContainsEnemyWhichCanParryCondition containsEnemyWhichCanParryCondition;

      public bool IsMet(Level level, LevelsManager levelsManager)
      {
         // With no type selected, the condition counts as not met, which also makes the whole tip
         // ineligible.
         if (string.IsNullOrEmpty(this.conditionTypeName))
            return false;
         // Scans this object's private instance fields whose type implements ITipCondition and
         // takes the first whose type name matches. It yields null if nothing matches or the
         // matched field is unset.
         ITipCondition fieldValue = this.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Where<System.Reflection.FieldInfo>((Func<System.Reflection.FieldInfo, bool>)(x => typeof(ITipCondition).IsAssignableFrom(x.FieldType))).ToList<System.Reflection.FieldInfo>().FirstOrDefault<System.Reflection.FieldInfo>((Func<System.Reflection.FieldInfo, bool>)(x => x.FieldType.Name == this.conditionTypeName))?.GetValue((object)this) as ITipCondition;
         if (fieldValue == null)
         {
            Debug.LogError((object)"Invalid or not selected tip condition type");
            return false;
         }
         return fieldValue.IsConditionMet(level, levelsManager);
      }
   }
}
