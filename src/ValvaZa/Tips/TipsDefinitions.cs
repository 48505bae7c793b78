/*
 * Holds the serialized list of tips and exposes a read-only view of it to TipsProvider.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ValvaZa.Tips
{
   public class TipsDefinitions : MonoBehaviour
   {
      [SerializeField]
      private List<TipDefinition> tipsDefinitions;

      public IReadOnlyList<TipDefinition> Tips
      {
         get
         {
            return this.tipsDefinitions;
         }
      }
   }
}
