/*
 * Declares binding a material to a display for a given character module prefab.
 */
using UnityEngine;

namespace CharacterCreation
{
    public interface ICharacterModuleDisplay
    {
        void BindMaterial(Material material, CharacterModule characterModulePrefab);
    }
}
