/*
 * Describes one tip: its localized text, an importance that TipsProvider turns into a selection
 * weight of 1 + importance, and conditions that must all hold. An empty condition list makes the
 * tip always eligible.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;

namespace ValvaZa.Tips
{
   [Serializable]
   public class TipDefinition
   {
      [SerializeField]
      private LocalizedString localizedString;
      [SerializeField]
      private int importance;
      [SerializeField]
      private List<TipCondition> conditions;

      public LocalizedString LocalizedString
      {
         get
         {
            return this.localizedString;
         }
      }

      public int Importance
      {
         get
         {
            return this.importance;
         }
      }

      public IReadOnlyList<TipCondition> Conditions
      {
         get
         {
            return this.conditions;
         }
      }
   }
}
