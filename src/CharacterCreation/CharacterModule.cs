/*
 * Sets the contract for character-creation parts: each module compares itself with another,
 * applies itself to a model editor, binds to a UI display, and builds a prefab from an instance.
 */
using System;
using UnityEngine;

namespace CharacterCreation
{
    public abstract class CharacterModule : MonoBehaviour
    {
        public event Action OnModified;

        public abstract bool IsSame(CharacterModule otherModule);

        /// <summary>
        /// Concrete modules call this after a change so that OnModified subscribers are told.
        /// </summary>
        public void NotifyModified()
        {
            OnModified?.Invoke();
        }

        public abstract void ApplyToModel(ICharacterModelEditor characterModelEditor);

        public abstract void BindToUI(ICharacterModuleDisplay characterModuleDisplay, CharacterModule characterModulePrefab);

        public abstract CharacterModule InstantiatePrefabBasedOnInstance(CharacterModule sourceInstance);
    }

    [CreateAssetMenu(menuName = "SO/RigBone")]
    public class RigBoneSO : ScriptableObject
    {
        [field: SerializeField] public RigBone Value { get; private set; }
    }
}
