// Stand-in for NaughtyAttributes.FoldoutAttribute (NaughtyAttributes, asset store): groups a field
// under a named inspector foldout. Attribute only; it keeps the name.
using System;
using UnityEngine;

namespace NaughtyAttributes
{
    [AttributeUsage(AttributeTargets.Field)]
    public class FoldoutAttribute : PropertyAttribute
    {
        public FoldoutAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
