// Stand-in for NaughtyAttributes.HideIfAttribute (NaughtyAttributes, asset store): hides a field in
// the inspector while the named member is true. Attribute only; it keeps the condition's name.
using System;
using UnityEngine;

namespace NaughtyAttributes
{
    [AttributeUsage(AttributeTargets.Field)]
    public class HideIfAttribute : PropertyAttribute
    {
        public HideIfAttribute(string condition)
        {
            Condition = condition;
        }

        public string Condition { get; }
    }
}
