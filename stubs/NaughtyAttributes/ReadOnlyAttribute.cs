// Stand-in for NaughtyAttributes.ReadOnlyAttribute (NaughtyAttributes, asset store): shows a field
// in the inspector without letting it be edited. Attribute only.
using System;
using UnityEngine;

namespace NaughtyAttributes
{
    [AttributeUsage(AttributeTargets.Field)]
    public class ReadOnlyAttribute : PropertyAttribute
    {
    }
}
