// Stand-in for SaintsField.AiNavigation.NavMeshAreaAttribute (SaintsField): shows an int field as a
// pick of the navigation mesh's areas in the inspector. Attribute only.
using System;
using UnityEngine;

namespace SaintsField.AiNavigation
{
    [AttributeUsage(AttributeTargets.Field)]
    public class NavMeshAreaAttribute : PropertyAttribute
    {
    }
}
