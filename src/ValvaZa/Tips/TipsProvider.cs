/*
 * Picks a tip for a level from the configured definitions and keeps the last ten results, nulls
 * included, so that recent tips are chosen less often. Fetch catches any failure, records the
 * choice and trims the history. GetTipToFetch filters the tips by their conditions and prefers
 * tips that are not in the history, weighted by importance. When every eligible tip is in the
 * history, each weight is scaled down by how recently that tip was shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Utility;
using UnityEngine;

namespace ValvaZa.Tips
{
   public class TipsProvider : MonoBehaviour
   {
      [SerializeField]
      private TipsDefinitions tipsDefinitions;
      [SerializeField]
      private LevelsManager levelsManager;
      private LinkedList<TipDefinition> tipsHistory = new LinkedList<TipDefinition>();
      private const int HistoryLimit = 10;

      public TipDefinition Fetch(Level level)
      {
         TipDefinition tipToFetch;
         try
         {
            // Any exception from condition checks or selection is logged and turned into a null
            // tip rather than propagated.
            tipToFetch = this.GetTipToFetch(level);
         }
         catch (Exception ex)
         {
            Debug.LogError((object)("Failed to fetch a tip: " + ex.Message));
            tipToFetch = null;
         }
         // Newest entries sit at the front, and null results are stored too, which shifts the
         // positions used for devaluation.
         this.tipsHistory.AddFirst(tipToFetch);
         if (this.tipsHistory.Count > HistoryLimit)
            this.tipsHistory.RemoveLast();
         return tipToFetch;
      }

      private TipDefinition GetTipToFetch(Level level)
      {
         TipDefinition[] eligibleTips = ((IEnumerable<TipDefinition>)this.tipsDefinitions.Tips).Where<TipDefinition>((Func<TipDefinition, bool>)(t => ((IEnumerable<TipCondition>)t.Conditions).All<TipCondition>((Func<TipCondition, bool>)(x => x.IsMet(level, this.levelsManager))))).ToArray<TipDefinition>();
         if (eligibleTips.Length == 0)
            return null;
         // A single eligible tip is returned even if it was just shown.
         if (eligibleTips.Length == 1)
            return eligibleTips[0];
         TipDefinition[] tipsNotInHistory = ((IEnumerable<TipDefinition>)eligibleTips).Where<TipDefinition>((Func<TipDefinition, bool>)(t => !this.tipsHistory.Contains(t))).ToArray<TipDefinition>();
         // Unseen tips win outright, with weight 1 + Importance, so importance 0 still gives
         // weight 1.
         if (tipsNotInHistory.Length != 0)
            return RandomUtility.RandomElementWeighted<TipDefinition>((IReadOnlyList<TipDefinition>)tipsNotInHistory, (Func<TipDefinition, float>)(t => 1f + (float)t.Importance));
         Dictionary<TipDefinition, float> tipsHistoryDevaluation = new Dictionary<TipDefinition, float>();
         int historyPosition = -1;
         // Only the newest occurrence of each tip is scored. Position 0, the newest, gets 0 and
         // the oldest gets 1, squared, so with 10 entries a tip at position 3 gets (3/9)² ≈ 0.111.
         // Reaching here means at least two distinct eligible tips are in the history, so Count -
         // 1 is never zero.
         foreach (TipDefinition historyTip in this.tipsHistory)
         {
            ++historyPosition;
            if (historyTip != null && !tipsHistoryDevaluation.ContainsKey(historyTip))
            {
               float normalizedPosition = (float)historyPosition / ((float)this.tipsHistory.Count - 1f);
               tipsHistoryDevaluation[historyTip] = normalizedPosition * normalizedPosition;
            }
         }
         // Every eligible tip is in the history at this point, so the dictionary lookup finds each
         // one. For example, importance 2 at position 3 gives 3 × 0.111 ≈ 0.333.
         Dictionary<TipDefinition, float> tipsWeights = ((IEnumerable<TipDefinition>)eligibleTips).ToDictionary<TipDefinition, TipDefinition, float>((Func<TipDefinition, TipDefinition>)(t => t), (Func<TipDefinition, float>)(t => (1f + (float)t.Importance) * tipsHistoryDevaluation[t]));
         // If the total weight is zero or below (e.g. the only eligible tips were the most recent
         // entries), no tip is returned.
         return (double)((IEnumerable<float>)tipsWeights.Values).Sum() <= 0.0 ? null : RandomUtility.RandomElementWeighted<TipDefinition>((IReadOnlyList<TipDefinition>)eligibleTips, (Func<TipDefinition, float>)(t => tipsWeights[t]));
      }
   }
}
